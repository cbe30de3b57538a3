namespace CyveTor.Server.Plugins.Harvest.Sync.Update;

/// <summary>
/// The marker at the end of the notes of the entries the plug-in writes.
/// </summary>
public static class CyveTorMarker
{
    private const string Marker = "[CyveTor]";

    /// <summary>The notes without a trailing marker and the blanks before it.</summary>
    public static string RemoveMarker(string notes) =>
        notes.EndsWith(Marker, StringComparison.Ordinal) ? notes[..^Marker.Length].TrimEnd() : notes;
}
