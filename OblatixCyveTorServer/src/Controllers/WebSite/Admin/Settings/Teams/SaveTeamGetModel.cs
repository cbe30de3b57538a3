namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Teams;

/// <summary>
/// The team edit form: its name, every user name, and the members ("username" or
/// "username;device").
/// </summary>
public class SaveTeamGetModel
{
    public string Name { get; set; }
    public string[] AllUsers { get; set; }
    public string[] Users { get; set; }
}
