/*
 * Adds a favourite link to, or removes one from, the favoriteLinks setting through a settings
 * updater, and commits the whole array, keeping each URL at most once.
 */
using System.Reactive;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Services;

/// <summary>
/// Each user's favourite links, in the user's own setting favoriteLinks; a link is there once.
/// </summary>
public class AddOrRemoveFavoriteLinkRequestHandler(GlobalAppSettings appSettings) : IRequestHandler<AddOrRemoveFavoriteLinkRequest, Unit>
{
    public async Task<Unit> Handle(AddOrRemoveFavoriteLinkRequest request, CancellationToken cancellationToken)
    {
        using var updater = await appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
        // Any entry with the URL is dropped first, so adding it again replaces its type and moves
        // it to the end, and removing an absent URL leaves the list as it was.
        var links = (updater.Get<FavoriteLink[]?>("favoriteLinks") ?? []).Where(l => l.Url != request.Url);
        updater.Update("favoriteLinks", (request.Add ? links.Append(new FavoriteLink(request.Url, request.Type)) : links).ToArray());
        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
        return Unit.Default;
    }
}

public record FavoriteLink(string Url, FavoriteLinkType Type);
