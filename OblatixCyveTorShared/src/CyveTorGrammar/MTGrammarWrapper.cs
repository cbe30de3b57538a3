namespace Oblatix.CyveTor.Shared.CyveTorGrammar;

/// <summary>
/// The filter grammar: words, or "phrases in quotes", separated by spaces; a leading "-" makes a
/// term one that must not be there.
/// </summary>
public class MTGrammarWrapper
{
    public (string Text, bool Excluded)[] Parse(string? filter)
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

        return terms.ToArray();
    }
}
