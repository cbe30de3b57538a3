/*
 * Extension methods that turn an incoming request into absolute URLs and make its body seekable.
 * GetAbsoluteUrl reuses the static UrlHelper.GetAbsoluteUrl. GetPossibleUrls lists every address a
 * client could reach the host on when the configured host name is a wildcard; otherwise it returns
 * the configured base URL alone.
 */
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.AspNetCore.Http;



namespace Oblatix.CyveTor.Server.Web;

    public static class HttpRequestExtensions
    {
        public static string GetAbsoluteUrl(this HttpRequest request, string path)
        {
            return UrlHelper.GetAbsoluteUrl(request.Scheme, request.Host.ToString(), request.PathBase,
                path);
        }

        public static string[] GetPossibleUrls(this HttpRequest request, WebHostConfiguration configuration,
            string path)
        {
            if (!configuration.IsWildcardHostName)
            {
                return new[] { configuration.Url };
            }

            var result = new List<string>
            {
                request.GetAbsoluteUrl(path),
                Get(Environment.MachineName) + path
            };

            // Only IPv4 addresses are kept, and on Windows only those flagged DNS-eligible.
            result.AddRange(NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(adapter => adapter.GetIPProperties().UnicastAddresses)
                .Where(adr => adr.Address.AddressFamily == AddressFamily.InterNetwork && IsDnsEligible(adr))
                .Select(adr => Get(adr.Address.ToString()))
                .Select(y => y + path));

            return result.Select(x => x.TrimEnd('/')).Distinct().ToArray();

            #region local functions

            string Get(string url) =>
                $"{configuration.Protocol}://{url.ToLowerInvariant()}{PortStr(configuration.PortNumber)}/{configuration.VirtualDir}";

            #endregion
        }

        /// <summary>
        /// Returns the body unchanged when there is no declared length or it is zero, or when the
        /// body is already seekable with exactly that length. Otherwise it wraps the body with the
        /// declared length. Length is only read after CanSeek is true, because the || stops first.
        /// </summary>
        public static Stream TryGetSeekableBodyStreamWithLength(this HttpRequest request)
        {
            if (request.ContentLength != null && request.ContentLength != 0)
            {
                if (!request.Body.CanSeek || request.Body.Length != request.ContentLength)
                {
                    return new FileBufferingReadLengthStream(request.Body, request.ContentLength.Value, 1048576);
                }
            }

            return request.Body;
        }

        /// <summary>
        /// The IsDnsEligible property is only read on Windows; every other platform accepts all
        /// addresses.
        /// </summary>
        private static bool IsDnsEligible(UnicastIPAddressInformation unicastIpAddressInformation)
        {
            if (OperatingSystem.IsWindows())
            {
                return unicastIpAddressInformation.IsDnsEligible;
            }

            return true;
        }

        /// <summary>
        /// Only port 80 is dropped, whatever the protocol, so 8080 gives ":8080" and 443 gives
        /// ":443".
        /// </summary>
        static string PortStr(int port) => port == 80 ? string.Empty : $":{port}";
    }
