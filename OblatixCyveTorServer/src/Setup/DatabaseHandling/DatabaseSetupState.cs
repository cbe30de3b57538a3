namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// What the database pages of one setup session have chosen so far.
/// </summary>
public class DatabaseSetupState
{
    public string? DatabaseProvider { get; set; }

    public string? ServerName { get; set; }

    public string? AdminUsername { get; set; }

    public string? AdminPassword { get; set; }
}
