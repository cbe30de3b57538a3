namespace Oblatix.CyveTor.Shared.Ioc.Autofac;

/// <summary>
/// One of several implementations of a service, chosen by its key.
/// </summary>
public interface IKeyedServiceProvider<out TKey>
{
    TKey Key { get; }
}
