using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Shared;

/// <summary>
/// An operation that cannot be done on the data as they are.
/// </summary>
public class OperationValidationException(string message) : ValidationException(message);
