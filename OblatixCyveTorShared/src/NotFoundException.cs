namespace Oblatix.CyveTor.Shared;

/// <summary>
/// What was asked for does not exist; the server answers 404.
/// </summary>
public class NotFoundException(string message) : Exception(message);
