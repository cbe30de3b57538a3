namespace Oblatix.CyveTor.Shared;

/// <summary>
/// Tags that go together, with notes, as an outside source offers them.
/// </summary>
public record TagCombination(IEnumerable<string> Tags, string Notes);
