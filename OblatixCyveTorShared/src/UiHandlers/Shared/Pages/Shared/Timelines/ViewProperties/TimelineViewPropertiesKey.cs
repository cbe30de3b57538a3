namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines.ViewProperties;

/// <summary>
/// A timeline as the registrations match it: its schema's type name and its device.
/// </summary>
public record TimelineViewPropertiesKey(string TimelineType, string EnvironmentId);
