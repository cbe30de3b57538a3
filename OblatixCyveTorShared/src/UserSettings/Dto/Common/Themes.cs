namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

/// <summary>
/// The UI's colours: the system's choice, or always light or dark.
/// </summary>
public enum Themes
{
    Automatic,
    Light,
    Dark
}
