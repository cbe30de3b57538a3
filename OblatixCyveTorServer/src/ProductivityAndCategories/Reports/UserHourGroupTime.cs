/*
 * One user's total time in one group during one hour of one date.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

public record UserHourGroupTime<T>(
    int UserId,
    DateOnly Date,
    TimeOnlyHours Hour,
    T GroupId,
    TimeSpanSeconds TotalTime,
    int CommonGroupId)
    where T : struct;
