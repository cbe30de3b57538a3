namespace Oblatix.CyveTor.Shared.ProductivityAndCategories;

/// <summary>
/// Whom an assignment is for: a user or a team.
/// </summary>
public record Assignee(AssigneeType Type, int Id);

public enum AssigneeType
{
    User,
    Team
}
