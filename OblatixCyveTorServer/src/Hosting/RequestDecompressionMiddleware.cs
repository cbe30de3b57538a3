/*
 * Middleware that swaps a deflate or gzip request body for a decompressing stream before later
 * middleware reads it. When the server reports a maximum request body size, ReadWithinLimitAsync
 * first copies the whole decompressed body into memory, so the limit applies to the decompressed
 * size. An oversized body gets 413, and the rest of the pipeline does not run. Any other encoding,
 * or none, passes through unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Net.Http.Headers;
using Oblatix.CyveTor.Shared.Helpers;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.Hosting
{
    public class RequestDecompressionMiddleware
    {
        private readonly RequestDelegate _next;

        public RequestDecompressionMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task Invoke(HttpContext context)
        {
            string s = context.Request.Headers[HeaderNames.ContentEncoding];

            Stream readDecompressingStream;

            if(s.EqualsIgnoringCase("deflate"))
            {
                readDecompressingStream = new DeflateStream(context.Request.Body, CompressionMode.Decompress);
            }
            else if(s.EqualsIgnoringCase("gzip"))
            {
                readDecompressingStream = new GZipStream(context.Request.Body, CompressionMode.Decompress);
            }
            else
            {
                readDecompressingStream = null;
            }

            if(readDecompressingStream != null)
            {
                // Without a reported limit the decompressing stream becomes the body directly,
                // with no buffering and no size check.
                long? maxBodySize = context.Features.Get<IHttpMaxRequestBodySizeFeature>()?.MaxRequestBodySize;

                if(maxBodySize.HasValue)
                {
                    readDecompressingStream = await ReadWithinLimitAsync(readDecompressingStream, maxBodySize.Value, context.RequestAborted);

                    if(readDecompressingStream == null)
                    {
                        context.Response.StatusCode = StatusCodes.Status413PayloadTooLarge;
                        return;
                    }
                }

                context.Request.Body = readDecompressingStream;
                // The original Content-Length gave the compressed size, so it is removed once the
                // body is replaced.
                context.Request.Headers.Remove(HeaderNames.ContentLength);
            }

            await _next(context);
        }

        /// <summary>
        /// The size is checked before each write, so the buffer never exceeds maxLength. With a
        /// limit of 100000, reads of 81920 and then 20000 bytes reach 101920 and return null, while
        /// a body of exactly 100000 bytes passes. The buffer is rewound before it is returned so
        /// the next reader starts at the beginning.
        /// </summary>
        private static async Task<Stream> ReadWithinLimitAsync(Stream source, long maxLength, CancellationToken cancellationToken)
        {
            var buffer = new MemoryStream();
            var chunk = new byte[81920];
            int read;

            while((read = await source.ReadAsync(chunk, 0, chunk.Length, cancellationToken)) > 0)
            {
                if(buffer.Length + read > maxLength)
                {
                    return null;
                }

                buffer.Write(chunk, 0, read);
            }

            buffer.Position = 0;
            return buffer;
        }
    }
}
