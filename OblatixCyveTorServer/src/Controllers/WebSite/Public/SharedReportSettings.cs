/*
 * Holds the display settings a shared report needs: date format, decimal separator, hour format,
 * language, week start, day-start shift, menu state and theme. CreateFromServerSettings fills them
 * from a global settings snapshot and turns two of its values into booleans.
 */
using System;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;
using Oblatix.CyveTor.Shared.UserSettings.Extensions.Theme;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    public class SharedReportSettings
    {
        public string Language { get; set; }
        /// <summary>
        /// Date format, separator, decimal-hour flag and day-start shift have only getters and are
        /// fixed by the constructor. The other four can still be changed after creation.
        /// </summary>
        public string DateFormat { get; }
        public string DecimalSeparator { get; }
        public bool UseDecimalHourFormat { get; }
        public DayOfWeek FirstDayOfWeek { get; set; }
        public DayStartShift ShiftDayStart { get; }
        public bool IsLeftMenuCollapsed { get; set; }
        public bool DarkTheme { get; set; }

        public SharedReportSettings(string dateFormat, string decimalSeparator, bool useDecimalHourFormat, string language, DayOfWeek firstDayOfWeek, DayStartShift shiftDayStart, bool isLeftMenuCollapsed, bool darkTheme)
        {
            DateFormat = dateFormat;
            DecimalSeparator = decimalSeparator;
            UseDecimalHourFormat = useDecimalHourFormat;
            Language = language;
            FirstDayOfWeek = firstDayOfWeek;
            ShiftDayStart = shiftDayStart;
            IsLeftMenuCollapsed = isLeftMenuCollapsed;
            DarkTheme = darkTheme;
        }

        /// <summary>
        /// Only an exact match gives true: a Decimal time-span format sets UseDecimalHourFormat,
        /// and the Dark theme sets DarkTheme. Any other format or theme gives false.
        /// </summary>
        public static SharedReportSettings CreateFromServerSettings(IGlobalAppSettingsSnapshot snapshot)
        {
            return new SharedReportSettings(
                snapshot.GetDisplayDateFormat(),
                snapshot.GetDisplayDecimalSeparator(),
                snapshot.GetDisplayStatisticsTimeSpanFormat() == TimeSpanFormat.Decimal,
                snapshot.GetDisplayLanguage(),
                snapshot.GetGeneralFirstDayOfWeek(),
                snapshot.GetDayStartShift(),
                snapshot.GetIsLeftMenuCollapsed(),
                snapshot.GetDisplayTheme() == Themes.Dark
            );
        }
    }
}
