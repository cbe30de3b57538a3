using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// The permission sets of the roles. They are properties, so they are ready whatever the order in
/// which the static fields of the two parts are initialized. A role given on the server replaces
/// the default role, so the team roles also hold what every user of the UI needs.
/// </summary>
public partial class ServerRole
{
    private static Operation[] uiUser_Permissions => [Operation.LoginAsUser, Operation.User_View, Operation.User_Edit];

    /// <summary>
    /// What a regular user has, and the role markers that RegularUser leaves out. Everything else
    /// is for administrators (IsAdmin) or comes with a team role.
    /// </summary>
    private static Operation[] all_Permissions => [.. uiUser_Permissions, Operation.IsAdmin, Operation.ContentEditor, Operation.CanImpersonateMembers];

    private static Operation[] contentReader_Permissions => [.. uiUser_Permissions, Operation.ViewAnyTimeline, Operation.ViewReports, Operation.GetTeamList];

    private static Operation[] contentEditor_Permissions =>
    [
        .. contentReader_Permissions,
        Operation.ContentEditor,
        Operation.CanImpersonateMembers,
        Operation.EditTimelines,
        Operation.EditLeaveOfAbsenceRequests,
        Operation.UserMembership_Edit
    ];

    /// <summary>
    /// An archived regular user can no longer sign in.
    /// </summary>
    private static Operation[] regularUser_PermissionsWhenMemberArchived => [];
}
