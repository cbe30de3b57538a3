using System.Runtime.CompilerServices;
using CyveTor.Server.Plugins.Scoro.DataAccess;
using CyveTor.Server.Plugins.Scoro.DataAccess.Models;
using CyveTor.Server.Plugins.Scoro.Settings;
using Oblatix.CyveTor.Server.Plugins.TagSources;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Tags;
using Oblatix.CyveTor.Shared.TimeProviders;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Plugins.Scoro.Sync;

/// <summary>
/// Offers the Scoro tasks the settings choose as tags: each task's tags are the starting tags, its
/// project's name and its own name, split and kept once as the tags of a saved combination are (so
/// the sync finds the task again by the tags of an activity). With AssignedOnly each user with a Scoro user gets the tasks
/// related to that Scoro user; otherwise everyone gets them all.
/// </summary>
public class ScoroTagCombinationsUpdater(GlobalAppSettings globalAppSettings, ISecretEncryption encryption, DataProvider dataProvider, TagCombinationsCache tagCombinationsCache,
    IUserDatabase userDatabase, IUserAccessor userAccessor) : ITagSource
{
    public async Task InitStoredTagCombinationForTenantAsync(CancellationToken cancellationToken)
    {
        var snapshot = globalAppSettings.GetSnapshot();
        var settings = snapshot.GetScoroSettings();
        if (settings == null || snapshot.GetScoroConfiguration(encryption) == null)
        {
            return;
        }

        var completedAfter = settings.ShowResolved ? Clock.Today().AddDays(-(settings.ResolvedWithinDays ?? 0)) : (DateOnly?)null;
        var tasks = await dataProvider.GetTasksAsync(completedAfter, cancellationToken).ConfigureAwait(false);
        if (!settings.AssignedOnly)
        {
            await tagCombinationsCache.SaveAsync(null, ToTagCombinations(tasks, settings), cancellationToken).ConfigureAwait(false);
            return;
        }

        foreach (var user in await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false))
        {
            if (globalAppSettings.GetSnapshot(SettingsScopes.User(user.UserId)).GetScoroUserData(encryption) is { } scoroUser)
            {
                await tagCombinationsCache.SaveAsync(user.UserId, ToTagCombinations(tasks.Where(t => t.RelatedUsers?.Contains(scoroUser.UserId) == true), settings),
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }

    public Task UpdateAsync(CancellationToken cancellationToken) => InitStoredTagCombinationForTenantAsync(cancellationToken);

    public async IAsyncEnumerable<TagCombination> GetTagCombinationsAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var settings = globalAppSettings.GetSnapshot().GetScoroSettings();
        if (settings == null)
        {
            yield break;
        }

        foreach (var tagCombination in await tagCombinationsCache.GetAsync(settings.AssignedOnly ? userAccessor.User.UserId : null, cancellationToken).ConfigureAwait(false))
        {
            yield return new TagCombination(tagCombination.Tags, "");
        }
    }

    private static ScoroTagCombination[] ToTagCombinations(IEnumerable<ScoroTaskDto> tasks, ScoroSettings settings) =>
        tasks.Select(t => new ScoroTagCombination(t.TaskId,
            TagUtil.GetAllSingleTagsInSingleCasingFromTagCombination(string.Join(",", settings.StartingTags.Append(t.ProjectName).Append(t.Name))))).ToArray();
}
