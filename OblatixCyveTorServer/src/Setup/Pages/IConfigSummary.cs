namespace Oblatix.CyveTor.Server.Setup.Pages;

/// <summary>
/// A card of the setup index: one setting and the page that changes it.
/// </summary>
public interface IConfigSummary
{
    Task<ConfigSummaryViewModel> GetViewModelAsync(CancellationToken cancellationToken);
}
