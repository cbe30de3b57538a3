/*
 * Adds two pipeline helpers to ASP.NET Core: a conditional branch that rejoins the main pipeline,
 * and forwarded-header handling built from lists of trusted proxy addresses and networks.
 * UseReverseProxy fills one ForwardedHeadersOptions, logs each entry it adds, and passes the
 * options to UseForwardedHeaders. TryParseNetwork turns each network string into an IPNetwork, or
 * into null when it cannot be parsed.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using System;
using System.Net;
using IPNetwork = System.Net.IPNetwork;

namespace Oblatix.CyveTor.Server.Hosting
{
	public static class AppBuilderExtensions
	{
		public static IApplicationBuilder UseWhen(
			this IApplicationBuilder app,
			Func<HttpContext, bool> condition,
			Action<IApplicationBuilder> configuration)
		{
			if(app == null)
				throw new ArgumentNullException(nameof(app));

			if(condition == null)
				throw new ArgumentNullException(nameof(condition));

			if(configuration == null)
				throw new ArgumentNullException(nameof(configuration));

			// The branch is built on a fresh builder that shares the app's services, and
			// configuration runs once, at registration time, not per request.
			var builder = app.New();
			configuration(builder);

			return app.Use(next =>
			          {
				          // Appending next as the branch's last step means a matching request runs
				          // through the branch and then carries on down the main pipeline.
				          builder.Run(next);
				          var branch = builder.Build();

				          // condition is evaluated for every request, and a false result skips the
				          // branch entirely.
				          return context => condition(context) ? branch(context) : next(context);
			          });
		}

		public static IApplicationBuilder UseReverseProxy(
			this IApplicationBuilder app, string[] knownProxies, string[] knownNetworks)
		{
			var options = new ForwardedHeadersOptions
			{
				ForwardedHeaders = ForwardedHeaders.All,
				RequireHeaderSymmetry = false
			};

			if(knownProxies != null && knownProxies.Any())
			{
				foreach(var proxy in knownProxies)
				{
					// A "*" entry empties the list, including proxies added from earlier entries,
					// and stops reading the entries after it.
					if(proxy == "*")
					{
						options.KnownProxies.Clear();
						ApplicationLog.WriteInfo("Known proxies cleared.");
						break;
					}

					// A malformed proxy address throws here and aborts the whole call, whereas a
					// bad network entry is only logged and skipped.
					var ip = IPAddress.Parse(proxy);

					options.KnownProxies.Add(ip);
										ApplicationLog.WriteInfo($"Known proxy '{ip}' added.");
				}
			}

			if(knownNetworks != null && knownNetworks.Any())
			{
				foreach(var network in knownNetworks)
				{
					if(network == "*")
					{
						options.KnownIPNetworks.Clear();
						ApplicationLog.WriteInfo("Known networks cleared.");
						break;
					}

					var networkParsed = TryParseNetwork(network);

					if(networkParsed != null)
					{
						options.KnownIPNetworks.Add(networkParsed.Value);

						ApplicationLog.WriteInfo(
							$"Known network '{networkParsed.Value.BaseAddress}/{networkParsed.Value.PrefixLength}' added.");
					}
					else
					{
						ApplicationLog.WriteError("Invalid network format: " + network);
					}
				}
			}

			return app.UseForwardedHeaders(options);
		}

		private static IPNetwork? TryParseNetwork(string knownNetwork)
		{
			try
			{
				if(knownNetwork == null)
					return null;

				var split = knownNetwork.SplitLast("/");
				var baseAddress = IPAddress.Parse(split.Item1);
				var prefixLength = Convert.ToInt32(split.Item2);

				return new IPNetwork(baseAddress, prefixLength);
			}
			catch(Exception e)
			{
				ApplicationLog.WriteError(e);
				return null;
			}
		}
	}
}
