namespace Oblatix.CyveTor.Shared.Mcp.Tools;

/// <summary>
/// A row of a table that other tables point to by its ref.
/// </summary>
public record RefRow<T>(int Ref, T Data);
