/*
 * Result of the environments tool: a note, plus environments and users tables.
 */
namespace Oblatix.CyveTor.Shared.Mcp.Tools.GetEnvironments;

public record GetEnvironmentsForMcpResponse(string? Notes = null, McpTableModel? Environments = null, McpTableModel? Users = null);
