/*
 * Handles a UI request that either updates an existing leave or creates a new one. The requested
 * day fraction is checked against the global half-day setting before the service is called. A
 * present Id selects the update path, and an absent Id selects creation.
 */
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave;

[UiRequest(UiRequestAccess.View)]
public record EditLeaveRequest(
    int? Id,
    int? UserId,
    DateOnly From,
    DateOnly To,
    int TypeId,
    DayFractionTypeModel DayFractionType,
    int? ApproverId,
    string Timestamp
) : IRequest<Unit>;

public class EditLeaveRequestHandler(
    IUserAccessor userAccessor,
    GlobalAppSettings appSettings,
    LeaveService leaveService
) : IRequestHandler<EditLeaveRequest, Unit>
{
    public async Task<Unit> Handle(EditLeaveRequest request, CancellationToken cancellationToken)
    {
        // The setting is read from a fresh snapshot on each request, so switching it off rejects
        // half-day submissions immediately, whether they create or update.
        if (request.DayFractionType == DayFractionTypeModel.HalfDay && !appSettings.GetSnapshot().GetHalfDayLeaveEnabled())
        {
            throw new InvalidOperationException("Half day leave is not enabled and therefore not allowed");
        }
        
        if (request.Id.HasValue)
        {
            // UserId and ApproverId from the request are not passed on this path, and the
            // Timestamp string is parsed as a RandomSequence and passed through MustNotBeNull
            // before reaching the service.
            await leaveService.UpdateAsync(
                request.Id.Value, 
                request.From, 
                request.To, 
                request.TypeId, 
                request.DayFractionType.ToDayFractionType(),
                RandomSequence.Parse(request.Timestamp).MustNotBeNull(),
                cancellationToken
            );
        }
        else
        {
            // A null UserId means the leave is created for the signed-in user, and the request's
            // Timestamp is not used on this path.
            await leaveService.CreateAsync(
                request.UserId ?? userAccessor.User.UserId, 
                request.From, 
                request.To, 
                request.TypeId, 
                request.DayFractionType.ToDayFractionType(),  
                request.ApproverId,
                cancellationToken
            );
        }

        return Unit.Value;
    }
}
