/*
 * Lists the email addresses of users, taken from their usernames. When multitenancy is on, only
 * the current user's record is queried; otherwise every user is queried. Usernames that fail the
 * data-annotation email check are left out.
 */
using System.ComponentModel.DataAnnotations;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.UserEmails;

[UiRequest(UiRequestAccess.View)]
public record GetUserEmailRequest : IRequest<GetUserEmailsResponse>;

public record GetUserEmailsResponse(string[] Emails);

public class GetUserEmailsRequestHandler : IRequestHandler<GetUserEmailRequest, GetUserEmailsResponse>
{
	private readonly IUserDatabase _userDatabase;

	private readonly IMultitenancySettings _multitenancySettings;
	private readonly IUserAccessor _userAccessor;

	public GetUserEmailsRequestHandler(
		IMultitenancySettings multitenancySettings,
		IUserDatabase userDatabase,
		IUserAccessor userAccessor)
	{
		_multitenancySettings = multitenancySettings;
		_userDatabase = userDatabase;
		_userAccessor = userAccessor;
	}

	public async Task<GetUserEmailsResponse> Handle(GetUserEmailRequest request, CancellationToken cancellationToken)
	{
		var validator = new EmailAddressAttribute();

		// Under multitenancy, the query is narrowed to the caller's user id, so one tenant cannot
		// see other users' addresses.
		var users = await _userDatabase.GetAsync(_multitenancySettings.Enabled ? UserDatabaseQuery.All.WithUserId(_userAccessor.User.UserId) : UserDatabaseQuery.All, cancellationToken);

		// EmailAddressAttribute does only a loose check, needing one '@' that is neither first nor
		// last. Non-email usernames are dropped silently rather than reported.
		var validEmails = users.Select(u => u.Username).Where(validator.IsValid).ToArray();

		return new GetUserEmailsResponse(validEmails);
	}
}
