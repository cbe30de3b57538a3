using System.ComponentModel.DataAnnotations;

namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A value of the request that is not valid.
/// </summary>
public class ArgumentValidationException(string message) : ValidationException(message);
