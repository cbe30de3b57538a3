/*
 * Converts stored schedule settings into a Schedule record by turning the frequency string and the
 * integer weekdays into enum values.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Timesheets.EmailReports
{
    public record Schedule(
        ScheduleFrequency Frequency,
        int? Month,
        int? Day,
        IReadOnlySet<DayOfWeek> DaysOfWeek,
        TimeOnlyMinutes TimeOfDay)
    {
        public static Schedule CreateFromSettings(ScheduleSettings settings)
        {
            // Parsing ignores case, and the result of TryParse is not checked, so an unparsable
            // frequency leaves the enum's default value.
            Enum.TryParse(settings.Frequency, true, out ScheduleFrequency frequency);

            var daysOfWeek = settings.DaysOfWeek?.Select(d => (DayOfWeek)d).ToHashSet();
            return new Schedule(frequency, settings.Month, settings.Day, daysOfWeek, settings.TimeOfDay);
        }
    }
}
