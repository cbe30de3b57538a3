/*
 * Holds the web host's protocol, host name, port and virtual directory, read from app settings or
 * passed in directly. It derives the public base URL from them and reports whether the host name
 * is a wildcard. GetPossibleUrls in HttpRequestExtensions uses these values to list reachable
 * addresses.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Web
{
	public class WebHostConfiguration
	{
		/// <summary>
		/// Settings that are missing fall back to "http", port 8080 and an empty virtual dir. A
		/// missing host name is passed on as null so that the other constructor picks the platform
		/// default.
		/// </summary>
		public WebHostConfiguration(IGlobalAppSettingsSnapshot appSettingsSnapshot)
			: this(
				appSettingsSnapshot.Get<string>("web.host.protocol") ?? "http",
				appSettingsSnapshot.Get<string>("web.host.hostName"),
				appSettingsSnapshot.Get<int?>("web.host.portNumber") ?? 8080,
				appSettingsSnapshot.Get<string>("web.host.virtualDir") ?? ""
			)
		{
		}

		public WebHostConfiguration(string protocol = "http", string hostName = null, int portNumber = 8080, string virtualDir = "")
		{
			// The comparison ignores case, so "HTTPS" is accepted and stored with its original
			// casing.
			if (!protocol.IsAnyOf(StringComparer.OrdinalIgnoreCase, "http", "https"))
				throw new ArgumentException($"Invalid protocol: '{protocol}'. Only http or https are allowed.", nameof(protocol));


			Protocol = protocol;
			HostName = hostName ?? GetDefaultHostname();
			PortNumber = portNumber;
			// Trailing slashes are removed, so "app/" becomes "app" and later formatting adds
			// exactly one separator.
			VirtualDir = virtualDir.TrimEnd('/');
		}

		private static string GetDefaultHostname() => RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "0.0.0.0" : "+";

		public string Protocol { get; private set; }
		public string HostName { get; private set; }
		public int PortNumber { get; private set; }
		public string VirtualDir { get; private set; }
		public bool IsWildcardHostName => HostName is "+" or "*" or "0.0.0.0";

		public string Url
		{
			get
			{
				var hostName = IsWildcardHostName ? Environment.MachineName.ToLowerInvariant() : HostName;
				var portNumberStr = PortNumber == 80 ? string.Empty : $":{PortNumber}";
				return $"{Protocol}://{hostName}{portNumberStr}/{VirtualDir}".TrimEnd('/');
			}
		}
	}
}
