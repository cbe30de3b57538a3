namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// The checks the tools make of their arguments before reading anything.
/// </summary>
public static class McpRequestChecks
{
    /// <summary>
    /// Throws when a field is none of the valid ones (any casing).
    /// </summary>
    public static void CheckFields(string[] fields, string[] validFields)
    {
        var invalidFields = fields.Where(f => !validFields.Contains(f, StringComparer.OrdinalIgnoreCase)).ToArray();
        if (invalidFields.Length > 0)
        {
            throw new ArgumentException($"Invalid fields: {string.Join(", ", invalidFields)}. Valid fields are: {string.Join(", ", validFields)}");
        }
    }

    public static void CheckMaxRowCount(int maxRowCount)
    {
        if (maxRowCount is < 1 or > 10000)
        {
            throw new ArgumentException("maxRowCount must be between 1 and 10000.");
        }
    }
}
