namespace Oblatix.CyveTor.Shared;

/// <summary>
/// The answer of a request that answers nothing.
/// </summary>
public readonly record struct Unit
{
    public static readonly Unit Value = new();
}
