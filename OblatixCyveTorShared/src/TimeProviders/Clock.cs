namespace Oblatix.CyveTor.Shared.TimeProviders;

/// <summary>
/// The server clock's date.
/// </summary>
public static class Clock
{
    public static DateOnly Today() => DateOnly.FromDateTime(DateTime.Now);
}
