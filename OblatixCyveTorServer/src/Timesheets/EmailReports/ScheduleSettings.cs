using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports;

/// <summary>
/// A schedule as stored: the frequency's name, the month and day (monthly, yearly), the days of the
/// week (0 is Sunday; daily, weekly) and the time of day, in the server's time zone.
/// </summary>
public record ScheduleSettings(string Frequency, int? Month, int? Day, int[]? DaysOfWeek, TimeOnlyMinutes TimeOfDay);
