/*
 * Hosts the web server with a startup type and extra controller assemblies, then starts and stops
 * it.
 */
using System.Reflection;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Server.Web;

public interface IWebHost : IDisposable
{
    string Url { get; }

    void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class;

    bool Start();

    void Stop(string reason);
}
