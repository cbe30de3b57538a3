namespace Oblatix.CyveTor.Shared.Helpers;

public static class ExceptionExtensions
{
    /// <summary>
    /// Whether the exception only tells that the token was cancelled.
    /// </summary>
    public static bool IsCancelledBy(this Exception exception, CancellationToken cancellationToken)
    {
        return exception is OperationCanceledException && cancellationToken.IsCancellationRequested;
    }
}
