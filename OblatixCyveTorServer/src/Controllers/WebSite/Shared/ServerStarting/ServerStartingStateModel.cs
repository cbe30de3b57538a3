/*
 * Response model carrying a single startup services state value.
 */
using Oblatix.CyveTor.Server.Hosting;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.ServerStarting
{
    public record ServerStartingStateModel(StartupServicesState State);
}
