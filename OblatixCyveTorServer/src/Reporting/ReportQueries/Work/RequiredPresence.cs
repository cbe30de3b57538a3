using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Reporting.ReportQueries.Work;

/// <summary>
/// The part of the day a user must be at work; a missing end or start does not bind.
/// </summary>
public record RequiredPresence(TimeOnlySeconds? From, TimeOnlySeconds? To)
{
    public int? FromTotalSeconds => From?.TotalSeconds;

    public int? ToTotalSeconds => To?.TotalSeconds;
}
