/*
 * Holds what the user picker shows: an everyone entry, the current user, the visible teams and all
 * other users.
 */
namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

public record UserPickerModel(UserPickerTeamModel EveryoneTeam,
    UserPickerUserModel CurrentUser,
    UserPickerTeamModel[] Teams,
    UserPickerUserModel[] UsersWithoutCurrent);


public record UserPickerTeamModel(int TeamId, string TeamName);

public record UserPickerUserModel(int UserId, string UserName, string PickerDisplayName);
