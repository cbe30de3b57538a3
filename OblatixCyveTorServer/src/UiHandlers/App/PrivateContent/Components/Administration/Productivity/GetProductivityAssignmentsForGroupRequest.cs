using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Administration.Productivity;

/// <summary>
/// The assignments of one group (GroupType a report group type, GroupKey the application) with
/// the assignee types, teams and users to choose from.
/// </summary>
[UiRequest(UiRequestAccess.View)]
public record GetProductivityAssignmentsForGroupRequest(int GroupType, string GroupKey) : IRequest<GetProductivityAssignmentsForGroupResponse>;

public record GetProductivityAssignmentsForGroupResponse(AssigneeTypeNameModel[] AssigneeTypes, AssigneeNameModel[] Teams, AssigneeNameModel[] Users, GroupAssignmentModel[] Assignments);
