namespace Oblatix.CyveTor.Shared;

/// <summary>
/// Runs an action once when disposed.
/// </summary>
public class Disposable : IDisposable
{
    public static readonly IDisposable Empty = new Disposable(() => { });

    private Action? _action;

    public Disposable(Action action)
    {
        _action = action;
    }

    public void Dispose() => Interlocked.Exchange(ref _action, null)?.Invoke();
}
