namespace Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// The program's own log, for code that has no logger injected. Writes to the file log once the
/// program has set Writer.
/// </summary>
public static class ApplicationLog
{
    public static FileLoggerWriter? Writer { get; set; }

    public static void WriteInfo(string message) => Writer?.Write("Information", "Application", message);

    public static void WriteInfo(string format, params object[] args) => WriteInfo(string.Format(format, args));

    public static void WriteError(string message) => Writer?.Write("Error", "Application", message);

    public static void WriteError(Exception exception) => WriteError(exception.ToString());
}
