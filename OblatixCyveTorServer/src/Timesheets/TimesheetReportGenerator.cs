/*
 * Builds a tabular timesheet report from the tag timelines the caller may view. GenerateAsync
 * creates a TotalsColumnGenerator and hands it to GetTimesheetTreeBuilderAsync, which streams each
 * permitted timeline's activities through an optional query filter into a TimeSheetTreeBuilder and
 * then applies rounding. The flattened tree list then goes to GetReport, which turns each node
 * into a row of strings under a header built in the same column order. The same totals generator
 * instance feeds both the tree and the totals header names.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;
using Oblatix.CyveTor.Server.Timelines.Filtering;
using Oblatix.CyveTor.Server.Timesheets.EmailReports;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.DataExport.Formatting;
using Oblatix.CyveTor.Shared.DayStartShifting;
using Oblatix.CyveTor.Shared.Display;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.CyveTorGrammar;
using Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Time.Json;
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.Timesheets
{
    /// <summary>
    /// Holds only injected services; the state for each report lives in locals and in the
    /// TimeSheetTreeBuilder created for each call.
    /// </summary>
    public class TimesheetReportGenerator
    {
        private readonly TimeSheetActivityReader _timeSheetActivityReader;
        private readonly MTGrammarWrapper _queryParser;
        private readonly IUserDatabase _userDatabase;
        private readonly ITimelineService _timelineService;
        private readonly TimelineEnvironmentDatabase _timelineEnvironmentDatabase;
        private readonly ILogger<TimesheetReportGenerator> _logger;
        private readonly TimelineFilterFactory _timelineFilterFactory;
        private readonly TranslationCache _translationCache;
        private readonly GlobalAppSettings _appSettings;

        public TimesheetReportGenerator(
            TimeSheetActivityReader timeSheetActivityReader,
            MTGrammarWrapper queryParser,
            IUserDatabase userDatabase,
            ITimelineService timelineService,
            TimelineEnvironmentDatabase timelineEnvironmentDatabase,
            ILogger<TimesheetReportGenerator> logger,
            TimelineFilterFactory timelineFilterFuncFactory,
            TranslationCache translationCache,
            GlobalAppSettings appSettings)
        {
            _timeSheetActivityReader = timeSheetActivityReader;
            _queryParser = queryParser;
            _userDatabase = userDatabase;
            _timelineService = timelineService;
            _timelineEnvironmentDatabase = timelineEnvironmentDatabase;
            _logger = logger;
            _timelineFilterFactory = timelineFilterFuncFactory;
            _translationCache = translationCache;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Works in three stages: build and fill the tree, flatten it with translated labels, then
        /// format rows. The translated labels are fetched here and passed down, so GetReport does
        /// no translation lookups itself.
        /// </summary>
        public async Task<TimesheetReport> GenerateAsync(GenerateTimesheetParameters timesheetParameters, CancellationToken cancellationToken = default)
        {
            // A null DataSources makes Count yield null, and null > 1 is false, so missing sources
            // pass this check; only two or more team-scoped sources throw.
            if (timesheetParameters.DataSources?.Count(ds => ds.TeamId.HasValue) > 1)
            {
                throw new InvalidOperationException("Timesheet data sources should not contain more than 1 team id");
            }
            // This one instance is shared by the tree builder and by GetTotalsHeaderNames below,
            // so partial-total cells and their header labels come from the same generator.
            var totalsColumnGenerator = new TotalsColumnGenerator(timesheetParameters.GeneralFirstDayOfWeek, timesheetParameters.TotalBy, false, timesheetParameters.From, timesheetParameters.To);
            var treeBuilder = await GetTimesheetTreeBuilderAsync(timesheetParameters, totalsColumnGenerator, cancellationToken)
               .ConfigureAwait(false);

            var translation = await _translationCache.GetTranslationAsync(false, cancellationToken);
            var treeList = treeBuilder.GetTreeList(true, false, translation);
            var appSettingsSnapshot = _appSettings.GetSnapshot();
            var displayDateFormat = appSettingsSnapshot.GetDisplayDateFormat();
            // An empty tree list yields null rather than a report; otherwise a non-default TotalBy
            // turns on the grand total column, and a null Rounding turns off the not-rounded
            // suffix.
            return !treeList.Any()
                ? null
                : GetReport(treeList, treeBuilder.GetColumnNames(), totalsColumnGenerator.GetTotalsHeaderNames(translation, displayDateFormat), timesheetParameters.TotalBy != default, timesheetParameters.IncludeFirstLastOccurence, timesheetParameters.IncludeNotes, timesheetParameters.Rounding?.IncludeNotRounded ?? false, timesheetParameters.DecimalSeparator, timesheetParameters.TimeSpanFormat
                    , translation.Translate("timesheet.firstOccurrence")
                    , translation.Translate("timesheet.lastOccurrence")
                    , translation.Translate("notes")
                    , translation.Translate("total"));
        }


        /// <summary>
        /// Creates the builder, adds each activity from permitted tag timelines that passes the
        /// optional query, then applies rounding to the totals before returning the filled builder.
        /// </summary>
        public async Task<TimeSheetTreeBuilder> GetTimesheetTreeBuilderAsync(GenerateTimesheetParameters timesheetParameters, TotalsColumnGenerator totalsColumnGenerator, CancellationToken cancellationToken)
        {
            var timesheetGenerator = new TimeSheetTreeBuilder(
                 timesheetParameters.GroupBy,
                 timesheetParameters.IncludeFirstLastOccurence,
                 timesheetParameters.IncludeNotes,
                 totalsColumnGenerator,
                 timesheetParameters.DayStartShift,
                 GetElapsedSecondsForDate(null, timesheetParameters.DayStartShift));

            // Each data source becomes a team/user/environment filter; the HashSet drops duplicate
            // triples, and a null DataSources passes null to the factory.
            var filterNeeded = timesheetParameters.DataSources?.Select(ds => new TimelineFilter(ds.TeamId, ds.UserId, ds.EnvironmentId)).ToHashSet();
            var timelineFilter = await _timelineFilterFactory.CreateAsync(Operation.ViewAnyTimeline, filterNeeded, false, cancellationToken)
                .ConfigureAwait(false);

            // Keeps only timelines that the factory's predicate allows for ViewAnyTimeline and
            // whose schema type name equals the tag schema's, so other change-log kinds never
            // reach the reader.
            var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
                .Where(t => timelineFilter(t) && t.Schema.Type.Name == ChangeLogSchemas.Tag.Type.Name).ToArray();
            // A null or empty Filter leaves the matcher null, which the callback below treats as
            // matching every activity.
            var queryMatcher = string.IsNullOrEmpty(timesheetParameters.Filter) ? null : new QueryToActivityMatcher(_queryParser, timesheetParameters.Filter);
            // ToDictionary throws on a repeated UserId, and the lookup by OwnerId below throws if
            // a timeline's owner is not in this map.
            var users = (await _userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(u => u.UserId, u => u);

            foreach (var timeline in timelines)
            {
                _logger.LogDebug("Getting timeline data for timeline '{timelineKey}'", timeline.TimelineKey);

                // The environment is fetched once per timeline, one timeline after another, before
                // that timeline's activities are read.
                var environment = await _timelineEnvironmentDatabase.GetAsync(timeline.EnvironmentId, cancellationToken);

                var activityCount = 0;
                var matchCount = 0;
                await _timeSheetActivityReader.EnumerateActivitiesAsync(
                    users[timeline.OwnerId],
                    timeline,
                    environment,
                    timesheetParameters.From.StartDateTime(timesheetParameters.DayStartShift),
                    timesheetParameters.To.EndDateTime(timesheetParameters.DayStartShift),
                    timesheetParameters.OnlyBillable,
                    timesheetParameters.DayStartShift,
                    onActivity: (activity) =>
                    {
                        activityCount++;
                        if (queryMatcher is null || queryMatcher.IsSatisfiedBy(activity))
                        {
                            matchCount++;
                            timesheetGenerator.AddActivity(activity);
                        }
                    },
                    cancellationToken);

                // Both counters exist only for this debug message.
                _logger.LogDebug("Enumerated {activityCount} activities and matched {matchCount} activities for timeline '{timelineKey}'", activityCount, matchCount, timeline.TimelineKey);
            }

            // Runs after every timeline has been read, so rounding works on the final totals. A
            // null Rounding gives a disabled rounding with accuracy 0, type Top and
            // NeverRoundToZero false.
            timesheetGenerator.UpdateRoundedTotals(new TimeSheetRounding(timesheetParameters.Rounding != null, (int?)timesheetParameters.Rounding?.Accuracy ?? 0, timesheetParameters.Rounding?.Type ?? RoundingOption.Top, timesheetParameters.Rounding?.NeverRoundToZero ?? false));
            return timesheetGenerator;
        }

        /// <summary>
        /// Builds the per-date duration function passed to the tree builder. When fromTo is given,
        /// its two entries are hour offsets of a daily window, converted here to be relative to the
        /// shifted day.
        /// </summary>
        private Func<TimeSheetActivity, DateTime, int> GetElapsedSecondsForDate(int[] fromTo, DayStartShift dayStartShift)
        {
            var fromHour = 0;
            var toHour = 0;
            if (fromTo is not null)
            {
                // Example: fromTo [9, 17] with a 2-hour shift gives fromHour 7 and toHour 15,
                // matching activity times that are moved back by the same 2 hours.
                fromHour = fromTo[0] - dayStartShift.Hours;
                toHour = fromTo[1] - dayStartShift.Hours;
            }

            return (activity, date) =>
            {
                // Moving times back by the shift lines the shifted day start up with midnight of
                // date.
                var startTime = activity.StartTime.Subtract(dayStartShift);
                var endTime = activity.EndTime.Subtract(dayStartShift);
                if (fromTo is null)
                {
                    // With no window, the whole shifted span goes to GetDateDuration for this
                    // date, and Convert.ToInt32 rounds the seconds to a whole number.
                    return Convert.ToInt32(SharedDateTimeHelper.GetDateDuration(date, startTime.DateTime, endTime.DateTime).TotalSeconds);
                }

                var rangeFrom = date.AddHours(fromHour);
                var rangeTo = date.AddHours(toHour);
                // No overlap with the window gives 0; an activity that ends exactly at rangeFrom
                // or starts exactly at rangeTo also counts as none.
                if (startTime.DateTime >= rangeTo || endTime.DateTime <= rangeFrom)
                {
                    return 0;
                }

                // Clips the span to the window; continuing the example, a shifted activity from
                // 06:00 to 10:00 on date becomes 07:00 to 10:00 before GetDateDuration.
                var startValue = rangeFrom > startTime.DateTime ? rangeFrom : startTime.DateTime;
                var endValue = rangeTo < endTime.DateTime ? rangeTo : endTime.DateTime;
                return Convert.ToInt32(SharedDateTimeHelper.GetDateDuration(date, startValue, endValue).TotalSeconds);
            };
        }

        /// <summary>
        /// Turns flattened nodes into string rows. Each optional cell group is appended in the same
        /// order as its header, and absent values are written as empty strings rather than skipped.
        /// </summary>
        private TimesheetReport GetReport(IEnumerable<TagNode> nodes, IEnumerable<GeneratedColumn> columns, IEnumerable<object> totalsNames, bool includeTotal, bool includeFirstLastOccurrence, bool includeComments, bool includeNotRounded, string decimalSeparator, TimeSpanFormat timeSpanFormat, string firstOccurrenceTranslation, string lastOccurrenceTranslation, string notesTranslation, string totalTranslation)
        {
            var appSettingsSnapshot = _appSettings.GetSnapshot();
            string displayDateFormat = appSettingsSnapshot.GetDisplayDateFormat();
            DisplayHourFormat displayHourFormat = appSettingsSnapshot.GetDisplayHourFormat();
            Func<DateOnly, string> formatDateOnly = DateOnlyJson.Serialize;
            // Reuses the sequence when it is already a collection, since it is enumerated again
            // for every node below.
            var columnsArray = columns as ICollection<GeneratedColumn> ?? columns.ToArray();
            // Each generated column's header carries its column type name and its display name.
            var header = columnsArray.Select(c => new TimesheetHeader(c.ColumnType.ToString(), c.Name)).ToList();

            if (includeFirstLastOccurrence)
            {
                header.Add(new TimesheetHeader(firstOccurrenceTranslation, firstOccurrenceTranslation));
                header.Add(new TimesheetHeader(lastOccurrenceTranslation, lastOccurrenceTranslation));
            }

            // Adds one header per totals column name, each tagged with the total label.
            totalsNames.Each(t => header.Add(new TimesheetHeader(totalTranslation, t)));

            if (includeTotal)
            {
                header.Add(new TimesheetHeader(totalTranslation, totalTranslation));
            }

            if (includeComments)
            {
                header.Add(new TimesheetHeader(notesTranslation, notesTranslation));
            }

            var data = new List<string[]>();
            foreach (var node in nodes)
            {
                var row = new List<string>();
                columnsArray.Each((c, i) =>
                {
                    // Totals nodes show only the first column's value and leave the remaining
                    // grouping cells blank.
                    if (!node.IsTotalsNode || i == 0)
                    {
                        row.Add(c.FormatColumnValue(node[c.Name], formatDateOnly));
                    }
                    else
                    {
                        row.Add("");
                    }
                });

                if (includeFirstLastOccurrence)
                {
                    // A missing occurrence time becomes an empty cell, so the cells after it keep
                    // their positions.
                    if (node.FirstOccurrence.HasValue)
                    {
                        row.Add(CustomDateTimeFormatter.Format(node.FirstOccurrence.Value, displayDateFormat, displayHourFormat));
                    }
                    else
                    {
                        row.Add("");
                    }
                    if (node.LastOccurrence.HasValue)
                    {
                        row.Add(CustomDateTimeFormatter.Format(node.LastOccurrence.Value, displayDateFormat, displayHourFormat));
                    }
                    else
                    {
                        row.Add("");
                    }
                }

                // Partial totals are paired with ActualPartialTotals by index. With
                // includeNotRounded, a rounded 3600 seconds and an actual 3420 seconds give the
                // formatted rounded value followed by the actual one in parentheses.
                node.RoundedPartialTotals.Each((p, i) =>
                {
                    row.Add(TimeSpanSeconds.FromSeconds(p).ToTimeSpanString(new FormatTimeSpanOptions(decimalSeparator, timeSpanFormat)) + (includeNotRounded ? " (" + TimeSpanSeconds.FromSeconds(node.ActualPartialTotals[i]).ToTimeSpanString(new FormatTimeSpanOptions(decimalSeparator, timeSpanFormat)) + ")" : ""));
                });

                if (includeTotal)
                {
                    // The grand total uses the same format, pairing Total with ActualTotal.
                    row.Add(TimeSpanSeconds.FromSeconds(node.Total).ToTimeSpanString(new FormatTimeSpanOptions(decimalSeparator, timeSpanFormat)) + (includeNotRounded ? " (" + TimeSpanSeconds.FromSeconds(node.ActualTotal).ToTimeSpanString(new FormatTimeSpanOptions(decimalSeparator, timeSpanFormat)) + ")" : ""));
                }

                if (includeComments)
                {
                    // All notes for the node are combined into one cell with a semicolon
                    // separator.
                    row.Add(NotesUtil.CombineNotes(node.Comments, ";"));
                }

                data.Add(row.ToArray());
            }

            return new TimesheetReport(header.ToArray(), data.ToArray());
        }
    }
}
