/*
 * Decides, for each stage of a leave request's life, whether anyone should be told, then builds an
 * in-app notification and a mail through LeaveNotificationFactory. The notification is stored
 * through NotificationService with the request's token, and only then is the mail handed to
 * IMailSender without awaiting it. Most methods return early unless a leave approver exists and
 * the global settings require approval. The create path differs: it still tells the owner about a
 * leave someone else booked when approval is off. The create and update paths compare the acting
 * user with the leave owner to pick who is addressed, and the factory may return no mail.
 */
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.Extensions.Logging;
namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;
/// <summary>
/// Responsible for composing leave notifications (in-app <see cref="Notification"/> rows
/// and optional e-mail via <see cref="IMailSender"/>) and sending them.
/// </summary>
public class LeaveNotificationSender
{
    private readonly LeaveNotificationFactory _leaveNotificationFactory;
    private readonly NotificationService _notificationService;
    private readonly IMailSender _mailSender;
    /// <summary>
    /// Read through GetSnapshot on every call rather than cached at construction, so each event
    /// sees the approval setting current at that moment.
    /// </summary>
    private readonly GlobalAppSettings _appSettings;

    public LeaveNotificationSender(
        LeaveNotificationFactory leaveNotificationFactory,
        NotificationService notificationService,
        IMailSender mailSender,
        GlobalAppSettings appSettings)
    {
        _leaveNotificationFactory = leaveNotificationFactory;
        _notificationService = notificationService;
        _mailSender = mailSender;
        _appSettings = appSettings;
    }

    public async Task SendLeaveCreatedNotificationsAsync(
        Leave leave,
        int currentUserId,
        CancellationToken cancellationToken)
    {
        var approvalRequired = _appSettings.GetSnapshot().GetLeaveApprovalRequired();
        // With approval required but no approver assigned there is no one to ask, so nothing is
        // sent, even when someone other than the owner created the leave.
        if (approvalRequired && leave.ApproverId is null)
        {
            return;
        }

        var isCurrentUser = currentUserId == leave.UserId;
        // The approver is only asked when owners book their own pending leave and the approver is
        // someone else. For example, user 7 booking with approver 9 takes this path, but if 7 is
        // also the approver nothing goes out.
        var requiresApprovalNotification = isCurrentUser
                                           && approvalRequired
                                           && leave.ApprovalStatus == LeaveApprovalStatus.Pending
                                           && leave.ApproverId != currentUserId;
        // When approval is off and owners book their own leave, neither branch matches and both
        // values stay null.
        var isOtherUser = !isCurrentUser;

        CreateNotification? createLeaveNotification = null;
        Mail? mail = null;

        if (requiresApprovalNotification)
        {
            createLeaveNotification = _leaveNotificationFactory
                .CreateNewLeaveNotificationAsync(leave);
            mail = await _leaveNotificationFactory
                .CreateNewLeaveMailAsync(leave, cancellationToken)
                .ConfigureAwait(false);
        }
        else if (isOtherUser)
        {
            // For example, current user 3 creating a leave for user 5 lands here whatever the
            // approval setting or status.
            createLeaveNotification = _leaveNotificationFactory
                .CreateNewLeaveForOtherUserNotificationAsync(leave);
            mail = await _leaveNotificationFactory
                .LeaveForOtherUserCreatedMailAsync(leave, cancellationToken)
                .ConfigureAwait(false);
        }

        if (createLeaveNotification != null)
        {
            // An exception or cancellation here propagates before the mail line, so a mail is only
            // queued once the in-app notification was stored.
            await _notificationService
                .CreateAsync(createLeaveNotification, cancellationToken)
                .ConfigureAwait(false);
        }

        if (mail != null)
        {
            // The caller does not wait for delivery, and the send outlives the request, whose token
            // is cancelled when it ends.
            _mailSender.SendAsync(mail, cancellationToken: CancellationToken.None).Forget();
        }
    }

    public async Task SendLeaveUpdatedNotificationsAsync(
        Leave leaveBefore,
        Leave leaveAfter,
        int currentUserId,
        CancellationToken cancellationToken)
    {
        // Edits send nothing without an approver on the updated leave or with approval switched
        // off.
        if (leaveAfter.ApproverId is null
            || _appSettings.GetSnapshot().GetLeaveApprovalRequired() is false)
        {
            return;
        }

        CreateNotification? createLeaveNotification = null;
        Mail? mail = null;

        if (leaveAfter.UserId != currentUserId)
        {
            // Someone other than the owner edited the leave, so the owner is told, using the
            // leave's state after the edit.
            createLeaveNotification = _leaveNotificationFactory
                .CreateUpdatedLeaveForOtherUseNotificationAsync(leaveAfter);

            mail = await _leaveNotificationFactory
                .LeaveForOtherUserUpdatedMailAsync(leaveAfter, cancellationToken)
                .ConfigureAwait(false);
        }
        else if (leaveBefore.ApproverId != leaveAfter.ApproverId)
        {
            // Owners edited their own leave and the approver changed, for example from 4 to 6 or
            // from none to 6, so the new approver gets a fresh request as for a new leave. An
            // owner edit that keeps the same approver sends nothing.
            createLeaveNotification = _leaveNotificationFactory
                .CreateNewLeaveNotificationAsync(leaveAfter);

            mail = await _leaveNotificationFactory
                .CreateNewLeaveMailAsync(leaveAfter, cancellationToken)
                .ConfigureAwait(false);
        }

        if (createLeaveNotification != null)
        {
            await _notificationService
                .CreateAsync(createLeaveNotification, cancellationToken)
                .ConfigureAwait(false);
        }

        if (mail != null)
        {
            // Not awaited and given CancellationToken.None, for the reason stated on the create
            // path.
            _mailSender.SendAsync(mail, cancellationToken: CancellationToken.None).Forget();
        }
    }

    public async Task SendLeaveDeleteRequestedNotificationsAsync(
        Leave leave,
        CancellationToken cancellationToken)
    {
        // Requests to delete a leave go through approval, so they are gated the same way as the
        // other approval events.
        if (!leave.ApproverId.HasValue
            || !_appSettings.GetSnapshot().GetLeaveApprovalRequired())
        {
            return;
        }

        var createLeaveNotification = _leaveNotificationFactory
            .CreateNewLeaveDeleteRequestNotificationAsync(leave);

        // Here the mail is built before the notification is stored, so a failure storing it drops
        // both.
        var mail = await _leaveNotificationFactory
            .CreateNewLeaveDeleteRequestMailAsync(leave, cancellationToken)
            .ConfigureAwait(false);

        // The notification is passed on without the null check the mail gets.
        await _notificationService
            .CreateAsync(createLeaveNotification, cancellationToken)
            .ConfigureAwait(false);

        if (mail != null)
        {
            _mailSender.SendAsync(mail, cancellationToken: CancellationToken.None).Forget();
        }
    }

    public async Task SendLeaveApprovedNotificationsAsync(
        Leave leave,
        CancellationToken cancellationToken)
    {
        // The leave is the one just approved; anything else sends nothing.
        if (!leave.ApproverId.HasValue
            || leave.ApprovalStatus != LeaveApprovalStatus.Approved
            || !_appSettings.GetSnapshot().GetLeaveApprovalRequired())
        {
            return;
        }

        // The in-app notice is stored before the mail is built, so a failure building the mail
        // still leaves the notice in place.
        var createLeaveApprovedNotification = _leaveNotificationFactory
            .CreateLeaveApprovedNotificationAsync(leave);

        await _notificationService
            .CreateAsync(createLeaveApprovedNotification, cancellationToken)
            .ConfigureAwait(false);

        var mail = await _leaveNotificationFactory
            .CreateLeaveApprovedMailAsync(leave, cancellationToken)
            .ConfigureAwait(false);

        if (mail != null)
        {
            _mailSender.SendAsync(mail, cancellationToken: CancellationToken.None).Forget();
        }
    }

    public async Task SendLeaveDeclinedNotificationsAsync(
        Leave leave,
        string? approverNotes,
        CancellationToken cancellationToken)
    {
        // Unlike the approved path, the leave's approval status is not checked here.
        if (!leave.ApproverId.HasValue
            || !_appSettings.GetSnapshot().GetLeaveApprovalRequired())
        {
            return;
        }

        // Unlike the builders used in the other methods, this one is awaited and receives the
        // token. It gets the approver's notes, which may be null.
        var createLeaveDeniedNotification = await _leaveNotificationFactory
            .CreateLeaveDeniedNotificationAsync(leave, approverNotes, cancellationToken)
            .ConfigureAwait(false);

        await _notificationService
            .CreateAsync(createLeaveDeniedNotification, cancellationToken)
            .ConfigureAwait(false);

        // The same notes go into the mail, so notification and mail carry the same reason.
        var mail = await _leaveNotificationFactory
            .CreateLeaveDeniedMailAsync(leave, approverNotes, cancellationToken)
            .ConfigureAwait(false);

        if (mail != null)
        {
            _mailSender.SendAsync(mail, cancellationToken: CancellationToken.None).Forget();
        }
    }

    public async Task SendLeaveDeleteApprovedNotificationsAsync(
        Leave leave,
        CancellationToken cancellationToken)
    {
        // Gated like the other approval events. The leave's status is not inspected before
        // confirming the deletion.
        if (!leave.ApproverId.HasValue
            || !_appSettings.GetSnapshot().GetLeaveApprovalRequired())
        {
            return;
        }

        var createLeaveDeleteApprovedNotification = _leaveNotificationFactory
            .CreateLeaveDeleteApprovedNotificationAsync(leave);

        await _notificationService
            .CreateAsync(createLeaveDeleteApprovedNotification, cancellationToken)
            .ConfigureAwait(false);

        var mail = await _leaveNotificationFactory
            .CreateLeaveDeleteApprovedMailAsync(leave, cancellationToken)
            .ConfigureAwait(false);

        if (mail != null)
        {
            _mailSender.SendAsync(mail, cancellationToken: CancellationToken.None).Forget();
        }
    }

    public async Task SendLeaveDeleteDeniedNotificationsAsync(
        Leave leave,
        string? approverNotes,
        CancellationToken cancellationToken)
    {
        if (!leave.ApproverId.HasValue
            || !_appSettings.GetSnapshot().GetLeaveApprovalRequired())
        {
            return;
        }

        // Mirrors the declined path: awaited builder, optional approver notes, and the
        // notification stored before the mail is built.
        var createLeaveDeleteDeniedNotification = await _leaveNotificationFactory
            .CreateLeaveDeleteDeniedNotificationAsync(leave, approverNotes, cancellationToken)
            .ConfigureAwait(false);

        await _notificationService
            .CreateAsync(createLeaveDeleteDeniedNotification, cancellationToken)
            .ConfigureAwait(false);

        var mail = await _leaveNotificationFactory
            .CreateLeaveDeleteDeniedMailAsync(leave, approverNotes, cancellationToken)
            .ConfigureAwait(false);

        if (mail != null)
        {
            // As elsewhere, a null mail from the factory means only the in-app notification is
            // delivered.
            _mailSender.SendAsync(mail, cancellationToken: CancellationToken.None).Forget();
        }
    }
}
