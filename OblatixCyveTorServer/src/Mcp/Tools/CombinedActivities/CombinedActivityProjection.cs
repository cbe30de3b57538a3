/*
 * Projects the activities of combined-activity blocks onto the fields a tool request selected and
 * gathers the distinct results into reference tables. Handlers call GetActivities for each block
 * and GetRef for each activity they return, which fills the Activities table. CreateTables must
 * come afterwards, because it derives the timeline, group and environment tables from the
 * activities referenced so far and builds each table's columns from the selection. A caller may
 * also add to Environments before CreateTables, so screenshot rows and timeline rows share those
 * refs.
 */
using Oblatix.CyveTor.Shared.Mcp.Tools;
using Oblatix.CyveTor.Shared.Mcp.Tools.CombinedActivities;
using static Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities.CombinedActivitiesReader;

namespace Oblatix.CyveTor.Server.Mcp.Tools.CombinedActivities;

/// <summary>
/// Keeps of each activity only the selected fields that apply to it (by summary type and timeline
/// type) and numbers the distinct activities, timelines, groups and environments for the ref tables.
/// </summary>
public class CombinedActivityProjection(FieldToInclude[] fields)
{
    /// <summary>
    /// These are the field names after the "activity/" prefix, and their order sets the order of
    /// activity columns in CreateTables.
    /// </summary>
    public static readonly string[] ActivityFields = ["name", "notes", "virtualDesktop", "workplace", "remoteClientAddress", "gitRepository", "gitBranch"];
    /// <summary>
    /// Lists all non-screenshot field names a request may select; the handlers use it to validate
    /// the requested fields.
    /// </summary>
    public static readonly string[] ActivityFieldNames =
        [..ActivityFields.Select(f => "activity/" + f), "timeline/key", "timeline/type", "group/key", "group/name", "group/summaryType"];

    public TableRows<ActivityRow> Activities { get; } = new();
    public TableRows<TimelineRow> Timelines { get; } = new();
    public TableRows<GroupRow> Groups { get; } = new();
    public TableRows<string> Environments { get; } = new();

    /// <summary>
    /// Ignores case as well as any summary type or timeline type limit, so it decides table columns
    /// rather than per-activity values.
    /// </summary>
    public bool Selected(string name) => fields.Any(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// True when some selected field is not a screenshot field; the handler then computes activity
    /// refs for each block.
    /// </summary>
    public bool HasActivityFields => fields.Any(f => !f.Name.StartsWith("screenshot/", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The block's activities that some field applies to, with those fields, each once.
    /// </summary>
    public ActivityRow[] GetActivities(BlockModel block) => block.Activities.Select(Project).OfType<ActivityRow>().Distinct().ToArray();

    /// <summary>
    /// The ref of the activity in the activities table, adding it (and its timeline, group and
    /// environment) when new.
    /// </summary>
    public int GetRef(ActivityRow activity) => Activities.GetOrAdd(activity).Value;

    /// <summary>
    /// A field applies when its summary type and timeline type, where set, match the activity's,
    /// and timeline types may be written with backslashes. An activity to which only screenshot
    /// fields apply yields null, which GetActivities drops.
    /// </summary>
    private ActivityRow? Project(ActivityModel activity)
    {
        var applying = fields.Where(f => (f.SummaryType == null || f.SummaryType.ToString() == activity.Group.SummaryType)
                && (f.TimelineType == null || f.TimelineType.Replace('\\', '/').Equals(activity.Timeline.Type, StringComparison.OrdinalIgnoreCase)))
            .Select(f => f.Name.ToLowerInvariant()).ToHashSet();
        if (!applying.Any(f => !f.StartsWith("screenshot/")))
        {
            return null;
        }

        // Lower-cases the name to match the lower-cased set, so "activity/virtualDesktop" matches
        // whatever case the request used. Fields that do not apply become null.
        string? Value(string name, string? value) => applying.Contains(name.ToLowerInvariant()) ? value : null;
        // Timeline and group rows are created only when one of their fields applies; otherwise the
        // activity's reference stays null. environment/id travels on the timeline row.
        var withTimeline = applying.Any(f => f.StartsWith("timeline/") || f.StartsWith("environment/"));
        var withGroup = applying.Any(f => f.StartsWith("group/"));
        var timeline = withTimeline
            ? new TimelineRow(Value("timeline/key", activity.Timeline.Key), Value("timeline/type", activity.Timeline.Type), Value("environment/id", activity.Timeline.EnvironmentId))
            : null;
        var group = withGroup
            ? new GroupRow(Value("group/key", activity.Group.Key), Value("group/name", activity.Group.Name), Value("group/summaryType", activity.Group.SummaryType))
            : null;
        return new ActivityRow(Value("activity/name", activity.Name), Value("activity/notes", activity.Notes), Value("activity/virtualDesktop", activity.VirtualDesktop),
            Value("activity/workplace", activity.Workplace), Value("activity/remoteClientAddress", activity.RemoteClientAddress), Value("activity/gitRepository", activity.GitRepository),
            Value("activity/gitBranch", activity.GitBranch), group, timeline);
    }

    /// <summary>
    /// The activities (those given a ref), timelines and groups tables with the selected columns.
    /// </summary>
    public (McpTableModel Activities, McpTableModel Timelines, McpTableModel Groups) CreateTables()
    {
        // Must run before the timeline rows. Resolving each activity's group and timeline adds
        // them to their tables, and ToArray forces this now so that Timelines.Rows() below sees
        // them.
        var activityRows = Activities.Rows().Select(a => (a.Ref, a.Data,
            GroupRef: a.Data.Group == null ? (int?) null : Groups.GetOrAdd(a.Data.Group).Value,
            TimelineRef: a.Data.Timeline == null ? (int?) null : Timelines.GetOrAdd(a.Data.Timeline).Value)).ToArray();
        // Likewise adds each timeline's environment to Environments, after any environments a
        // caller added earlier.
        var timelineRows = Timelines.Rows().Select(t => (t.Ref, t.Data.Key, t.Data.Type,
            EnvironmentRef: t.Data.EnvironmentId == null ? (int?) null : Environments.GetOrAdd(t.Data.EnvironmentId).Value)).ToArray();
        // groupRef appears when any group field is selected, and timelineRef when any timeline
        // field or environment/id is; these are the same cases in which Project builds those rows.
        string[] activityColumns = ["ref", ..ActivityFields.Where(f => Selected("activity/" + f)),
            ..fields.Any(f => f.Name.StartsWith("group/", StringComparison.OrdinalIgnoreCase)) ? ["groupRef"] : Array.Empty<string>(),
            ..fields.Any(f => f.Name.StartsWith("timeline/", StringComparison.OrdinalIgnoreCase) || Selected("environment/id")) ? ["timelineRef"] : Array.Empty<string>()];
        string[] timelineColumns = ["ref", ..new[] { "key", "type" }.Where(f => Selected("timeline/" + f)), ..Selected("environment/id") ? ["environmentRef"] : Array.Empty<string>()];
        string[] groupColumns = ["ref", ..new[] { "key", "name", "summaryType" }.Where(f => Selected("group/" + f))];
        return (McpTableFactory.Create(activityRows, activityColumns, ActivitySelectors, false),
            McpTableFactory.Create(timelineRows, timelineColumns, TimelineSelectors, false),
            McpTableFactory.Create(Groups.Rows(), groupColumns, GroupSelectors, false));
    }

    /// <summary>
    /// Keyed without regard to case; only the entries named in the column list are used when a
    /// table is built.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<(int Ref, ActivityRow Data, int? GroupRef, int? TimelineRef), object?>> ActivitySelectors =
        new Dictionary<string, Func<(int Ref, ActivityRow Data, int? GroupRef, int? TimelineRef), object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ref"] = a => a.Ref,
            ["name"] = a => a.Data.Name,
            ["notes"] = a => a.Data.Notes,
            ["virtualDesktop"] = a => a.Data.VirtualDesktop,
            ["workplace"] = a => a.Data.Workplace,
            ["remoteClientAddress"] = a => a.Data.RemoteClientAddress,
            ["gitRepository"] = a => a.Data.GitRepository,
            ["gitBranch"] = a => a.Data.GitBranch,
            ["groupRef"] = a => a.GroupRef,
            ["timelineRef"] = a => a.TimelineRef,
        };

    private static readonly IReadOnlyDictionary<string, Func<(int Ref, string? Key, string? Type, int? EnvironmentRef), object?>> TimelineSelectors =
        new Dictionary<string, Func<(int Ref, string? Key, string? Type, int? EnvironmentRef), object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ref"] = t => t.Ref,
            ["key"] = t => t.Key,
            ["type"] = t => t.Type,
            ["environmentRef"] = t => t.EnvironmentRef,
        };

    private static readonly IReadOnlyDictionary<string, Func<RefRow<GroupRow>, object?>> GroupSelectors =
        new Dictionary<string, Func<RefRow<GroupRow>, object?>>(StringComparer.OrdinalIgnoreCase)
        {
            ["ref"] = g => g.Ref,
            ["key"] = g => g.Data.Key,
            ["name"] = g => g.Data.Name,
            ["summaryType"] = g => g.Data.SummaryType,
        };

    public record ActivityRow(string? Name, string? Notes, string? VirtualDesktop, string? Workplace, string? RemoteClientAddress, string? GitRepository, string? GitBranch,
        GroupRow? Group, TimelineRow? Timeline);

    public record TimelineRow(string? Key, string? Type, string? EnvironmentId);

    public record GroupRow(string? Key, string? Name, string? SummaryType);
}
