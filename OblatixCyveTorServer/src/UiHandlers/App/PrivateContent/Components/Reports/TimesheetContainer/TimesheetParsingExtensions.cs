/*
 * Converts timesheet email report settings, which store enums as strings inside nested Timesheet,
 * Email and Schedule records, into the flat TimesheetEmailReportModel and back again. It also
 * builds the TimesheetEmail that is actually sent from a model. CreateModel parses each string
 * with case-insensitive Enum.Parse and maps the result through the ToModel-style switches.
 * CreateSettings maps back through the From-style switches and resolves name clashes against the
 * caller's set of existing names. Both CreateSettings and CreateEmail rebuild data sources from
 * TeamId and UserIds through CreateDataSources, and every enum switch throws
 * ArgumentOutOfRangeException for a value outside its listed cases.
 */
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.TimesheetContainer;

/// <summary>
/// Paired switch methods map each enum in both directions: ToModel and the To*Model methods go from
/// stored enums to model enums, and the From*Model methods go back.
/// </summary>
public static class TimesheetParsingExtensions
{
    /// <summary>
    /// Flattens the stored settings into the model's positional fields. Enum.Parse throws
    /// ArgumentException if GroupBy, TotalBy, the rounding type or the schedule frequency is not a
    /// member name, so a bad stored string fails the whole conversion.
    /// </summary>
    public static TimesheetEmails.TimesheetEmailReportModel CreateModel(this Timesheets.EmailReports.TimesheetEmailReportSettings settings)
    {
        var id = settings.Id;
        var name = settings.Name;
        // SingleOrDefault yields null when no data source has a TeamId or when DataSources is
        // null. It throws InvalidOperationException if two or more data sources carry a TeamId.
        var teamId = settings.Timesheet.DataSources?.SingleOrDefault(ds => ds.TeamId != null)?.TeamId;
        // Every user data source becomes a "UserId;EnvironmentId" entry; the team's is the TeamId.
        // A null DataSources list leaves userIds null rather than empty.
        var userIds = settings.Timesheet.DataSources?
            .Where(ds => ds.TeamId == null)
            .Select(ds => $"{ds.UserId};{ds.EnvironmentId}")
            .ToArray();
        // Each comma-separated entry must parse on its own, e.g. "days,user" gives [Days, User].
        // An empty GroupBy splits into one empty entry, and Enum.Parse rejects that.
        var columns = settings.Timesheet.GroupBy
            .Split(",")
            .Select(g => ToModel(Enum.Parse<Oblatix.CyveTor.Shared.TimeSheet.ColumnType>(g, ignoreCase: true)))
            .ToArray();
        var totalBy = ToTotalTypeModel(Enum.Parse<Oblatix.CyveTor.Shared.TimeSheet.TotalType>(settings.Timesheet.TotalBy, ignoreCase: true));
        var includeFirstLastOccurrence = settings.Timesheet.IncludeFirstLastOccurrence;
        var includeNotes = settings.Timesheet.IncludeNotes;
        // Rounding counts as enabled only when the Rounding object is present. Without it, the
        // flags below fall back to false, accuracy to 0 and the type to "nearest".
        var enableRounding = settings.Timesheet.Rounding is not null;
        var neverRoundToZero = settings.Timesheet.Rounding?.NeverRoundToZero ?? false;
        var includeNotRounded = settings.Timesheet.Rounding?.IncludeNotRounded ?? false;
        // Kept nullable here so a missing Rounding object stays null until the constructor call
        // turns it into 0.
        var accuracy = (int?)settings.Timesheet.Rounding?.Accuracy;
        // The "nearest" fallback lets the parse succeed even when rounding is disabled. The model
        // therefore always holds a valid RoundType, which CreateSettings ignores when
        // EnableRounding is false.
        var roundingType = ToModel(Enum.Parse<Oblatix.CyveTor.Shared.TimeSheet.RoundingOption>(settings.Timesheet.Rounding?.Type ?? "nearest", ignoreCase: true));
        var filter = settings.Timesheet.Filter;
        var onlyBillable = settings.Timesheet.OnlyBillable;
        var recipients = settings.Email.Recipients;
        var dateRange = settings.Timesheet.DateRangeType;
        // The frequency string is parsed into the stored enum first and then mapped to the model
        // enum by the four-case switch.
        var mailingFrequency = ToModel(Enum.Parse<Timesheets.EmailReports.ScheduleFrequency>(settings.Schedule.Frequency, ignoreCase: true));
        var month = settings.Schedule.Month;
        var day = settings.Schedule.Day;
        var daysOfWeek = settings.Schedule.DaysOfWeek;
        var at = settings.Schedule.TimeOfDay;
        var attachmentType = settings.Email.AttachmentType;
        // Arguments are positional, so their order must match the model's constructor parameters
        // exactly.
        return new TimesheetEmails.TimesheetEmailReportModel(id, name, teamId, userIds, columns, totalBy, includeFirstLastOccurrence,
            includeNotes, enableRounding, neverRoundToZero, includeNotRounded, accuracy ?? 0, roundingType, filter, onlyBillable, recipients, dateRange, mailingFrequency, month, day, daysOfWeek, at, attachmentType);
    }

    /// <summary>
    /// Inverse of CreateModel. It returns a settings record stamped with DateTime.UtcNow, keeps the
    /// model's Id or generates a new one, and renames the report if its name is already in
    /// existingNames.
    /// </summary>
    public static Timesheets.EmailReports.TimesheetEmailReportSettings CreateSettings(this TimesheetEmails.TimesheetEmailReportModel model, IReadOnlySet<string> existingNames, Oblatix.CyveTor.Shared.Security.IUserAccessor userAccessor)
    {
        // Rebuilds the data source list from the team id and the user id entries, using the user
        // accessor.
        var dataSources = model.TeamId.CreateDataSources(model.UserIds, userAccessor);

        // When rounding is disabled the whole rounding record is null, matching how CreateModel
        // derives EnableRounding from its presence. The rounding type is stored as its enum name
        // passed through ToCamelCase. CreateModel reads it back ignoring case, so the casing does
        // not affect the round trip.
        var rounding = model.EnableRounding
            ? new Timesheets.EmailReports.TimesheetRoundingSettings(new TimeSpanSeconds(model.RoundAccuracyInSeconds), FromRoundingModel(model.RoundType).ToString().ToCamelCase(), model.NeverRoundToZero, model.IncludeNotRounded)
            : null;

        var timesheet = new Timesheets.EmailReports.TimesheetEmailReportTimesheetSettings(
            dataSources,
            model.DateRange,
            string.Join(",", model.ShowColumns.Select(c => ColumnTypeToSetting(c))),
            FromTotalTypeModel(model.TotalBy).ToString().ToCamelCase(),
            model.IncludeFirstLastOccurrence,
            model.IncludeNotes,
            rounding,
            model.Filter,
            model.OnlyBillable);

        var email = new Timesheets.EmailReports.TimesheetEmailReportEmailSettings(
            model.Recipients, model.AttachmentType);

        var schedule = new Timesheets.EmailReports.ScheduleSettings(
            ((Timesheets.EmailReports.ScheduleFrequency)model.MailingFrequency).ToString().ToCamelCase(),
            model.Month,
            model.Day,
            model.DaysOfWeek,
            model.At);

        // GetUniqueName is only reached on a clash, so the stored name then always carries a
        // numeric suffix.
        var name = existingNames.Contains(model.Name)
            ? model.Name.GetUniqueName(existingNames)
            : model.Name;

        return new Timesheets.EmailReports.TimesheetEmailReportSettings(
            model.Id ?? Guid.NewGuid().ToString(),
            name,
            timesheet,
            email,
            schedule,
            DateTime.UtcNow);
    }

    /// <summary>
    /// Walks the candidates name, "name (1)", "name (2)" and so on lazily, returning the first one
    /// not in existingNames. For example, with {"Weekly", "Weekly (1)"} taken, it returns "Weekly
    /// (2)".
    /// </summary>
    private static string GetUniqueName(this string name, IReadOnlySet<string> existingNames)
    {
        return Enumerable.Range(0, int.MaxValue)
            .Select(i => i == 0 ? name : $"{name} ({i})")
            .First(newName => !existingNames.Contains(newName));
    }

    /// <summary>
    /// Turns a model into the email to send. Column headers are resolved through the translation,
    /// and the attachment type and date range strings are parsed here. An unknown string in either
    /// field therefore surfaces only at send time, as an ArgumentException.
    /// </summary>
    public static Timesheets.EmailReports.TimesheetEmail CreateEmail(this TimesheetEmails.TimesheetEmailReportModel model, Oblatix.CyveTor.Shared.TranslationServices.ITranslation translation,
        Oblatix.CyveTor.Shared.Security.IUserAccessor userAccessor
    )
    {
        var dataSources = model.TeamId.CreateDataSources(model.UserIds, userAccessor);
        // Column model values are mapped to the shared ColumnType before ColumnOptions builds the
        // translated column list.
        var showColumns = model.ShowColumns.Select(e => e.FromColumnTypeModel()).ToArray();
        var columns = Controllers.WebSite.Reports.Analytics.TimeSheet.ColumnOptions.GetColumns(translation, showColumns);
        var exportType = Enum.Parse<Oblatix.CyveTor.Shared.DataExport.ExportType>(model.AttachmentType, ignoreCase: true);
         var dateRange = Enum.Parse<Timesheets.EmailReports.TimesheetDateRangeType>(model.DateRange, ignoreCase: true);
        var totalType = FromTotalTypeModel(model.TotalBy);
        var rounding = FromRoundingModel(model.RoundType);
        // Rounding is null when disabled, mirroring CreateSettings. When enabled, the accuracy in
        // seconds is wrapped in TimeSpanSeconds.
        var parameters = new Timesheets.EmailReports.TimesheetParameters(dataSources, dateRange, columns,
            totalType, model.IncludeFirstLastOccurrence, model.IncludeNotes,
            !model.EnableRounding
                ? null
                : new Timesheets.EmailReports.TimesheetRounding(
                    new TimeSpanSeconds(model.RoundAccuracyInSeconds),
                    rounding,
                    model.NeverRoundToZero,
                    model.IncludeNotRounded), model.Filter, model.OnlyBillable);

        var emailParameters = new Timesheets.EmailReports.TimesheetEmailReportEmail(model.Recipients, exportType);
        // A null or empty report name falls back to the translated "defaultSubject" text as the
        // subject.
        return new Timesheets.EmailReports.TimesheetEmail(string.IsNullOrEmpty(model.Name) ? translation.Translate("defaultSubject") : model.Name, parameters, emailParameters);
    }

    /// <summary>
    /// Maps the fifteen listed model column types to the shared ColumnType of the same name.
    /// CreateEmail uses it to build its column list.
    /// </summary>
    public static Oblatix.CyveTor.Shared.TimeSheet.ColumnType FromColumnTypeModel(this TimesheetEmails.ColumnTypeModel model)
        => model switch
        {
            TimesheetEmails.ColumnTypeModel.AllTags => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.AllTags,
            TimesheetEmails.ColumnTypeModel.FirstLevelTags => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.FirstLevelTags,
            TimesheetEmails.ColumnTypeModel.SecondLevelTags => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.SecondLevelTags,
            TimesheetEmails.ColumnTypeModel.ThirdLevelTags => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.ThirdLevelTags,
            TimesheetEmails.ColumnTypeModel.FourthLevelTags => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.FourthLevelTags,
            TimesheetEmails.ColumnTypeModel.FifthLevelTags => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.FifthLevelTags,
            TimesheetEmails.ColumnTypeModel.SixthLevelTags => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.SixthLevelTags,
            TimesheetEmails.ColumnTypeModel.Days => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Days,
            TimesheetEmails.ColumnTypeModel.Months => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Months,
            TimesheetEmails.ColumnTypeModel.Years => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Years,
            TimesheetEmails.ColumnTypeModel.Timeline => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Timeline,
            TimesheetEmails.ColumnTypeModel.Notes => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Notes,
            TimesheetEmails.ColumnTypeModel.User => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.User,
            TimesheetEmails.ColumnTypeModel.Source => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Source,
            TimesheetEmails.ColumnTypeModel.Billable => Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Billable,
            _ => throw new ArgumentOutOfRangeException(nameof(model), model, null)
        };

    /// <summary>
    /// Maps the four stored schedule frequencies to the model. The reverse direction in
    /// CreateSettings uses a numeric cast instead of a switch.
    /// </summary>
    public static TimesheetEmails.ScheduleFrequencyModel ToModel(this Timesheets.EmailReports.ScheduleFrequency frequency)
        => frequency switch
        {
            Timesheets.EmailReports.ScheduleFrequency.Daily => TimesheetEmails.ScheduleFrequencyModel.Daily,
            Timesheets.EmailReports.ScheduleFrequency.Weekly => TimesheetEmails.ScheduleFrequencyModel.Weekly,
            Timesheets.EmailReports.ScheduleFrequency.Monthly => TimesheetEmails.ScheduleFrequencyModel.Monthly,
            Timesheets.EmailReports.ScheduleFrequency.Yearly => TimesheetEmails.ScheduleFrequencyModel.Yearly,
            _ => throw new ArgumentOutOfRangeException(nameof(frequency), frequency, null)
        };

    /// <summary>
    /// Used by CreateModel after parsing the stored rounding type, including the "nearest"
    /// fallback.
    /// </summary>
    public static TimesheetEmails.RoundingOptionModel ToModel(this Oblatix.CyveTor.Shared.TimeSheet.RoundingOption option)
        => option switch
        {
            Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.Nearest => TimesheetEmails.RoundingOptionModel.Nearest,
            Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.Top => TimesheetEmails.RoundingOptionModel.Top,
            Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.Bottom => TimesheetEmails.RoundingOptionModel.Bottom,
            Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.KeepSameTotal => TimesheetEmails.RoundingOptionModel.KeepSameTotal,
            _ => throw new ArgumentOutOfRangeException(nameof(option), option, null)
        };

    /// <summary>
    /// Reverse of the rounding mapping. CreateSettings uses it before camel-casing the stored name,
    /// and CreateEmail uses it for the runtime rounding.
    /// </summary>
    public static Oblatix.CyveTor.Shared.TimeSheet.RoundingOption FromRoundingModel(this TimesheetEmails.RoundingOptionModel option)
        => option switch
        {
            TimesheetEmails.RoundingOptionModel.Nearest => Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.Nearest,
            TimesheetEmails.RoundingOptionModel.Top => Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.Top,
            TimesheetEmails.RoundingOptionModel.Bottom => Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.Bottom,
            TimesheetEmails.RoundingOptionModel.KeepSameTotal => Oblatix.CyveTor.Shared.TimeSheet.RoundingOption.KeepSameTotal,
            _ => throw new ArgumentOutOfRangeException(nameof(option), option, null)
        };

    /// <summary>
    /// Used by CreateModel after the case-insensitive parse of TotalBy.
    /// </summary>
    public static TimesheetEmails.TotalTypeModel ToTotalTypeModel(this Oblatix.CyveTor.Shared.TimeSheet.TotalType type)
        => type switch
        {
            Oblatix.CyveTor.Shared.TimeSheet.TotalType.All => TimesheetEmails.TotalTypeModel.All,
            Oblatix.CyveTor.Shared.TimeSheet.TotalType.Day => TimesheetEmails.TotalTypeModel.Day,
            Oblatix.CyveTor.Shared.TimeSheet.TotalType.Week => TimesheetEmails.TotalTypeModel.Week,
            Oblatix.CyveTor.Shared.TimeSheet.TotalType.Month => TimesheetEmails.TotalTypeModel.Month,
            Oblatix.CyveTor.Shared.TimeSheet.TotalType.Year => TimesheetEmails.TotalTypeModel.Year,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

    /// <summary>
    /// Used both by CreateSettings, which stores the camel-cased name, and by CreateEmail, which
    /// needs the enum itself.
    /// </summary>
    public static Oblatix.CyveTor.Shared.TimeSheet.TotalType FromTotalTypeModel(this TimesheetEmails.TotalTypeModel type)
        => type switch
        {
            TimesheetEmails.TotalTypeModel.All => Oblatix.CyveTor.Shared.TimeSheet.TotalType.All,
            TimesheetEmails.TotalTypeModel.Day => Oblatix.CyveTor.Shared.TimeSheet.TotalType.Day,
            TimesheetEmails.TotalTypeModel.Week => Oblatix.CyveTor.Shared.TimeSheet.TotalType.Week,
            TimesheetEmails.TotalTypeModel.Month => Oblatix.CyveTor.Shared.TimeSheet.TotalType.Month,
            TimesheetEmails.TotalTypeModel.Year => Oblatix.CyveTor.Shared.TimeSheet.TotalType.Year,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

    /// <summary>
    /// Private column mapping used by CreateModel. Overload resolution picks it over the other
    /// ToModel methods by its parameter type.
    /// </summary>
    private static TimesheetEmails.ColumnTypeModel ToModel(this Oblatix.CyveTor.Shared.TimeSheet.ColumnType model)
        => model switch
        {
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.AllTags => TimesheetEmails.ColumnTypeModel.AllTags,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.FirstLevelTags => TimesheetEmails.ColumnTypeModel.FirstLevelTags,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.SecondLevelTags => TimesheetEmails.ColumnTypeModel.SecondLevelTags,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.ThirdLevelTags => TimesheetEmails.ColumnTypeModel.ThirdLevelTags,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.FourthLevelTags => TimesheetEmails.ColumnTypeModel.FourthLevelTags,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.FifthLevelTags => TimesheetEmails.ColumnTypeModel.FifthLevelTags,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.SixthLevelTags => TimesheetEmails.ColumnTypeModel.SixthLevelTags,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Days => TimesheetEmails.ColumnTypeModel.Days,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Months => TimesheetEmails.ColumnTypeModel.Months,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Years => TimesheetEmails.ColumnTypeModel.Years,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Timeline => TimesheetEmails.ColumnTypeModel.Timeline,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Notes => TimesheetEmails.ColumnTypeModel.Notes,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.User => TimesheetEmails.ColumnTypeModel.User,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Source => TimesheetEmails.ColumnTypeModel.Source,
            Oblatix.CyveTor.Shared.TimeSheet.ColumnType.Billable => TimesheetEmails.ColumnTypeModel.Billable,
            _ => throw new ArgumentOutOfRangeException(nameof(model), model, null)
        };

    /// <summary>
    /// Writes each column as its model member name via nameof, e.g. FirstLevelTags gives
    /// "FirstLevelTags". These names are not camel-cased, unlike TotalBy and the rounding type, but
    /// CreateModel parses them ignoring case either way.
    /// </summary>
    private static string ColumnTypeToSetting(this TimesheetEmails.ColumnTypeModel model)
        => model switch
        {
            TimesheetEmails.ColumnTypeModel.AllTags => nameof(TimesheetEmails.ColumnTypeModel.AllTags),
            TimesheetEmails.ColumnTypeModel.FirstLevelTags => nameof(TimesheetEmails.ColumnTypeModel.FirstLevelTags),
            TimesheetEmails.ColumnTypeModel.SecondLevelTags => nameof(TimesheetEmails.ColumnTypeModel.SecondLevelTags),
            TimesheetEmails.ColumnTypeModel.ThirdLevelTags => nameof(TimesheetEmails.ColumnTypeModel.ThirdLevelTags),
            TimesheetEmails.ColumnTypeModel.FourthLevelTags => nameof(TimesheetEmails.ColumnTypeModel.FourthLevelTags),
            TimesheetEmails.ColumnTypeModel.FifthLevelTags => nameof(TimesheetEmails.ColumnTypeModel.FifthLevelTags),
            TimesheetEmails.ColumnTypeModel.SixthLevelTags => nameof(TimesheetEmails.ColumnTypeModel.SixthLevelTags),

            TimesheetEmails.ColumnTypeModel.Days => nameof(TimesheetEmails.ColumnTypeModel.Days),
            TimesheetEmails.ColumnTypeModel.Months => nameof(TimesheetEmails.ColumnTypeModel.Months),
            TimesheetEmails.ColumnTypeModel.Years => nameof(TimesheetEmails.ColumnTypeModel.Years),
            TimesheetEmails.ColumnTypeModel.Timeline => nameof(TimesheetEmails.ColumnTypeModel.Timeline),
            TimesheetEmails.ColumnTypeModel.Notes => nameof(TimesheetEmails.ColumnTypeModel.Notes),
            TimesheetEmails.ColumnTypeModel.User => nameof(TimesheetEmails.ColumnTypeModel.User),
            TimesheetEmails.ColumnTypeModel.Source => nameof(TimesheetEmails.ColumnTypeModel.Source),
            TimesheetEmails.ColumnTypeModel.Billable => nameof(TimesheetEmails.ColumnTypeModel.Billable),

            _ => throw new ArgumentOutOfRangeException(nameof(model), model, null)
        };
}
