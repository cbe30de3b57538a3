/*
 * The timelines the current user may see, their device records and their owners.
 */
using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Timelines.Diagnostics;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.Shared.Timelines;

/// <summary>
/// Users is keyed by user id, for lookup by a timeline's OwnerId.
/// </summary>
public record GetTimelinesResult(Timeline[] Timelines, TimelineEnvironment[] TimelineEnvironments, IReadOnlyDictionary<int, ServerUser> Users);
