/*
 * Models for assigning productivity in the UI: the assignee and productivity type enums and name
 * pairs. Their factories copy shared types into these models.
 */
using Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Shared.Productivity;
using Oblatix.CyveTor.Shared.ProductivityAndCategories;
using Oblatix.CyveTor.Shared.Teams;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

public enum AssigneeTypeModel
{
    User,
    Team
}

public enum ProductivityTypeModel
{
    Ignore,
    Productive,
    Unproductive
}

public record AssigneeTypeNameModel(AssigneeTypeModel Type, string Name)
{
    /// <summary>
    /// The shared type is converted with ToAssigneeTypeModel; the name is copied as it is.
    /// </summary>
    public static AssigneeTypeNameModel Create(AssigneeTypeName assigneeTypeName) => new(assigneeTypeName.Type.ToAssigneeTypeModel(), assigneeTypeName.Name);
}

/// <summary>
/// Teams and users share this model: Id is a TeamId or a UserId, depending on the list the model is
/// in.
/// </summary>
public record AssigneeNameModel(int Id, string Name)
{
    public static AssigneeNameModel Create(Team team) => new(team.TeamId, team.Name);

    public static AssigneeNameModel Create(ServerUser user) => new(user.UserId, user.DisplayName);
}
