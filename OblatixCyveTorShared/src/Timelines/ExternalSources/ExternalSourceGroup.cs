/*
 * A group of an outside source's activities, with its id, name and color.
 */
namespace Oblatix.CyveTor.Shared.Timelines.ExternalSources;

public record ExternalSourceGroup(string GroupId, string Name, string Color);
