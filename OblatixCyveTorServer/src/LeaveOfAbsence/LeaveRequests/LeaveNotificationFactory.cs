/*
 * Builds the leave workflow's notices in two shapes from one template. Create fills the
 * placeholder values and makes a CreateNotification for a recipient. CreateMailAsync reuses
 * Create, translates its key into text and renders an HTML mail. Each public method only picks the
 * event name and the recipient (approver or leave owner), plus the approval flag and the
 * approver's notes where they apply. A missing recipient id falls back to the leave's user, and a
 * recipient without a valid address gets no mail.
 */
using System.Net;
using System.Net.Mail;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Notifications;
using Oblatix.CyveTor.Server.Mailing;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

/// <summary>
/// The notices of the leave workflow: an in-app notification (text leave.{event} with the values
/// {name}, {type}, {from}, {to} and {reason}) and a mail with the same text to the same user, at the user's e-mail
/// address or user name when that is one (no mail without). New leave and delete requests go to
/// the approver; everything else to the leave's user.
/// </summary>
public class LeaveNotificationFactory(UserCache userCache, LeaveTypeDatabase leaveTypeDatabase, TranslationCache translationCache, UrlHelper urlHelper)
{
    /// <summary>
    /// ApproverId is nullable; when it is null, Create sends the notice to the leave's own user
    /// instead.
    /// </summary>
    public CreateNotification CreateNewLeaveNotificationAsync(Leave leave) => Create(leave, "created", leave.ApproverId);

    public CreateNotification CreateNewLeaveForOtherUserNotificationAsync(Leave leave) => Create(leave, "createdForYou", leave.UserId);

    public CreateNotification CreateUpdatedLeaveForOtherUseNotificationAsync(Leave leave) => Create(leave, "updatedForYou", leave.UserId);

    public CreateNotification CreateNewLeaveDeleteRequestNotificationAsync(Leave leave) => Create(leave, "deleteRequested", leave.ApproverId);

    public CreateNotification CreateLeaveApprovedNotificationAsync(Leave leave) => Create(leave, "approved", leave.UserId);

    public CreateNotification CreateLeaveDeleteApprovedNotificationAsync(Leave leave) => Create(leave, "deleteApproved", leave.UserId);

    /// <summary>
    /// The approver's notes become the {reason} value, and the result is an already completed task.
    /// </summary>
    public Task<CreateNotification> CreateLeaveDeniedNotificationAsync(Leave leave, string? approverNotes, CancellationToken cancellationToken) =>
        Task.FromResult(Create(leave, "declined", leave.UserId, approverNotes));

    public Task<CreateNotification> CreateLeaveDeleteDeniedNotificationAsync(Leave leave, string? approverNotes, CancellationToken cancellationToken) =>
        Task.FromResult(Create(leave, "deleteDeclined", leave.UserId, approverNotes));

    public Task<Mail?> CreateNewLeaveMailAsync(Leave leave, CancellationToken cancellationToken) => CreateMailAsync(leave, "created", leave.ApproverId, null, null, cancellationToken);

    public Task<Mail?> LeaveForOtherUserCreatedMailAsync(Leave leave, CancellationToken cancellationToken) => CreateMailAsync(leave, "createdForYou", leave.UserId, null, null, cancellationToken);

    public Task<Mail?> LeaveForOtherUserUpdatedMailAsync(Leave leave, CancellationToken cancellationToken) => CreateMailAsync(leave, "updatedForYou", leave.UserId, null, null, cancellationToken);

    public Task<Mail?> CreateNewLeaveDeleteRequestMailAsync(Leave leave, CancellationToken cancellationToken) => CreateMailAsync(leave, "deleteRequested", leave.ApproverId, null, null, cancellationToken);

    /// <summary>
    /// The isApproved flag is true for approvals, false for denials and null for all other mails.
    /// </summary>
    public Task<Mail?> CreateLeaveApprovedMailAsync(Leave leave, CancellationToken cancellationToken) => CreateMailAsync(leave, "approved", leave.UserId, true, null, cancellationToken);

    public Task<Mail?> CreateLeaveDeniedMailAsync(Leave leave, string? approverNotes, CancellationToken cancellationToken) =>
        CreateMailAsync(leave, "declined", leave.UserId, false, approverNotes, cancellationToken);

    public Task<Mail?> CreateLeaveDeleteApprovedMailAsync(Leave leave, CancellationToken cancellationToken) => CreateMailAsync(leave, "deleteApproved", leave.UserId, true, null, cancellationToken);

    public Task<Mail?> CreateLeaveDeleteDeniedMailAsync(Leave leave, string? approverNotes, CancellationToken cancellationToken) =>
        CreateMailAsync(leave, "deleteDeclined", leave.UserId, false, approverNotes, cancellationToken);

    private CreateNotification Create(Leave leave, string leaveEvent, int? recipientId, string? approverNotes = null)
    {
        // Dates use the yyyy-MM-dd pattern whatever the culture. An unknown user or leave type
        // gives an empty value, and the leave type lookup blocks on the database call.
        var values = new Dictionary<string, string>
        {
            ["{name}"] = userCache.Get(leave.UserId)?.DisplayName ?? "",
            ["{type}"] = leaveTypeDatabase.GetAsync(leave.LeaveTypeId, CancellationToken.None).GetAwaiter().GetResult()?.Name ?? "",
            ["{from}"] = leave.From.ToString("yyyy-MM-dd"),
            ["{to}"] = leave.To.ToString("yyyy-MM-dd"),
            ["{reason}"] = approverNotes ?? ""
        };
        // The translation key is leave.{event}, for example leave.deleteApproved. The text itself
        // is translated later, from these values.
        return new CreateNotification(recipientId ?? leave.UserId, null, null, null, NotificationState.Info, $"leave.{leaveEvent}", null, values);
    }

    private async Task<Mail?> CreateMailAsync(Leave leave, string leaveEvent, int? recipientId, bool? isApproved, string? approverNotes, CancellationToken cancellationToken)
    {
        var recipient = userCache.Get(recipientId ?? leave.UserId);
        // Email is used first, and the user name only when no e-mail is set. Either one must parse
        // as a mail address, or no mail is made.
        var address = recipient?.Email ?? recipient?.Username;
        if (address == null || !MailAddress.TryCreate(address, out _))
        {
            return null;
        }

        var translation = await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false);
        // Create is called again only for its key and values, so the mail text matches the in-app
        // notice.
        var notification = Create(leave, leaveEvent, recipientId, approverNotes);
        var text = NotificationExtensions.GetTranslatedMessageFromValues(translation, notification.ContentTranslationKey, notification.TranslationValues);
        // Fetched again with the caller's token. The type must exist, because leaveType! passes it
        // on without a null check.
        var leaveType = await leaveTypeDatabase.GetAsync(leave.LeaveTypeId, cancellationToken).ConfigureAwait(false);
        // GetAbsoluteUrl("") gives the site root of the current request as the link. The {name}
        // value is read back from the values Create filled.
        var model = LeaveApprovalMailModel.Create(leave, text, text, isApproved, approverNotes ?? "", translation, notification.TranslationValues!["{name}"], leaveType!, urlHelper.GetAbsoluteUrl(""),
            translation.Translate("leave.mail.beforeUrl"), translation.Translate("leave.mail.open"));

        return new Mail { To = [address], Subject = model.Subject, HtmlBody = Render(model) };
    }

    private static string Render(LeaveApprovalMailModel model)
    {
        // Labels and values are HTML-encoded, so names and notes show as text and not as markup.
        string Row(string label, string value) => $"<tr><td>{WebUtility.HtmlEncode(label)}</td><td>{WebUtility.HtmlEncode(value)}</td></tr>";

        // The reason row is added only when ReasonValue is not empty.
        return $"<h2>{WebUtility.HtmlEncode(model.Title)}</h2><table>{Row(model.NameLabel, model.NameValue)}{Row(model.LeaveTypeLabel, model.LeaveTypeValue)}" +
               $"{Row(model.FromLabel, model.FromValue)}{Row(model.ToLabel, model.ToValue)}{(model.ReasonValue.Length > 0 ? Row(model.ReasonLabel, model.ReasonValue) : "")}</table>" +
               $"<p>{WebUtility.HtmlEncode(model.BeforeUrlMessage)} <a href=\"{WebUtility.HtmlEncode(model.Url)}\">{WebUtility.HtmlEncode(model.UrlLabel)}</a></p>";
    }
}
