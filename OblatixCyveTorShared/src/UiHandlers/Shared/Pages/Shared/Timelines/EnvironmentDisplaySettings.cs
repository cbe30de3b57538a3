using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// The order of a user's devices in the day view and the hidden ones, and the same for the users
/// whose tags the user edits; kept in the user's setting dayView.environmentDisplay.
/// </summary>
public record EnvironmentDisplaySettings(EnvironmentDisplayItem[]? Environments, EnvironmentDisplaySettingsForOtherUsers[]? OtherUsers);

public record EnvironmentDisplayItem(string EnvironmentId, EnvironmentVisibility? Visibility);

public record EnvironmentDisplaySettingsForOtherUsers(EnvironmentDisplayItem[] Environments, int UserId);

public enum EnvironmentVisibility
{
    Hidden
}

public static class EnvironmentDisplaySettingsExtensions
{
    public static EnvironmentDisplaySettings? GetEnvironmentDisplay(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<EnvironmentDisplaySettings?>("dayView.environmentDisplay");

    public static void SetEnvironmentDisplay(this IGlobalAppSettingsUpdater updater, EnvironmentDisplaySettings settings) => updater.Update("dayView.environmentDisplay", settings);
}
