/*
 * Stages of the startup-service run, moved forward by StartupHandler's background task.
 */
namespace Oblatix.CyveTor.Server.Hosting;

public enum StartupServicesState
{
    NotStarted,
    Starting,
    Started,
    Failed
}
