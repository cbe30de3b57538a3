using System.Reflection;
using Autofac;
using Autofac.Builder;
using Autofac.Features.Scanning;

namespace Oblatix.CyveTor.Shared.Ioc.Autofac;

public static class ServiceProviderRegistrationExtensions
{
    /// <summary>
    /// Registers every implementation of T in the assembly as T.
    /// </summary>
    public static void RegisterServiceProviders<T>(this ContainerBuilder builder,
        Action<IRegistrationBuilder<object, ScanningActivatorData, DynamicRegistrationStyle>> configure,
        Assembly assembly)
    {
        configure(builder.RegisterAssemblyTypes(assembly).AssignableTo<T>().As<T>());
    }

    /// <summary>
    /// Registers a Func that gives the implementation of T with the key, or null when there is none.
    /// </summary>
    public static IRegistrationBuilder<Func<TKey, T?>, SimpleActivatorData, SingleRegistrationStyle> RegisterServiceProviderFactory<TKey, T>(this ContainerBuilder builder)
        where T : class, IKeyedServiceProvider<TKey>
    {
        return builder.Register<Func<TKey, T?>>(context =>
        {
            var providers = context.Resolve<IEnumerable<T>>().ToArray();
            return key => providers.FirstOrDefault(p => EqualityComparer<TKey>.Default.Equals(p.Key, key));
        });
    }
}
