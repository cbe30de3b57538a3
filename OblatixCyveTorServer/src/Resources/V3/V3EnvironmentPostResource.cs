namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// A device that replaces another (after a reinstall): the replaced one's id, and the new one's
/// values (the requesting client's own when left out).
/// </summary>
public class V3EnvironmentPostResource
{
    public string ReplaceEnvironmentId { get; set; }

    public Dictionary<string, string>? Environment { get; set; }
}
