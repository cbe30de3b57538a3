using Oblatix.CyveTor.Server.Plugins.Connections;

namespace Oblatix.CyveTor.Server.Plugins.Connections.Forms;

/// <summary>
/// A plug-in's form as the web UI draws it: title, help link, fields, buttons and icon.
/// </summary>
public class ConnectionForm(string title, string? helpLink, ConnectionField[] fields, ConnectionAction[] actions, string iconName)
{
    public string Title { get; } = title;

    public string? HelpLink { get; } = helpLink;

    public ConnectionField[] Fields { get; } = fields;

    public ConnectionAction[] Actions { get; } = actions;

    public string IconName { get; } = iconName;
}
