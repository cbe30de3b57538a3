namespace Oblatix.CyveTor.Shared.Reporting;

/// <summary>
/// What the activities of a report group have in common: the application they ran in (MainGroup,
/// Application), their tags, or a shared report's selection.
/// </summary>
public enum ReportGroupType : byte
{
    MainGroup,
    Application,
    Tag,
    Shared
}
