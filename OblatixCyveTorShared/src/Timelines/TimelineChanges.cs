/*
 * Pairs a timeline with a batch of its changes, as GetNewPublicChangesAsync returns them.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public record TimelineChanges(Timeline Timeline, Change[] Changes);
