namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Typed reads of the MCP settings.
/// </summary>
public static class McpAppSettingsExtensions
{
    /// <summary>
    /// Whether AI assistants may use the server through MCP at /mcp ("mcp.enabled"; off unless set).
    /// </summary>
    public static bool McpEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Get<bool?>("mcp.enabled") ?? false;
}
