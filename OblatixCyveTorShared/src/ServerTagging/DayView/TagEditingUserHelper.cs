/*
 * Decides whose tags the current user may edit. For any other user, the only test is the timeline
 * access check for Edit. The single-user method returns that user or throws, and the list method
 * filters all other users by the same check.
 */
using System.Security;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.ServerTagging.DayView;

/// <summary>
/// Whose tags the current user edits: their own, or another user's with the right to edit that
/// user's timelines.
/// </summary>
public class TagEditingUserHelper(IUserAccessor userAccessor, IUserDatabase userDatabase, TimelineServiceHelper timelineServiceHelper)
{
    public async Task<ServerUser> GetUserForTagEditingAsync(int? userId, CancellationToken cancellationToken)
    {
        // A null id or the caller's own id needs no access check.
        if (userId == null || userId == userAccessor.User.UserId)
        {
            return userAccessor.User;
        }

        if (!await timelineServiceHelper.HasAccessToTimelineAsync(userId.Value, null, null, TimelineAccessType.Edit, cancellationToken).ConfigureAwait(false))
        {
            throw new SecurityException("Not allowed to edit the tags of this user.");
        }

        // Access is checked before the lookup, so a caller without the right gets a
        // SecurityException even for an id with no user.
        return await userDatabase.GetUserAsync(userId.Value, cancellationToken).ConfigureAwait(false)
               ?? throw new NotFoundException($"User {userId} does not exist.");
    }

    /// <summary>
    /// The other users whose tags the current user may edit.
    /// </summary>
    public async Task<ServerUser[]> GetUsersForTagEditingAsync(CancellationToken cancellationToken)
    {
        var users = new List<ServerUser>();
        foreach (var user in (await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false)).Where(u => u.UserId != userAccessor.User.UserId))
        {
            // The checks run one user at a time, each awaited before the next.
            if (await timelineServiceHelper.HasAccessToTimelineAsync(user.UserId, null, null, TimelineAccessType.Edit, cancellationToken).ConfigureAwait(false))
            {
                users.Add(user);
            }
        }

        return users.ToArray();
    }

    /// <summary>
    /// Runs the same checks and discards the user; the returned task faults with the same
    /// exceptions.
    /// </summary>
    public Task AssertUserForTagEditingAsync(int? userId, CancellationToken cancellationToken) => GetUserForTagEditingAsync(userId, cancellationToken);
}
