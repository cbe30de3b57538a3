/*
 * Autofac module that registers the security services, nearly all as single instances. One
 * UserContextAccessor instance backs four interfaces, so the user, token and settings-scope
 * lookups all read the same async-local context. ResourceService's per-type provider lookup and
 * the choice between CyveTor and Windows security are wired here.
 */
using System.Reflection;
using Autofac;
using Oblatix.CyveTor.Server.Security.ServerRoles;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DocumentDb;
using Oblatix.CyveTor.Shared.Ioc.Autofac;
using Oblatix.CyveTor.Shared.Security;
using Module = Autofac.Module;

namespace Oblatix.CyveTor.Server.Security;

public class SecurityModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<UserContextFactory>().SingleInstance();
		// Registering one type under all four interfaces keeps them reading the same slot.
		// Separate registrations would create separate accessors that never see each other's
		// context.
		builder.RegisterType<UserContextAccessor>()
			.As<IUserContextScopeFactory>()
			.As<IUserAccessor>()
			.As<IAuthorizationTokenAccessor>()
			.As<ISettingsScopesAccessor>()
			.SingleInstance();

		builder.RegisterType<AuthorizationReader>().SingleInstance();

		builder.RegisterType<AuthorizerCache>()
			.AsSelf().As<ICacheThingsAsync>()
			.SingleInstance();

		builder.RegisterType<ServerRoleDatabase>()
			.AsSelf().As<IDocumentDatabase>()
			.SingleInstance();

		builder.RegisterType<ServerRolesGarbageCollector>().SingleInstance();

		builder.RegisterType<ResourceService>().SingleInstance();
		builder.RegisterServiceProviders<IResourceNameProvider>(
			r => r.SingleInstance(),
			Assembly.GetExecutingAssembly());
		builder.RegisterServiceProviderFactory<ResourceType, IResourceNameProvider>().SingleInstance();

		builder.RegisterType<SecurityServiceFactory>().SingleInstance();
		builder.RegisterType<PasswordHasher>().SingleInstance();
		builder.RegisterType<TokenGenerator>().SingleInstance();
		// WindowsSecurity is only registered on Windows. SecurityServiceFactory takes its factory
		// as an optional parameter and checks the operating system again before using it.
		if (OperatingSystem.IsWindows())
			builder.RegisterType<WindowsSecurity>().SingleInstance();
		builder.RegisterType<CyveTorSecurity>().SingleInstance();
	}
}
