namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// Projects rows onto the requested columns through each column's selector.
/// </summary>
public static class McpTableFactory
{
    /// <summary>
    /// The table of the rows; with skipNullColumns a column whose values are all null is left out.
    /// </summary>
    public static McpTableModel Create<T>(IEnumerable<T> rows, string[] fields, IReadOnlyDictionary<string, Func<T, object?>> selectors, bool skipNullColumns = true)
    {
        var values = rows.Select(row => fields.Select(f => selectors[f](row)).ToArray()).ToArray();
        var columns = Enumerable.Range(0, fields.Length)
            .Where(i => !skipNullColumns || values.Length == 0 || values.Any(v => v[i] != null))
            .ToArray();

        return new McpTableModel(columns.Select(i => fields[i]).ToArray(), values.Select(v => columns.Select(i => v[i]).ToArray()).ToArray());
    }

    /// <summary>
    /// The table of the rows, or null when there are none.
    /// </summary>
    public static McpTableModel? CreateIfNotEmpty<T>(IEnumerable<T> rows, string[] fields, IReadOnlyDictionary<string, Func<T, object?>> selectors, bool skipNullColumns = true)
    {
        var list = rows.ToList();
        return list.Count == 0 ? null : Create(list, fields, selectors, skipNullColumns);
    }
}
