namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// The distinct rows of a ref table, numbered from 1 in the order they were first added.
/// </summary>
public class TableRows<T> where T : notnull
{
    private readonly Dictionary<T, RowRef> _refs = [];

    public RowRef GetOrAdd(T row)
    {
        if (!_refs.TryGetValue(row, out var rowRef))
        {
            rowRef = new RowRef(_refs.Count + 1);
            _refs.Add(row, rowRef);
        }

        return rowRef;
    }

    public IEnumerable<RefRow<T>> Rows() => _refs.Select(r => new RefRow<T>(r.Value.Value, r.Key));
}

/// <summary>
/// The ref of a row in a ref table.
/// </summary>
public record RowRef(int Value);
