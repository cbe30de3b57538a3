using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.TranslationServices;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

/// <summary>
/// A leave type as reports show it: a special type by name, with its translated name, and not
/// editable.
/// </summary>
public record LeaveTypeModel(int Id, string Name, string Color, string? SpecialType, bool IsEditable)
{
    public static LeaveTypeModel Create(LeaveType leaveType, ITranslation translation) =>
        new(leaveType.Id, leaveType.NameTranslationKey == null ? leaveType.Name : translation.Translate(leaveType.NameTranslationKey), leaveType.Color,
            leaveType.SpecialType?.ToString(), leaveType.SpecialType == null);
}
