namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// What counts as active work time: the computer's activity, tagged time, both, or the user's choice.
/// </summary>
public enum ActiveTimeSource
{
    Computer,
    ComputerAndTags,
    Tags,
    UserControlled
}
