/*
 * Describes the input of the available-tags MCP tool as a record whose property descriptions
 * explain fields, filter syntax and limits to the caller, and maps that input onto the shared
 * mediator request. Only Fields is required; every other parameter has a default.
 */
using System.ComponentModel;
using Oblatix.CyveTor.Shared.Mcp.Tools.GetAvailableTags;

namespace Oblatix.CyveTor.Server.Mcp.Tools.GetAvailableTags;

/// <summary>
/// The property: target puts each Description on the generated property rather than the constructor
/// parameter. No range check on MaxRowCount or on the Fields entries happens in this record.
/// </summary>
public record GetAvailableTagsServerMcpRequest(
    [property: Description("Fields to include. Available fields: tags, displayName, notes, isBillable. The tags field is an array of individual tag strings. The displayName field is the tags joined into a string - same information. Prefer just one based on the query; return both only if explicitly asked.")]
    string[] Fields,
    [property: Description("User ID whose data to return. Defaults to the current user when not specified.")]
    int? UserId = null,
    [property: Description("Whether to include tags from external sources such as plugins. Defaults to false.")]
    bool IncludeExternalSources = false,
    [property: Description("OData $filter to apply to the results. All fields can be used. Available fields: tags, displayName, notes, isBillable. Use case-insensitive filtering by default. Examples:\n- isBillable eq true\n- contains(tolower(displayName), 'meeting')\n- tags/any(t: tolower(t) eq 'work')\n- tags/any(t: contains(tolower(t), 'project'))")]
    string? Filter = null,
    [property: Description("Maximum number of rows to return. Valid range is 1 to 10000. Default is 10000.")]
    int MaxRowCount = 10000)
{
    /// <summary>
    /// Arguments are positional, so any reordering of the shared request's parameters must be
    /// matched here.
    /// </summary>
    public GetAvailableTagsForMcpRequest CreateMediatorRequest() => new(Fields, UserId, IncludeExternalSources, Filter, MaxRowCount);
}
