namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// The approved tag combinations: for everyone (a group with no users) and for groups of users
/// (by user name).
/// </summary>
public record TagCombinationListDocument(UserTagCombinations[] TagCombinations, string[]? UnparsedTagCombinations, DateTime UpdatedUtcTime);

public record UserTagCombinations(string[] Users, string[] TagCombinations);
