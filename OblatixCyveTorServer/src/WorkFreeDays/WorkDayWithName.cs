namespace Oblatix.CyveTor.Server.WorkFreeDays;

/// <summary>
/// A day with a name, such as a public holiday.
/// </summary>
public record WorkDayWithName(DateOnly Date, string Name);
