namespace Oblatix.CyveTor.Shared.Helpers;

public static class NotesUtil
{
    /// <summary>
    /// The notes that say anything, each once, joined with the separator.
    /// </summary>
    public static string CombineNotes(IEnumerable<string> notes, string separator) =>
        string.Join(separator, notes.Select(n => n.Trim()).Where(n => n.Length > 0).Distinct());
}
