using Oblatix.CyveTor.Shared.Reporting.ActivityReport;

namespace Oblatix.CyveTor.Shared.Searching;

/// <summary>
/// A search filter: words, or "phrases in quotes", that an activity's name or values must all
/// contain (whatever the casing); a word with a leading "-" must not be there.
/// </summary>
public class QueryToActivityMatcher
{
    private readonly (string Text, bool Excluded)[] _terms;

    private QueryToActivityMatcher((string Text, bool Excluded)[] terms)
    {
        _terms = terms;
    }

    public static QueryToActivityMatcher Create(string? filter)
    {
        var terms = new List<(string, bool)>();
        var rest = filter ?? "";
        while ((rest = rest.TrimStart()).Length > 0)
        {
            var excluded = rest.StartsWith('-') && rest.Length > 1;
            rest = excluded ? rest[1..] : rest;
            var quoted = rest.StartsWith('"');
            var end = quoted ? rest.IndexOf('"', 1) : rest.IndexOfAny([' ', '\t']);
            end = end < 0 ? rest.Length : end;
            var text = quoted ? rest[1..end] : rest[..end];
            if (text.Length > 0)
            {
                terms.Add((text, excluded));
            }

            rest = end < rest.Length ? rest[(end + 1)..] : "";
        }

        return new QueryToActivityMatcher(terms.ToArray());
    }

    public bool IsMatch(ActivityReportActivity activity)
    {
        var texts = activity.Values.Properties().Where(p => p.Name is not ("start" or "end")).Select(p => p.Value.ToString()).Append(activity.Name ?? "").ToArray();
        return _terms.All(t => texts.Any(v => v.Contains(t.Text, StringComparison.OrdinalIgnoreCase)) != t.Excluded);
    }
}
