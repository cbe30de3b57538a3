namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// What is done with a timeline: reading it (View, Read), changing its content (Edit, EditLog,
/// Modify, Input for tags, and ManageAll for others' timelines), or what only its owner may do (Write, Delete).
/// </summary>
public enum TimelineAccessType
{
    View,
    Read,
    Edit,
    EditLog,
    Modify,
    Write,
    Delete,
    ManageAll,
    Input
}
