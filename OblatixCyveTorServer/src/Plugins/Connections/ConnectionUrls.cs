namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// The addresses of one plug-in's API (ui-api/connections/{pluginId}/…) and of the connection
/// pages of the web UI.
/// </summary>
public class ConnectionUrls(string pluginId)
{
    public static string MyConnections => "connections/my";

    public static string ConnectionsConfiguration => "connections/configuration";

    public string ApiAction(string action, string? id = null) => id == null ? $"ui-api/connections/{pluginId}/{action}" : $"ui-api/connections/{pluginId}/{action}/{Uri.EscapeDataString(id)}";

    /// <summary>
    /// The page that shows a message; the text comes URL-encoded.
    /// </summary>
    public string Message(string encodedMessage, UrlMessageType type = UrlMessageType.Error) => $"connections/message?type={type}&text={encodedMessage}";

    public string MyConnectionsForm(string form) => $"{MyConnections}/{pluginId}/{form}";

    public string ConnectionsConfigurationForm(string form) => $"{ConnectionsConfiguration}/{pluginId}/{form}";
}
