namespace Oblatix.CyveTor.Server.Resources;

/// <summary>
/// Protocol version 2: a client's stopwatch and the device it runs on.
/// </summary>
public class ClientStateResource
{
    public StopwatchStateResource StopwatchState { get; set; }

    public dynamic? ClientEnvironment { get; set; }
}
