namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.ViewProperties;

/// <summary>
/// The device a kind of timeline is shown under: its owner's name, the device whose timelines
/// are edited, and its place among the devices.
/// </summary>
public record EnvironmentViewProperties(string OwnerName, EnvironmentEditorProperties Editor, int Order);

public record EnvironmentEditorProperties(string EnvironmentId, bool IsReadOnly);
