namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

public abstract class ConnectionField(string id, string type, string label)
{
    public string Id { get; } = id;

    public string Type { get; } = type;

    public string Label { get; } = label;
}
