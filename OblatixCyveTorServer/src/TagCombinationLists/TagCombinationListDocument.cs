namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// The approved tag combinations: for everyone (a group with no users) and for groups of users
/// (by user name); as text lines too ("[user1, user2]" before a group's combinations), and the
/// lines of a list file as they were written.
/// </summary>
public record TagCombinationListDocument(UserTagCombinations[] UserTagCombinations, string[] TagCombinations, string[]? UnparsedTagCombinations, DateTime UpdatedUtcTime);

/// <summary>
/// A look at the list file (source File) is done.
/// </summary>
public record TagCombinationListFileUpdateCheckComplete(string? SourceFilePath);

public record UserTagCombinations(string[] Users, string[] TagCombinations);
