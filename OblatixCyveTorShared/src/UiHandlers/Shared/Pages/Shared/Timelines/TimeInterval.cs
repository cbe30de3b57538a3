namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// A time the pages send: milliseconds since 1970 of the clock time (see JsonHelper).
/// </summary>
public record TimeInterval(long FromMilliSeconds, long ToMilliSeconds);
