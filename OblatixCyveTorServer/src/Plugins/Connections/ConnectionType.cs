namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A kind of connection a user can add, with the action that adds one.
/// </summary>
public record ConnectionType(string Name, string Description, ConnectionAction Action, string IconName);
