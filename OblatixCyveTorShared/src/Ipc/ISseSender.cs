namespace Oblatix.CyveTor.Shared.Ipc;

/// <summary>
/// Sends server-sent events to the browsers a user has connected.
/// </summary>
public interface ISseSender
{
    void Send(int userId, object sseEvent);
}
