/*
 * Checks whether an IP address string is valid for a workplace rule. It passes the string to
 * WorkplaceSettingsFormatter.TryParseIpAddress and reports only whether parsing succeeded.
 */
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Workplaces.Settings;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace;

[UiRequest(CyveTor.Shared.Ui.UiRequestAccess.View)]
public record WorkplaceRuleIpValidationRequest(string IpAddress) : IRequest<WorkplaceRuleIpValidationResponse>;
public record WorkplaceRuleIpValidationResponse(bool IsValid);
public class WorkplaceRuleIpValidationRequestHandler : IRequestHandler<WorkplaceRuleIpValidationRequest, WorkplaceRuleIpValidationResponse>
{
	public Task<WorkplaceRuleIpValidationResponse> Handle(WorkplaceRuleIpValidationRequest request, CancellationToken cancellationToken)
	{
		// Both parsed outputs are discarded, and only the success flag reaches the response.
		bool isValidIp = WorkplaceSettingsFormatter.TryParseIpAddress(request.IpAddress, out _, out _);

		WorkplaceRuleIpValidationResponse response = new(IsValid: isValidIp);

		// The check runs synchronously, so its result is wrapped in a completed task.
		return Task.FromResult(response);
	}
}
