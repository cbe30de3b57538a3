using System.Diagnostics;
using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared.Profiling;

public static class Profiler
{
    private static readonly TimeSpan SlowTask = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Times the work until the result is disposed, and logs it when it took longer than a second.
    /// </summary>
    public static IDisposable Task(string name)
    {
        var stopwatch = Stopwatch.StartNew();
        return new Disposable(() =>
        {
            if (stopwatch.Elapsed > SlowTask)
            {
                ApplicationLog.WriteInfo($"Slow task {name}: {stopwatch.ElapsedMilliseconds} ms");
            }
        });
    }

    /// <summary>
    /// Records a failure with what was being done.
    /// </summary>
    public static void Error(Exception exception, string message) => ApplicationLog.WriteError($"{message} {exception}");
}
