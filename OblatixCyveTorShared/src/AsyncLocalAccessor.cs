namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A value for the current async flow. Scopes stack: disposing one brings back the value before it.
/// </summary>
public class AsyncLocalAccessor<T>
{
    private readonly AsyncLocal<T> _value = new();
    private readonly AsyncLocal<bool> _hasValue = new();
    private readonly Func<T> _default;

    public AsyncLocalAccessor(Func<T> @default)
    {
        _default = @default;
    }

    public T Value => _hasValue.Value ? _value.Value : _default();

    public bool HasValue => _hasValue.Value;

    public IDisposable CreateScope(T value)
    {
        var previous = _value.Value;
        var previousHasValue = _hasValue.Value;
        _value.Value = value;
        _hasValue.Value = true;

        return new Disposable(() =>
        {
            _value.Value = previous;
            _hasValue.Value = previousHasValue;
        });
    }
}
