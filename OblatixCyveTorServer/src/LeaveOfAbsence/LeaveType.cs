namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

/// <summary>
/// A kind of leave; a special one (annual leave) has a translated name and cannot be changed.
/// </summary>
public record LeaveType(int Id, string Name, string Color, SpecialLeaveType? SpecialType, string? NameTranslationKey)
{
    public static LeaveType CreateNew(string name, string color) => new(0, name, color, null, null);
}
