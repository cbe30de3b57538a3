namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// A table as the tools return it: the column names and, for each row, its values in that order.
/// </summary>
public record McpTableModel(string[] Columns, object?[][] Rows);
