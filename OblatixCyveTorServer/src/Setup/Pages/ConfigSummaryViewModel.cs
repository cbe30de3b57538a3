/*
 * Holds one setup index card: its text, icon asset name and navigation action, plus an optional
 * warning and a disabled flag.
 */
using Microsoft.AspNetCore.Components;

namespace Oblatix.CyveTor.Server.Setup.Pages;

public record ConfigSummaryViewModel(
    string Title,
    string Value,
    string Description,
    string IconAssetName,
    Action<NavigationManager> OnNavigate,
    string? Warning = null,
    bool IsDisabled = false);
