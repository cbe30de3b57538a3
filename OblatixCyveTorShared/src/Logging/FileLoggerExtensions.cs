/*
 * Connects the shared FileLoggerWriter to Microsoft logging. The provider makes one logger per
 * category, and all of these loggers write through the same writer.
 */
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Shared.Logging;

public static class FileLoggerExtensions
{
    public static ILoggingBuilder AddFileLogger(this ILoggingBuilder builder, FileLoggerWriter writer)
    {
        return builder.AddProvider(new FileLoggerProvider(writer));
    }

    private class FileLoggerProvider(FileLoggerWriter writer) : ILoggerProvider
    {
        public ILogger CreateLogger(string categoryName) => new FileLogger(writer, categoryName);

        /// <summary>
        /// Does nothing, so the writer outlives the provider and stays with whoever created it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    private class FileLogger(FileLoggerWriter writer, string category) : ILogger
    {
        /// <summary>
        /// Scopes are not supported, and no scope object is returned.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Information;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (IsEnabled(logLevel))
            {
                // Levels below Information are dropped, and an exception is appended on a new line
                // after the formatted message.
                writer.Write(logLevel.ToString(), category, formatter(state, exception) + (exception == null ? "" : Environment.NewLine + exception));
            }
        }
    }
}
