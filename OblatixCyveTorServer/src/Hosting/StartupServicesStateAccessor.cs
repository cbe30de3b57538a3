namespace Oblatix.CyveTor.Server.Hosting;

/// <summary>
/// How far the startup services are; StartupHandler moves it on.
/// </summary>
public class StartupServicesStateAccessor
{
    public StartupServicesState State { get; set; } = StartupServicesState.NotStarted;
}
