/*
 * A leave type with its total workdays, kept as a decimal.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Reports.Leave.Models;

public record LeaveByTypeTotalWorkDays(LeaveTypeModel LeaveType, decimal TotalWorkDays);
