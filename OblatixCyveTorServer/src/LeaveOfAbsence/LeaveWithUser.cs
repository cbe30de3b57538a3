/*
 * Holds a leave as reported together with its user, its type and the operations allowed on it,
 * plus a wrapper that adds an optional approver id and display name.
 */
#pragma warning disable CA1050
using System;
using Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;
using Oblatix.CyveTor.Shared.TranslationServices;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence;

public record LeaveWithUser(
    int Id,
    LeaveUserModel User,
    LeaveTypeModel LeaveType,
    DateOnly From,
    DateOnly To,
    LeaveApprovalStatus? Approved,
    DayFractionType DayFractionType,
    string Timestamp,
    LeaveOperation[] AllowedOperations,
    decimal NoOfWorkingDays)
{
    /// <summary>
    /// Converts the user and the type through their model Create methods, translating only the
    /// type. The caller supplies the working days and allowed operations unchanged, and the
    /// timestamp is kept as its ToString text.
    /// </summary>
    public static LeaveWithUser Create(
        Leave leave,
        ServerUser user,
        LeaveType leaveType,
        decimal noOfWorkingDays,
        LeaveOperation[] allowedOperations,
        ITranslation translation) => new (
        leave.Id,
        LeaveUserModel.Create(user),
        LeaveTypeModel.Create(leaveType, translation),
        leave.From,
        leave.To,
        leave.ApprovalStatus,
        leave.DayFractionType,
        leave.Timestamp.ToString(),
        allowedOperations,
        noOfWorkingDays);
}

public record LeaveWithUserAndApprover(
    LeaveWithUser LeaveWithUser,
    int? ApproverId,
    string? ApproverDisplayName);
