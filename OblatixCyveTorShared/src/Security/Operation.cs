using System.Reflection;

namespace Oblatix.CyveTor.Shared.Security;

/// <summary>
/// The rights that roles grant. A name after "=" is another name of the same right; the code uses
/// the first one. Names go to the client in camel case.
/// </summary>
public enum Operation
{
    // Every user of the UI.
    LoginAsUser,
    User_View,
    User_Edit,

    // Markers of roles.
    IsAdmin,
    Administrator = IsAdmin,
    ServerAdmin = IsAdmin,
    Administration = IsAdmin,
    ContentEditor,
    CanImpersonateMembers,
    NoUiPermissions,

    // Over the members of a team (team roles).
    ViewAnyTimeline,
    ViewTimeline = ViewAnyTimeline,
    ViewContent = ViewAnyTimeline,
    Read = ViewAnyTimeline,
    Activities_Read = ViewAnyTimeline,
    Basic = ViewAnyTimeline,
    ViewReports,
    ReportRead = ViewReports,
    GetTeamList,
    EditTimelines,
    EditTimeline = EditTimelines,
    EditDevices = EditTimelines,
    Modify = EditTimelines,
    EditLeaveOfAbsenceRequests,
    UpdateLeaves = EditLeaveOfAbsenceRequests,
    LeaveApprove = EditLeaveOfAbsenceRequests,
    LeaveViewLeaveApprovalsAll = EditLeaveOfAbsenceRequests,
    AssignUserActivity = EditLeaveOfAbsenceRequests,
    UserMembership_Edit,
    ManageAnyTeam = UserMembership_Edit,

    // Administration of the server.
    ManageUsers,
    DeleteUsers = ManageUsers,
    View = ManageUsers,
    Edit = ManageUsers,
    Manage = ManageUsers,
    Write = ManageUsers,
    ChangeServerPermissions,
    ServiceUserAuthentication = ChangeServerPermissions,
    ConfigureLeaveOfAbsence,
    UpdateLeaveOfAbsence = ConfigureLeaveOfAbsence,
    ManageWorkingTimeSettings,
    ChangeServerWorkTimeOptions = ManageWorkingTimeSettings,
    GloballyManageSpecialWorkDays = ManageWorkingTimeSettings,
    ViewWorkFreeDaysCountries,
    ChangeServerGeneralOptions,
    ChangeEmailSettings,
    ModifyScreenshotsSettings,
    ModifyServerSettings,
    EditServerSettings,
    GetTeams,
    ManageTags,
    ChangeAdministrationSettings,
    ConfigureInvoicing,
    ReadProductivityAndCategoriesSettings,
    ManageProductivityAndCategories
}

public static class OperationExtensions
{
    private static readonly Dictionary<Operation, string> FirstNames = typeof(Operation).GetFields(BindingFlags.Public | BindingFlags.Static)
        .DistinctBy(f => f.GetValue(null))
        .ToDictionary(f => (Operation) f.GetValue(null)!, f => f.Name);

    /// <summary>
    /// The first name of the operation; ToString may give any of its names.
    /// </summary>
    public static string GetName(this Operation operation) => FirstNames[operation];
}
