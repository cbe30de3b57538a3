namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A connection as the connection lists show it.
/// </summary>
public record Connection(string Name, string Description, string ConnectionType, ConnectionAction[] Actions, string IconName);
