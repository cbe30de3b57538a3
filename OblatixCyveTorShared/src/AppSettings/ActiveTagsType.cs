namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Whether the tags of the active-time settings are the ones included or the ones left out.
/// </summary>
public enum ActiveTagsType
{
    Include,
    Exclude
}
