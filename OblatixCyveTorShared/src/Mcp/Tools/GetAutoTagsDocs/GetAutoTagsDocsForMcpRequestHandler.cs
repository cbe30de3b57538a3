/*
 * Builds a fixed markdown description of the auto-tag settings JSON once per type and returns it
 * for every request. The enum names and the example are generated from the model types, so the
 * text follows their members and their JSON form.
 */
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetAutoTagsDocs;

/// <summary>
/// Describes the JSON that AutoTagSettingsModel reads, with an example it writes itself.
/// </summary>
public class GetAutoTagsDocsForMcpRequestHandler : IRequestHandler<GetAutoTagsDocsForMcpRequest, GetAutoTagsDocsForMcpResponse>
{
    /// <summary>
    /// Serialized with the model's own ToJson, so the example has exactly the form that export
    /// returns. It must stay above Documentation: static initializers run in textual order, and
    /// below it the example would still be null when interpolated, which leaves an empty code
    /// block.
    /// </summary>
    private static readonly string Example = new AutoTagSettingsModel(
        [
            new AutoTagModel("Project X, Billable", [new AutoTagRuleModel(AutoTagRuleTimelineType.Application, AutoTagRuleMatchType.Contains, "Visual Studio")], "Coding"),
            new AutoTagModel("Email", [new AutoTagRuleModel(AutoTagRuleTimelineType.Document, AutoTagRuleMatchType.Regex, @"^Inbox\b")]),
        ],
        new AutoTagGlobalSettingsModel(true, 60)).ToJson();

    /// <summary>
    /// This is a $$ raw string, so single braces are literal text and {{...}} holds the
    /// interpolated values. Adding a member to AutoTagRuleTimelineType or AutoTagRuleMatchType
    /// changes the listed names with no edit here.
    /// </summary>
    private static readonly string Documentation = $$"""
        # Auto-tag settings JSON

        The settings of the current user's auto tags, kept with the user's auto-tag timeline. The
        export tool returns them and the import tool replaces them as a whole (no merge), so send
        every auto tag that should remain. Property names are camelCase; unknown properties are
        refused, and so is the whole file when any part of it is wrong.

        ## Object
        - `autoTags` (array, required): the auto tags, each tag combination once (ignoring case).
          - `tagCombination` (string, required): the tags the matching activities get, comma
            separated (`"Tag A, Tag B"`), as in tag activities.
          - `notes` (string, optional): notes the matching activities get.
          - `rules` (array, required, may be empty): an activity gets the auto tag when any rule
            matches it.
            - `timelineType` (string, required): the timelines whose activities the rule reads:
              {{string.Join(", ", Enum.GetNames<AutoTagRuleTimelineType>())}}.
            - `matchType` (string, required): how the activity's name is compared with `value`:
              {{string.Join(", ", Enum.GetNames<AutoTagRuleMatchType>())}} (`Regex`: a .NET regular
              expression, which must be valid).
            - `value` (string, required, not empty): the text to compare with.
            - `caseSensitive` (boolean, optional, default false).
        - `globalSettings` (object, required):
          - `enabled` (boolean, optional, default true): auto tagging on or off.
          - `minDurationSeconds` (integer, optional, default 0, not negative): shorter activities
            get no auto tag.

        ## Example
        ```json
        {{Example}}
        ```
        """;

    /// <summary>
    /// There is no work to await, so a completed task is returned, and Notes stays null.
    /// </summary>
    public Task<GetAutoTagsDocsForMcpResponse> Handle(GetAutoTagsDocsForMcpRequest request, CancellationToken cancellationToken) =>
        Task.FromResult(new GetAutoTagsDocsForMcpResponse(Documentation: Documentation));
}
