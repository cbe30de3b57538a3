namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// A client's running stopwatch: since when, with which tags and notes.
/// </summary>
public class StopwatchStateResource
{
    public DateTimeOffset StartTime { get; set; }

    public string Tags { get; set; }

    public string Notes { get; set; }
}
