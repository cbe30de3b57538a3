/*
 * Registers the web services with Autofac. The task runner is a single shared instance, while each
 * lifetime scope, including those the runner opens, gets its own request state and UrlHelper.
 */
using Autofac;
using Oblatix.CyveTor.Server.Web.ScopedTasks;

namespace Oblatix.CyveTor.Server.Web;

	public class WebModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<AutofacLifetimeScopeTaskRunner>().As<IScopedTaskRunner>().SingleInstance();
			builder.RegisterType<RequestSate>().As<IRequestSate>().InstancePerLifetimeScope();
			builder.RegisterType<UrlHelper>().InstancePerLifetimeScope();
		}
	}
