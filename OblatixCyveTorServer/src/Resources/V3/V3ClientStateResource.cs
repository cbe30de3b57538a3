namespace Oblatix.CyveTor.Server.Resources.V3;

/// <summary>
/// What a client reports of its stopwatch.
/// </summary>
public class V3ClientStateResource
{
    public StopwatchStateResource StopwatchState { get; set; }
}
