/*
 * Maps an updating flag to the text "Updating", or to null otherwise.
 */
namespace Oblatix.CyveTor.Server.Controllers.Api;

public static class TimelineUpdateState
{
    public static string? Get(bool isUpdating)
        => isUpdating ? "Updating" : null;
}
