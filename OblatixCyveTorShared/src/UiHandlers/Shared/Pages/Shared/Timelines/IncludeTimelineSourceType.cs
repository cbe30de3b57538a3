namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

public enum IncludeTimelineSourceType
{
    All,

    /// <summary>
    /// Only timelines whose change log the server keeps (not those of outside sources).
    /// </summary>
    WithPublicChangeLog
}
