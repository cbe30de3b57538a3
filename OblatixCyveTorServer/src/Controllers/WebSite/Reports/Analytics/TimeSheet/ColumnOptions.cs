using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.TimeSheet;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics.TimeSheet;

public static class ColumnOptions
{
    /// <summary>
    /// The columns in the order given, each headed by its translation ("timesheet.column.days").
    /// </summary>
    public static ColumnOption[] GetColumns(ITranslation translation, ColumnType[] columnTypes) =>
        columnTypes.Select(c => new ColumnOption(c, translation.Translate("timesheet.column." + c.ToString().ToCamelCase()))).ToArray();
}
