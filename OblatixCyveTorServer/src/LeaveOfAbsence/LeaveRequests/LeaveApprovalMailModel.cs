/*
 * Gathers the text for a leave approval mail as label and value pairs covering applicant name,
 * leave type, dates and reason, plus a link. Create fills each label by looking up a key in the
 * translation's Mapper and falls back to fixed English text when the translation is null or lacks
 * that key.
 */
using Oblatix.CyveTor.Shared.TranslationServices;
using System;
using System.Collections.Generic;

namespace Oblatix.CyveTor.Server.LeaveOfAbsence.LeaveRequests;

public record LeaveApprovalMailModel(
    bool? IsApproved,
    string Subject,
    string Title,
    string NameLabel,
    string NameValue,
    string LeaveTypeLabel,
    string LeaveTypeValue,
    string FromLabel,
    string FromValue,
    string ToLabel,
    string ToValue,
    string BeforeUrlMessage,
    string Url,
    string UrlLabel,
    string ReasonLabel,
    string ReasonValue)
{
    /// <summary>
    /// A leave whose DayFractionType is not Entire gets a suffix on its type name, so "Vacation"
    /// becomes "Vacation (half a day)" with no translation. A null leaveType leaves only that
    /// suffix or an empty string. The dates use ToLongDateString, which follows the current
    /// culture.
    /// </summary>
    public static LeaveApprovalMailModel Create(
        Leave leave,
        string subject,
        string title,
        bool? isApproved,
        string approverNotes,       
        Translation translation,
        string username,
        LeaveType leaveType,
        string url,
        string beforeUrlMessage,
        string urlLabel) => new(
            isApproved,
            subject,
            title,
            translation?.Mapper.GetValueOrDefault("name") ?? "Name",
            username,
            translation?.Mapper.GetValueOrDefault("type") ?? "Type",
            leaveType?.Name + (leave.DayFractionType != DayFractionType.Entire ? " (" + (translation?.Mapper.GetValueOrDefault("calendar.halfADay") ?? "half a day") + ")" : ""),
            translation?.Mapper.GetValueOrDefault("from") ?? "From",
            leave.From.ToLongDateString(),
            translation?.Mapper.GetValueOrDefault("to") ?? "To",
            leave.To.ToLongDateString(),
            beforeUrlMessage,
            url,
            urlLabel,
            translation?.Mapper.GetValueOrDefault("reason") ?? "Reason",
            approverNotes);
}
