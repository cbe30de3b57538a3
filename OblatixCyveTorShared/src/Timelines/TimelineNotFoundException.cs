/*
 * The exception GetNewPublicChangesAsync throws, putting the missing timeline key in its message.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public class TimelineNotFoundException(string timelineKey) : Exception($"Timeline '{timelineKey}' does not exist.");
