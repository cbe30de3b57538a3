using System.Globalization;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Time.Json;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

/// <summary>
/// A totals column of a timesheet: the first day of its period (default for the one total).
/// </summary>
public record TotalsColumn(DateOnly Date);

/// <summary>
/// The totals columns of a timesheet from..to: one for the whole time, or one a day, week
/// (starting on firstDayOfWeek), month or year; with includeNotRounded each header is followed by
/// that of its time as tracked.
/// </summary>
public class TotalsColumnGenerator
{
    private readonly DayOfWeek _firstDayOfWeek;
    private readonly TotalType _totalType;
    private readonly bool _includeNotRounded;
    private readonly DateOnly _from;
    private readonly DateOnly _to;
    private readonly Dictionary<DateOnly, int> _indexes;

    public TotalsColumnGenerator(DayOfWeek firstDayOfWeek, TotalType totalType, bool includeNotRounded, DateOnly from, DateOnly to)
    {
        (_firstDayOfWeek, _totalType, _includeNotRounded, _from, _to) = (firstDayOfWeek, totalType, includeNotRounded, from, to);
        Columns = from.Through(to).Select(GetPeriodStart).Distinct().Select(d => new TotalsColumn(d)).ToList();
        _indexes = Columns.Select((c, i) => (c.Date, i)).ToDictionary(c => c.Date, c => c.i);
    }

    public List<TotalsColumn> Columns { get; }

    /// <summary>
    /// The column of the date's period, -1 for a date outside from..to.
    /// </summary>
    public int GetColumnIndex(DateOnly date) => date < _from || date > _to ? -1 : _indexes[GetPeriodStart(date)];

    /// <summary>
    /// "Total" for the one total; the first day of each period (ISO dates unless a format is given),
    /// months as 2027-01 and years as 2027.
    /// </summary>
    public IEnumerable<object> GetTotalsHeaderNames(ITranslation translation, string? dateFormat = null)
    {
        foreach (var column in Columns)
        {
            var name = _totalType switch
            {
                TotalType.All => translation.Translate("total"),
                TotalType.Month => column.Date.ToString("yyyy-MM", CultureInfo.InvariantCulture),
                TotalType.Year => column.Date.Year.ToString(CultureInfo.InvariantCulture),
                _ => dateFormat == null ? DateOnlyJson.Serialize(column.Date) : column.Date.ToString(dateFormat, CultureInfo.InvariantCulture)
            };
            yield return name;
            if (_includeNotRounded)
            {
                yield return $"{name} ({translation.Translate("timesheet.notRounded")})";
            }
        }
    }

    private DateOnly GetPeriodStart(DateOnly date) => _totalType switch
    {
        TotalType.All => default,
        TotalType.Day => date,
        TotalType.Week => date.WeekStart(_firstDayOfWeek),
        TotalType.Month => date.MonthStart(),
        TotalType.Year => new DateOnly(date.Year, 1, 1),
        _ => throw new ArgumentOutOfRangeException(nameof(_totalType), _totalType, null)
    };
}
