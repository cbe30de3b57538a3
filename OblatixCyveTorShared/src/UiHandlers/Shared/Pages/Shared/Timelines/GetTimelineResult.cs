/*
 * One timeline checked for the current user, with its owner and device record.
 */
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// IsUpdating holds the timeline's lock state when it was read.
/// </summary>
public record GetTimelineResult(ServerUser Owner, Timeline Timeline, TimelineEnvironment? TimelineEnvironment, bool IsUpdating);
