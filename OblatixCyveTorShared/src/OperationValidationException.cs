using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Shared;

/// <summary>
/// An operation that cannot be done on the data as they are; Code names the text the UI shows.
/// </summary>
public class OperationValidationException(string message, string? code = null) : ValidationException(message)
{
    public string? Code { get; } = code;
}
