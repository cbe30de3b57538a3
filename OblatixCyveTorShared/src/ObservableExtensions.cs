using Oblatix.CyveTor.Shared.Logging;

namespace Oblatix.CyveTor.Shared;

public static class ObservableExtensions
{
    /// <summary>
    /// Subscribes so that an exception in the handler is logged and does not end the subscription.
    /// </summary>
    public static IDisposable SafeSubscribe<T>(this IObservable<T> observable, Action<T> onNext)
    {
        return System.ObservableExtensions.Subscribe(observable, value =>
        {
            try
            {
                onNext(value);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        });
    }
}
