/*
 * Writes log lines from any thread under one lock and switches to a new file when the local date
 * changes.
 */
namespace Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// Appends log lines to one file a day in the given folder.
/// </summary>
public class FileLoggerWriter : IDisposable
{
    private readonly object _lock = new();
    private readonly string _folder;
    private StreamWriter? _writer;
    private DateTime _day;

    public FileLoggerWriter(string folder)
    {
        _folder = folder;
        Directory.CreateDirectory(folder);
    }

    public void Write(string level, string category, string message)
    {
        // Read before the lock, so the time stamp marks when the call came in, and its date picks
        // the file.
        var now = DateTime.Now;

        lock (_lock)
        {
            if (_writer == null || now.Date != _day)
            {
                _writer?.Dispose();
                _day = now.Date;
                // Opens in append mode, so a restart on the same day continues the same
                // server-yyyyMMdd.log file. AutoFlush writes each line at once.
                _writer = new StreamWriter(Path.Combine(_folder, $"server-{_day:yyyyMMdd}.log"), true) { AutoFlush = true };
            }

            _writer.WriteLine($"{now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {category}: {message}");
        }
    }

    public void Dispose()
    {
        lock (_lock)
        {
            _writer?.Dispose();
            _writer = null;
        }
    }
}
