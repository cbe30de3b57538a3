/*
 * Tells whether a type can be assigned to the given interface.
 */
namespace Oblatix.CyveTor.Shared.Helpers;

public static class TypeExtensions
{
    public static bool ImplementsInterface<TInterface>(this Type type)
    {
        return typeof(TInterface).IsAssignableFrom(type);
    }
}
