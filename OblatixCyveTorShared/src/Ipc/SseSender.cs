/*
 * Sends server-sent events to every open stream of a user. StreamAsync registers a channel for one
 * HTTP response and copies its messages to the body until it is cancelled. Send formats an event
 * once and pushes it into each of that user's channels.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Json;

namespace Oblatix.CyveTor.Shared.Ipc;

/// <summary>
/// Keeps the open event streams of each user. An event is written as "event: {type name}" with
/// its JSON as data.
/// </summary>
public class SseSender : ISseSender
{
    /// <summary>
    /// For each user, the open channels; the inner dictionary is used as a concurrent set and its
    /// byte values are ignored.
    /// </summary>
    private readonly ConcurrentDictionary<int, ConcurrentDictionary<Channel<string>, byte>> _connections = new();

    public void Send(int userId, object sseEvent)
    {
        var message = $"event: {sseEvent.GetType().Name}\ndata: {JsonConvert.SerializeObject(sseEvent, JsonSettings.Default)}\n\n";

        // A user with no open streams gets nothing, and TryWrite on an unbounded channel does not
        // block the sender.
        foreach (var channel in _connections.GetValueOrDefault(userId)?.Keys ?? Enumerable.Empty<Channel<string>>())
        {
            channel.Writer.TryWrite(message);
        }
    }

    /// <summary>
    /// Streams the user's events to the response until the client disconnects.
    /// </summary>
    public async Task StreamAsync(int userId, HttpResponse response, CancellationToken cancellationToken)
    {
        var channel = Channel.CreateUnbounded<string>();
        var userConnections = _connections.GetOrAdd(userId, _ => new ConcurrentDictionary<Channel<string>, byte>());
        // Registered before the headers are written, so events sent from this point on are queued
        // instead of lost.
        userConnections[channel] = 0;

        try
        {
            response.ContentType = "text/event-stream";
            response.Headers.CacheControl = "no-cache";
            // An SSE comment line, flushed at once so the client sees the stream open before any
            // event arrives.
            await response.WriteAsync(": connected\n\n", cancellationToken).ConfigureAwait(false);
            await response.Body.FlushAsync(cancellationToken).ConfigureAwait(false);

            await foreach (var message in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
            {
                await response.WriteAsync(message, cancellationToken).ConfigureAwait(false);
                await response.Body.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            // Removes only this stream's channel, so the user's other streams keep receiving.
            userConnections.TryRemove(channel, out _);
        }
    }
}
