namespace Oblatix.CyveTor.Shared.Reporting;

/// <summary>
/// What a report page shows above a group selection.
/// </summary>
public class GroupInfo
{
    public string? Title { get; set; }
}
