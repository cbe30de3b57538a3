/*
 * Lists the application groups that match the request's filter, with browsers left out. It groups
 * all non-browser assignments by assignment group. For each application group, the assignment
 * without an assignee gives everyone's productivity and category. Its assignments to users and
 * teams are counted. The response also carries the three productivity types with translated names.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Database;
using Oblatix.CyveTor.Shared.ProductivityAndCategories.Settings;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

/// <summary>
/// The applications (their names containing Filter), the longest used first, each with the
/// productivity and category assigned for everyone and the number of its assignments for users
/// and teams.
/// </summary>
public class GetProductivityAssignmentsRequestHandler(ApplicationGroupsReader applicationGroupsReader, ProductivityAssignmentsReader productivityAssignmentsReader,
    TranslationCache translationCache) : IRequestHandler<GetProductivityAssignmentsRequest, GetProductivityAssignmentsResponse>
{
    public async Task<GetProductivityAssignmentsResponse> Handle(GetProductivityAssignmentsRequest request, CancellationToken cancellationToken)
    {
        // A lookup returns an empty sequence for a missing key, so groups without assignments need
        // no special case below.
        var assignments = (await productivityAssignmentsReader.GetAsync(cancellationToken).ConfigureAwait(false)).AllExcludingBrowsers.ToLookup(a => a.Key.Group);
        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);

        // Browsers are dropped here as well, since their assignments were already left out above.
        var groups = (await applicationGroupsReader.GetAsync(request.Filter, cancellationToken).ConfigureAwait(false))
            .Where(g => !Browsers.IsBrowser(g.Key))
            .Select(g =>
            {
                // The key is built from the group's report type, converted, and its key, and must
                // match the assignments' Key.Group for them to be found.
                var groupAssignments = assignments[new AssignmentGroup(g.ReportGroupType.ToAssignmentGroupType(), g.Key)].ToArray();
                // Null when no assignment covers everyone; the productivity and category are then
                // passed as null.
                var forEveryone = groupAssignments.FirstOrDefault(a => a.Key.Assignee == null)?.Value;
                // Example: an assignment for everyone, two for users and one for a team give a
                // count of 3.
                return GroupReportModel.Create(g, forEveryone?.ProductivityType, forEveryone?.CategoryId, groupAssignments.Count(a => a.Key.Assignee != null));
            })
            .ToArray();

        // The types come in a fixed order, with translation keys such as "productivity.ignore",
        // made from the lower-case enum name.
        var productivityTypeNames = new[] { ProductivityType.Ignore, ProductivityType.Productive, ProductivityType.Unproductive }
            .Select(t => ProductivityTypeNameModels.Create(new ProductivityTypeName(t, translation.Translate($"productivity.{t.ToString().ToLowerInvariant()}"))))
            .ToArray();
        return new GetProductivityAssignmentsResponse(productivityTypeNames, groups);
    }
}
