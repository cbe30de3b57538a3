/*
 * Serves remote calls by name. The name is looked up in the request type cache, the body is
 * deserialized into that type with the shared JSON settings, and the local mediator runs it in the
 * caller's service scope. The runtime type of the result decides how it is written back, and an
 * unknown name answers 404.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Oblatix.CyveTor.Shared.Json;
using Oblatix.CyveTor.Shared.Mediator;

namespace Oblatix.CyveTor.Shared.Ipc;

/// <summary>
/// Runs a request named by a remote caller: the JSON body becomes the request (a body that does
/// not answers 400), its handler runs,
/// and the answer is written as JSON, as a file (FileStreamResponse) or as a streamed JSON array
/// (IAsyncEnumerable).
/// </summary>
public class RemoteRequestHandler(RequestTypeCache requestTypeCache)
{
    /// <summary>
    /// Maps a file name's extension to a content type for file answers.
    /// </summary>
    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    public Type? GetRequestType(string requestName) => requestTypeCache.GetType(requestName);

    public async Task<IResult> HandleAsync(HttpContext context, string requestName)
    {
        var requestType = GetRequestType(requestName);
        if (requestType == null)
        {
            return Results.NotFound($"Request '{requestName}' not found");
        }

        using var reader = new StreamReader(context.Request.Body);
        var body = await reader.ReadToEndAsync(context.RequestAborted).ConfigureAwait(false);
        object request;
        try
        {
            // An empty or whitespace body is read as "{}", so a call without a body binds to the
            // type's default values. Only JSON errors become a 400; other exceptions propagate.
            request = JsonConvert.DeserializeObject(string.IsNullOrWhiteSpace(body) ? "{}" : body, requestType, JsonSettings.Default)!;
        }
        catch (JsonException e)
        {
            return Results.BadRequest(e.Message);
        }

        // Uses the request's own service scope and abort token, so a client that disconnects
        // cancels the handler.
        var response = await context.RequestServices.GetRequiredService<LocalMediator>().SendAsync(request, context.RequestAborted).ConfigureAwait(false);

        if (response is FileStreamResponse file)
        {
            // An unknown extension falls back to application/octet-stream, and the file name also
            // becomes the download name.
            return Results.File(file.Stream, ContentTypes.TryGetContentType(file.FileName, out var contentType) ? contentType : "application/octet-stream", file.FileName);
        }

        // Takes the item type from the response's IAsyncEnumerable<T> interface. A null response
        // leaves it null and is written as JSON null below.
        var itemType = response?.GetType().GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IAsyncEnumerable<>))
            ?.GetGenericArguments()[0];

        if (itemType != null)
        {
            return Results.Stream(stream => WriteArrayAsync(stream, response!, itemType, context.RequestAborted), "application/json");
        }

        return Results.Text(JsonConvert.SerializeObject(response, JsonSettings.Default), "application/json");
    }

    private static Task WriteArrayAsync(Stream stream, object items, Type itemType, CancellationToken cancellationToken)
    {
        // Reflection closes the generic writer over the item type found at runtime, because the
        // response is only known as object.
        return (Task) typeof(RemoteRequestHandler).GetMethod(nameof(WriteArrayTypedAsync), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!
            .MakeGenericMethod(itemType)
            .Invoke(null, [stream, items, cancellationToken])!;
    }

    private static async Task WriteArrayTypedAsync<T>(Stream stream, IAsyncEnumerable<T> items, CancellationToken cancellationToken)
    {
        await using var writer = new StreamWriter(stream);
        await writer.WriteAsync('[').ConfigureAwait(false);
        var first = true;

        await foreach (var item in items.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            // Each item is serialized and flushed on its own, so the client gets items as they are
            // produced: items a and b give [a,b], and none gives [].
            await writer.WriteAsync((first ? "" : ",") + JsonConvert.SerializeObject(item, JsonSettings.Default)).ConfigureAwait(false);
            await writer.FlushAsync(cancellationToken).ConfigureAwait(false);
            first = false;
        }

        await writer.WriteAsync(']').ConfigureAwait(false);
    }
}
