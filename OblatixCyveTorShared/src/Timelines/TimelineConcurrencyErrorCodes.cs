/*
 * Holds timeline error code strings; InvalidTimestamp is the single one, equal to its name.
 */
namespace Oblatix.CyveTor.Shared.Timelines;

public static class TimelineConcurrencyErrorCodes
{
    public const string InvalidTimestamp = "InvalidTimestamp";
}
