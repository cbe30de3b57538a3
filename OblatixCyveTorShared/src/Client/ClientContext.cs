namespace Oblatix.CyveTor.Shared.Client;

/// <summary>
/// The client's own clock for the current request.
/// </summary>
public record ClientContext(DateTimeOffset Time);
