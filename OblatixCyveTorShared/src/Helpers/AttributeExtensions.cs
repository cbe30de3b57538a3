/*
 * Reads one attribute of a type as an extension method; null when absent.
 */
using System.Reflection;

namespace Oblatix.CyveTor.Shared.Helpers;

public static class AttributeExtensions
{
    public static T? GetCustomAttribute<T>(this Type type) where T : Attribute => CustomAttributeExtensions.GetCustomAttribute<T>(type);
}
