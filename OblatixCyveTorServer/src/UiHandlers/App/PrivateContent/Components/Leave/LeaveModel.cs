/*
 * Turns leave data from two sources, report-side models and server domain objects, into the
 * records the UI uses. LeaveModel, LeaveTypeModel and LeaveUserModel each have two Create
 * factories, one per source. LeaveModel's factories build their nested user and type records
 * through those records' own factories and map enums through the extension methods below. Each
 * enum mapping lists its members one by one and throws ArgumentOutOfRangeException for any value
 * it does not list, so a new source member needs its own arm.
 */
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Server.LeaveOfAbsence;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;
#pragma warning disable CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Leave
{
  /// <summary>
  /// NoOfWorkingDays defaults to 0 when a caller omits it, though both factories here pass it
  /// explicitly. Timestamp is held as text, so each source must supply or format a string.
  /// </summary>
  public record LeaveModel(int Id, LeaveUserModel User, LeaveTypeModel LeaveType, DateOnly From, DateOnly To, LeaveApprovalStatusModel? Approved, DayFractionTypeModel DayFractionType, int? ApproverId, string? ApproverDisplayName, string Timestamp, LeaveOperationModel[] AllowedOperations, decimal NoOfWorkingDays=0)
  {
    /// <summary>
    /// Most fields come from the nested LeaveWithUser, while the approver id and display name come
    /// from the outer wrapper. Timestamp is copied as it already arrives. Each allowed operation is
    /// mapped element by element into a new array, and an unmapped value throws.
    /// </summary>
    public static LeaveModel Create(LeaveWithUserAndApprover leave)
      => new LeaveModel(leave.LeaveWithUser.Id, LeaveUserModel.Create(leave.LeaveWithUser.User), LeaveTypeModel.Create(leave.LeaveWithUser.LeaveType), leave.LeaveWithUser.From, leave.LeaveWithUser.To,
        leave.LeaveWithUser.Approved.ToLeaveApprovalStatusModel(), leave.LeaveWithUser.DayFractionType.ToDayFractionTypeModel(), leave.ApproverId,leave.ApproverDisplayName,
        leave.LeaveWithUser.Timestamp,leave.LeaveWithUser.AllowedOperations.Select(o=>o.ToLeaveOperationModel()).ToArray(),leave.LeaveWithUser.NoOfWorkingDays);

    /// <summary>
    /// User, leave type, approver, working days and allowed operations are passed in separately
    /// rather than read from the leave. The translation is only used to resolve the leave type
    /// name. The timestamp is turned into text with its type's own ToString.
    /// </summary>
    public static LeaveModel Create(LeaveOfAbsence.Leave leave, ServerUser user, LeaveType leaveType, int? approverId, string? approverDisplayName, 
      decimal noOfWorkingDays, LeaveOperation[] allowedOperations, ITranslation translation)
      => new LeaveModel(leave.Id, LeaveUserModel.Create(user), LeaveTypeModel.Create(leaveType,translation), leave.From, leave.To,
        leave.ApprovalStatus.ToLeaveApprovalStatusModel(), leave.DayFractionType.ToDayFractionTypeModel(), approverId, approverDisplayName, leave.Timestamp.ToString(), allowedOperations.Select(o=>o.ToLeaveOperationModel()).ToArray(), noOfWorkingDays);
  }

  public static class LeaveOperationModelExtensions
  {
    /// <summary>
    /// A null input gives null, and anything else defers to the non-nullable overload below.
    /// </summary>
    public static LeaveOperationModel? ToLeaveOperationModel(this LeaveOperation? leaveOperation)
    {
      if (leaveOperation == null)
        return null;
      return leaveOperation.Value.ToLeaveOperationModel();
    }

    public static LeaveOperationModel ToLeaveOperationModel(this LeaveOperation leaveOperation)
    {
      // Names map one to one. An integer cast to LeaveOperation that matches no listed member
      // falls to the throwing arm.
      return leaveOperation switch
      {
        LeaveOperation.Create => LeaveOperationModel.Create,
        LeaveOperation.View => LeaveOperationModel.View,
        LeaveOperation.Update => LeaveOperationModel.Update,
        LeaveOperation.Delete => LeaveOperationModel.Delete,
        LeaveOperation.Approve => LeaveOperationModel.Approve,
        LeaveOperation.Deny => LeaveOperationModel.Deny,
        LeaveOperation.RequestDelete => LeaveOperationModel.RequestDelete,
        LeaveOperation.CancelDelete => LeaveOperationModel.CancelDelete,
        LeaveOperation.ApproveDelete => LeaveOperationModel.ApproveDelete,
        LeaveOperation.DenyDelete => LeaveOperationModel.DenyDelete,
        _ => throw new ArgumentOutOfRangeException(nameof(leaveOperation), leaveOperation, null)
      };
    }

    /// <summary>
    /// The parameter type is written out in full because the short name here refers to the return
    /// type.
    /// </summary>
    public static LeaveOperationModel ToLeaveOperationModel(this Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel leaveOperationModel)
    {
      return leaveOperationModel switch
      {
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.Create => LeaveOperationModel.Create,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.View => LeaveOperationModel.View,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.Update => LeaveOperationModel.Update,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.Delete => LeaveOperationModel.Delete,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.Approve => LeaveOperationModel.Approve,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.Deny => LeaveOperationModel.Deny,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.RequestDelete => LeaveOperationModel.RequestDelete,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.CancelDelete => LeaveOperationModel.CancelDelete,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.ApproveDelete => LeaveOperationModel.ApproveDelete,
        Server.Controllers.WebSite.Reports.Leave.Models.LeaveOperationModel.DenyDelete => LeaveOperationModel.DenyDelete,
        _ => throw new ArgumentOutOfRangeException(nameof(leaveOperationModel), leaveOperationModel, null)
      };
    }
  }

  public record LeaveTypeModel(int Id, string Name, string Color, SpecialLeaveTypeModel? SpecialType, bool IsEditable)
  {
    /// <summary>
    /// SpecialType arrives as a string. A non-null value is parsed by member name, so "AnnualLeave"
    /// becomes SpecialLeaveTypeModel.AnnualLeave, while an unknown name makes Enum.Parse throw.
    /// Null stays null.
    /// </summary>
    public static LeaveTypeModel Create(Server.Controllers.WebSite.Reports.Leave.Models.LeaveTypeModel leaveType)
      => new LeaveTypeModel(leaveType.Id, leaveType.Name, leaveType.Color, leaveType.SpecialType != null ? Enum.Parse<SpecialLeaveTypeModel>(leaveType.SpecialType):null,
        leaveType.IsEditable);

    /// <summary>
    /// The translation key takes priority over Name, and the raw Name is used only when the key is
    /// null. IsEditable is true only for ordinary types. A type whose SpecialType is AnnualLeave
    /// gives IsEditable false.
    /// </summary>
    public static LeaveTypeModel Create(LeaveType leaveType, ITranslation translation)
      => new LeaveTypeModel(leaveType.Id, leaveType.NameTranslationKey==null ? leaveType.Name : translation.Translate(leaveType.NameTranslationKey), leaveType.Color,
        leaveType.SpecialType.ToSpecialLeaveTypeModel(), leaveType.SpecialType == null);
  }


  /// <summary>
  /// Holds only the user's id, login name and display name, copied field for field from either
  /// source.
  /// </summary>
  public record LeaveUserModel(int UserId, string Username, string DisplayName)
  {
    public static LeaveUserModel Create(Server.Controllers.WebSite.Reports.Leave.Models.LeaveUserModel user)
      => new LeaveUserModel(user.UserId, user.Username, user.DisplayName);
    
    public static LeaveUserModel Create(ServerUser user)
      => new LeaveUserModel(user.UserId, user.Username, user.DisplayName);
  }

  public static class SpecialLeaveTypeModelUiHandlersExtensions
  {
    /// <summary>
    /// AnnualLeave is the only special type mapped, and null passes through as null.
    /// </summary>
    public static SpecialLeaveTypeModel? ToSpecialLeaveTypeModel(this SpecialLeaveType? leaveType)
    {
      if (leaveType == null)
        return null;
      return leaveType.Value switch
      {
        SpecialLeaveType.AnnualLeave => SpecialLeaveTypeModel.AnnualLeave,
        _ => throw new ArgumentOutOfRangeException(nameof(leaveType), leaveType, null)
      };
    }
  }
}
#pragma warning restore CS8618 // Non-nullable field is uninitialized. Consider declaring as nullable.
