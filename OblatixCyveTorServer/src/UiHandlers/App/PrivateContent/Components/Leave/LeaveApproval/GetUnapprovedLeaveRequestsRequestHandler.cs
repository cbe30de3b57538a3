/*
 * Builds the list of leave requests waiting on the current user's approval. It loads all users and
 * narrows them to those the current user may edit leave for. It then keeps only leaves whose
 * approver is the current user, whose owner is in that set, and whose status is Pending or None.
 * Each kept leave becomes an UnapprovedLeaveModel with a translated leave type and a working-day
 * count.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Ui;
using Oblatix.CyveTor.Shared.Users;
using System.Data;
using System.Linq;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave.LeaveApproval;
    
public class GetUnapprovedLeaveRequestsRequestHandler(
    LeaveService leaveService,
    IUserDatabase userDatabase,
    LeaveTypeDatabase leaveTypeDatabase,
    RangeServiceProvider rangeServiceProvider,
    TranslationCache translationCache,
    IUserAccessor userAccessor,
    AuthorizationReader authorizationReader
)
    : IRequestHandler<GetUnapprovedLeaveRequestsRequest, GetUnapprovedLeaveRequestsResponse>
{
    
      public async Task<GetUnapprovedLeaveRequestsResponse> Handle(GetUnapprovedLeaveRequestsRequest request,
      CancellationToken cancellationToken)
    {
         var allUsers = await userDatabase.GetAllUsersAsync(cancellationToken).ConfigureAwait(false);

         // Leaves owned by users not returned here are dropped, even when the current user is
         // their approver.
         var targetUsers = await authorizationReader.GetTargetUsersForOperationAsync(AuthorizationUser.Create(userAccessor.User),
             Operation.EditLeaveOfAbsenceRequests, allUsers, cancellationToken).ConfigureAwait(false);

        var targetUserIds = targetUsers.Select(u => u.UserId).ToHashSet();
        // ToDictionary throws on a duplicate user id, and the lookup below throws
        // KeyNotFoundException for a leave whose user is absent.
        var userById = allUsers.ToDictionary(u => u.UserId);

        var leaveTypesArray = await leaveTypeDatabase.GetAllAsync(cancellationToken).ConfigureAwait(false);

        // A leave whose type id is absent from this dictionary makes the lookup below throw.
        var leaveTypes = leaveTypesArray.ToDictionary(lt => lt.Id);

        var all = await leaveService.GetAllAsync(cancellationToken).ConfigureAwait(false);

        var leaves = all.Where(x => x.ApproverId == userAccessor.User.UserId && targetUserIds.Contains(x.UserId) )
            .Where(x => x.ApprovalStatus is LeaveApprovalStatus.Pending or LeaveApprovalStatus.None);

        var translation = (await translationCache.GetTranslationAsync(false, cancellationToken).ConfigureAwait(false));
        // One range service is created per request and shared by every working-day calculation.
        var service = rangeServiceProvider.Create();

        // ToArray runs the deferred filters above once, at this point.
        var approvalLeaves = leaves.Select(x => new UnapprovedLeaveModel(
            x.Id,
            LeaveUserModel.Create(userById[x.UserId]),
            LeaveTypeModel.Create(leaveTypes[x.LeaveTypeId], translation),
            x.From, 
            x.To,
            x.ApprovalStatus.ToLeaveApprovalStatusModel(), 
            x.ApproverId, 
            x.ApproverNotes,
            GetNoOfWorkingDays(service, x.From, x.To, x.DayFractionType),
            x.Timestamp.ToString()))
        .ToArray();

        return new GetUnapprovedLeaveRequestsResponse(approvalLeaves);
    }

      /// <summary>
      /// Multiplies the number of work days the range service returns by the day fraction value;
      /// for example, five work days with a value of 0.5 give 2.5.
      /// </summary>
      private decimal GetNoOfWorkingDays(RangeService service, DateOnly fromDate, DateOnly toDate, DayFractionType dayFractionType)
    {
        var workDays = service.GetWorkDays(fromDate, toDate);
        return workDays.Length * dayFractionType.ToDayFractionValue();
    }
}
