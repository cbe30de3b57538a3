namespace CyveTor.Server.Plugins.Scoro;

/// <summary>
/// The plug-in's id (the part of its API's addresses) and its icon.
/// </summary>
public static class ScoroPlugin
{
    public const string Id = "scoro";
    public const string IconName = "scoro.svg";
}
