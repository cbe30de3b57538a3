namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A change was prepared against data that has changed since; the server answers 409 with the
/// code and message.
/// </summary>
public class ConcurrencyValidationException(string message, string code) : Exception(message)
{
    public string Code { get; } = code;
}
