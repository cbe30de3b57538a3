/*
 * Answers the available-tags tool. It checks the fields and the row limit, then reads the user's
 * recent tags. Each tag becomes a row with the billable label split out, and the rows are filtered
 * by an OData expression. The first MaxRowCount rows come back, projected onto the requested
 * fields. Failures, the argument checks included, come back as the note.
 */
using Microsoft.Extensions.Logging;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Tagging.AvailableTagsReading;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAvailableTags;

/// <summary>
/// Lists the recent tag combinations as the add-tag dialog reads them (IAvailableTagsReader), the
/// billable label shown as isBillable rather than as a tag.
/// </summary>
public class GetAvailableTagsForMcpRequestHandler(
    ILogger<GetAvailableTagsForMcpRequestHandler> logger,
    IAvailableTagsReader availableTagsReader)
    : IRequestHandler<GetAvailableTagsForMcpRequest, GetAvailableTagsForMcpResponse>
{
    /// <summary>
    /// These are the valid field names; their order, not the request's, sets the column order.
    /// </summary>
    private static readonly string[] AllFields = ["tags", "displayName", "notes", "isBillable"];

    private static readonly IReadOnlyDictionary<string, Func<AvailableTagModel, object?>> FieldSelectors =
        new Dictionary<string, Func<AvailableTagModel, object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["tags"] = t => t.Tags,
            ["displayName"] = t => t.DisplayName,
            ["notes"] = t => t.Notes,
            ["isBillable"] = t => t.IsBillable,
        };

    private static readonly IEdmModel EdmModel;
    private static readonly IEdmEntitySet EntitySet;

    /// <summary>
    /// Builds the OData model once for the type. Lower camel case makes filter property names match
    /// the field names, e.g. isBillable eq true.
    /// </summary>
    static GetAvailableTagsForMcpRequestHandler()
    {
        var builder = new ODataConventionModelBuilder().EnableLowerCamelCase();
        builder.EntitySet<AvailableTagModel>("AvailableTags").EntityType.HasKey(x => x.DisplayName);
        EdmModel = builder.GetEdmModel();
        EntitySet = EdmModel.EntityContainer.FindEntitySet("AvailableTags").MustNotBeNull();
    }

    public async Task<GetAvailableTagsForMcpResponse> Handle(GetAvailableTagsForMcpRequest request, CancellationToken cancellationToken)
    {
        try
        {
            McpRequestChecks.CheckFields(request.Fields, AllFields);
            McpRequestChecks.CheckMaxRowCount(request.MaxRowCount);

            var availableTags = await availableTagsReader.GetAsync(request.UserId, request.IncludeExternalSources, cancellationToken).ConfigureAwait(false);
            var tags = availableTags.Tags
                .Select(t => AvailableTagModel.Create(t, availableTags.BillableLabel))
                .ApplyODataFilter(request.Filter, EdmModel, EntitySet)
                .ToArray();
            // Keeps the AllFields order and drops duplicates: ['isBillable', 'TAGS', 'tags'] gives
            // ['tags', 'isBillable']. An empty list passes CheckFields and gives no fields.
            var fields = AllFields.Where(f => request.Fields.Contains(f, StringComparer.OrdinalIgnoreCase)).ToArray();
            // E.g. 25 matching tags with MaxRowCount 10 gives 'Only the first 10 of 25 tags are
            // returned.'; 10 or fewer, but at least one, gives no note.
            var notes = tags.Length == 0 ? "No tags found."
                : tags.Length > request.MaxRowCount ? $"Only the first {request.MaxRowCount} of {tags.Length} tags are returned." : null;

            return new GetAvailableTagsForMcpResponse(notes, McpTableFactory.Create(tags.Take(request.MaxRowCount), fields, FieldSelectors, false));
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error getting available tags");
            return new GetAvailableTagsForMcpResponse(e.Message);
        }
    }

    public record AvailableTagModel(string[] Tags, string DisplayName, string? Notes, bool IsBillable)
    {
        public static AvailableTagModel Create(RecentTag recentTag, string billableLabel)
        {
            // Drops every tag equal to the billable label, in any case; IsBillable is true when
            // anything was dropped. E.g. ['Project X', 'billable'] with the label 'Billable' gives
            // the tags ['Project X'], the display name 'Project X', and billable.
            var tags = recentTag.Tags.Where(t => !string.Equals(t, billableLabel, StringComparison.OrdinalIgnoreCase)).ToArray();
            return new AvailableTagModel(tags, string.Join(", ", tags), recentTag.Notes, tags.Length < recentTag.Tags.Length);
        }
    }
}
