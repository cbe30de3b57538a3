namespace Oblatix.CyveTor.Server.Plugins;

/// <summary>
/// The environment id of a plug-in's timelines: the plug-in's device, for one tenant when
/// multitenancy gives one.
/// </summary>
public static class PluginEnvironmentId
{
    public static string Create(string deviceId, int? userId) => userId == null ? deviceId : $"{deviceId}-{userId}";
}
