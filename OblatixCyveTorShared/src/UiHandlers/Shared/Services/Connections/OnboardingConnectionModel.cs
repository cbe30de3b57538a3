/*
 * An onboarding entry whose action may be absent or flagged as disabled.
 */
namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Services.Connections;

public record OnboardingConnectionModel(string Id, string Title, string Description, bool IsActionDisabled, ConnectionActionModel? Action, string IconName);
