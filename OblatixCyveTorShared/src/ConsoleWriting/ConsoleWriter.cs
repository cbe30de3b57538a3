/*
 * Writes one line per message to the console: green for success, red for errors, default colour
 * for info.
 */
namespace Oblatix.CyveTor.Shared.ConsoleWriting;

/// <summary>
/// Messages for the person watching the console, coloured by kind.
/// </summary>
public static class ConsoleWriter
{
    /// <summary>
    /// Shared by all messages, so one message's colour change, line and reset never interleave with
    /// another's.
    /// </summary>
    private static readonly object Lock = new();

    public static void Info(string message) => Write(message, null);

    public static void Success(string message) => Write(message, ConsoleColor.Green);

    public static void Error(string message) => Write(message, ConsoleColor.Red);

    private static void Write(string message, ConsoleColor? color)
    {
        lock (Lock)
        {
            if (color.HasValue)
            {
                Console.ForegroundColor = color.Value;
            }

            Console.WriteLine(message);
            // Resets after every line, so later output starts in the default colour.
            Console.ResetColor();
        }
    }
}
