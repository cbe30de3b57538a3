using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;

/// <summary>
/// A filter (see MTGrammarWrapper) applied to activities: each term must be in the activity's
/// name or values (whatever the casing), each excluded term in none of them.
/// </summary>
public class QueryToActivityMatcher(MTGrammarWrapper parser, string? filter)
{
    private readonly (string Text, bool Excluded)[] _terms = parser.Parse(filter);

    public static QueryToActivityMatcher Create(string? filter) => new(new MTGrammarWrapper(), filter);

    public bool IsMatch(ActivityReportActivity activity)
    {
        var texts = activity.Values.Properties().Where(p => p.Name is not ("start" or "end")).Select(p => p.Value.ToString()).Append(activity.Name ?? "").ToArray();
        return _terms.All(t => texts.Any(v => v.Contains(t.Text, StringComparison.OrdinalIgnoreCase)) != t.Excluded);
    }

    /// <summary>
    /// The same test under the name the timesheets use.
    /// </summary>
    public bool IsSatisfiedBy(ActivityReportActivity activity) => IsMatch(activity);
}
