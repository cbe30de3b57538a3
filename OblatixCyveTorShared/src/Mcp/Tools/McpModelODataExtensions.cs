using Microsoft.AspNetCore.OData.Query;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;

namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// Applies an OData $filter, checked against the tool's model, to rows in memory.
/// </summary>
public static class McpModelODataExtensions
{
    /// <summary>
    /// The rows that match the filter; a null or empty filter keeps them all.
    /// </summary>
    public static IEnumerable<T> ApplyODataFilter<T>(this IEnumerable<T> source, string? filter, IEdmModel model, IEdmEntitySet entitySet)
    {
        if (string.IsNullOrWhiteSpace(filter))
        {
            return source;
        }

        var context = new ODataQueryContext(model, typeof(T), new ODataPath(new EntitySetSegment(entitySet)));
        // Enum values may be written as plain strings ('Active'), in any case.
        var parser = new ODataQueryOptionParser(model, entitySet.EntityType, entitySet, new Dictionary<string, string> { ["$filter"] = filter })
        {
            Resolver = new StringAsEnumResolver { EnableCaseInsensitive = true }
        };
        var option = new FilterQueryOption(filter, context, parser);
        var settings = new ODataQuerySettings { HandleNullPropagation = HandleNullPropagationOption.True };

        return ((IQueryable<T>) option.ApplyTo(source.AsQueryable(), settings)).ToArray();
    }
}
