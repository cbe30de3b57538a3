/*
 * Chooses between a 12-hour clock with AM/PM and a 24-hour clock.
 */
namespace Oblatix.CyveTor.Shared.Display;

public enum DisplayHourFormat
{
    Format12,
    Format24
}
