namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

/// <summary>
/// The productivity and category of an application, for everyone (no assignee) or for a user or
/// team.
/// </summary>
public record Assignment(AssignmentKey Key, AssignmentValue Value);

public record AssignmentKey(AssignmentGroup Group, Assignee? Assignee);

public record AssignmentValue(ProductivityType? ProductivityType, int? CategoryId);
