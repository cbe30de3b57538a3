/*
 * Runs the server's ASP.NET Core web host. Initialize must build it once, from the global settings
 * and the Autofac container, before Start opens it; Stop or Dispose shut it down and dispose the
 * shared container. On Windows outside cloud hosting it runs on HttpSys, with authentication taken
 * from settings; otherwise it uses the default Kestrel server. Before starting, Configure probes
 * the configured URL with an HttpListener and, on Windows, registers a URL reservation through an
 * elevated netsh run if the probe fails. In cloud hosting the probe and the fixed URL are skipped,
 * and the listening address is read back from the server.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.HttpSys;
using Oblatix.CyveTor.Server.Web;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AppSettings.ConfigurationSource;
using Oblatix.CyveTor.Shared.ConsoleWriting;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Startup;
using Autofac;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Principal;
using AuthenticationSchemes = Microsoft.AspNetCore.Server.HttpSys.AuthenticationSchemes;
using IContainer = Autofac.IContainer;

namespace Oblatix.CyveTor.Server.Hosting
{
	public class AspNetWebListenerWebHost : Web.IWebHost
	{
		/// <summary>
		/// Compared with Win32Exception.ErrorCode in RunNetSh, where an error carrying this code is
		/// logged but not printed to the console.
		/// </summary>
		private const int Win32ErrorCanceledByUser = -2147467259;
		private readonly ServerStartupArguments _startupArguments;
		private readonly WebHostConfiguration _configuration;
		private readonly IContainer _container;
		private readonly GlobalAppSettings _globalAppSettings;
		private readonly ISettingsScopesAccessor _settingsScopesAccessor;
		/// <summary>
		/// Null before Initialize and again after Stop. Initialize refuses to run while it is set,
		/// and Stop does nothing while it is null.
		/// </summary>
		private Microsoft.AspNetCore.Hosting.IWebHost _webHost;
		public string Url { get; private set; }

		public AspNetWebListenerWebHost(ServerStartupArguments startupArguments, 
			WebHostConfiguration configuration, 
			IContainer container,
			GlobalAppSettings globalAppSettings, ISettingsScopesAccessor settingsScopesAccessor)
		{
			_startupArguments = startupArguments;
			_configuration = configuration;
			_container = container;
			_globalAppSettings = globalAppSettings;
			_settingsScopesAccessor = settingsScopesAccessor;
		}

		public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class
		{
			if(_webHost != null)
				throw new InvalidOperationException("Host already started.");

			EncrpytionHelperInitializer.InitializeKey();

			// Both the settings accessor and the static Startup.Container are assigned before the
			// host is built, and therefore before TStartup runs. Stop later disposes that same
			// container.
			_globalAppSettings.ScopesAccessor = _settingsScopesAccessor;

			Startup.Container = _container;

			if(additionalControllerAssemblies != null)
			{
				additionalControllerAssemblies.Each(a => Startup.ApplicationParts.Add(a));
			}

			IGlobalAppSettingsSnapshot settingsSnapshot = _globalAppSettings.GetSnapshotForGlobalScope();
			string authenticationType = settingsSnapshot.AuthenticationType();

			var builder = WebHost.CreateDefaultBuilder(_startupArguments.CommandLineArguments);

			EncrpytionHelperInitializer.InitializeIv();

			if(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && HostEnvironment.Type != HostEnvironmentType.Cloud)
			{
				builder = builder.UseHttpSys(options =>
			    {
				    if(authenticationType.EqualsIgnoringCase("Windows"))
				    {
					    // Each configured protocol name is parsed without regard to case, and
					    // unknown names contribute None; the results are OR-ed together. For
					    // example, ["ntlm", "Basic", "x"] gives NTLM | Basic. A null protocol list
					    // falls back to Negotiate | NTLM, while an empty list gives None.
					    options.Authentication.Schemes = settingsSnapshot.AuthenticationProtocols()
						    ?.Select(p =>
						              Enum.TryParse(typeof(AuthenticationSchemes), p, true, out var result)
							              ? (AuthenticationSchemes) result
							              : AuthenticationSchemes.None)
						    .Aggregate(AuthenticationSchemes.None, (current, next) => current | next) ?? AuthenticationSchemes.Negotiate | AuthenticationSchemes.NTLM;
					    ApplicationLog.WriteInfo($"Authentication configured: HttpSys, Windows [{options.Authentication.Schemes}]");
				    }
				    else
				    {
					    options.Authentication.Schemes = AuthenticationSchemes.None;
					    ApplicationLog.WriteInfo($"Authentication configured: HttpSys, CyveTor");
				    }
			    });

				// The current directory is used only when no content root setting is already
				// present.
				if(String.IsNullOrEmpty(builder.GetSetting(WebHostDefaults.ContentRootKey)))
				{
					builder = builder.UseContentRoot(Directory.GetCurrentDirectory());
				}
			}
			else
			{
				ApplicationLog.WriteInfo($"Authentication configured: Kestrel, CyveTor");
			}

			if(HostEnvironment.Type != HostEnvironmentType.Cloud)
			{
			    builder = builder.UseUrls(
				    $"{_configuration.Protocol}://{_configuration.HostName}:{_configuration.PortNumber}/{(_configuration.VirtualDir == string.Empty ? string.Empty : _configuration.VirtualDir + "/")}"
			    );
			}

			_webHost = builder.UseWebRoot(FileServer.ContentFolder)
								.ConfigureAppConfiguration(cb =>
								{
									// The source is inserted at index 0, so it has the lowest
									// precedence, and every configuration source added later
									// overrides its values.
									cb.Sources.Insert(0, new GlobalAppSettingsConfigurationSource(_globalAppSettings));
								})
				.ConfigureLogging((_, loggingBuilder) =>
				                  {
					                  loggingBuilder.AddFileLogger(fileLoggerWriter);
				                  })
				.UseStartup<TStartup>()
				.Build();

			StartupHandler.OnServicesConfigured(_webHost.Services);
		}

		/// <summary>
		/// Returns true when no reservation is needed or one is already usable. Off Windows, an
		/// unusable URL returns false, which stops Start from opening the host.
		/// </summary>
		private bool Configure()
		{
			if(HostEnvironment.Type == HostEnvironmentType.Cloud)
			{
				return true;
			}

			HttpConfigurationState httpConfigurationState = GetHttpConfigurationState();

			if(httpConfigurationState == HttpConfigurationState.Registered)
			{
				return true;
			}

			if(!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return false;
			}

			var commands = new List<string>();

			if(httpConfigurationState == HttpConfigurationState.Conflict)
			{
				commands.Add(
					$"http delete urlacl {((_configuration.Protocol == "https" ? "http" : "https"))}://+:{_configuration.PortNumber}/");
			}

			commands.Add(
				$"http add urlacl {_configuration.Protocol}://+:{_configuration.PortNumber}/ user=\"{WindowsIdentity.GetCurrent().Name}\"");

			return RunNetSh(commands);
		}

		private bool RunNetSh(List<string> commands)
		{
			// The commands are written to a temporary file read by netsh -f, so one elevated run
			// (Verb runas with UseShellExecute) executes them all. The finally block deletes the
			// file whatever the outcome.
			string tempFile = Path.GetTempFileName();

			File.WriteAllLines(tempFile, commands);

			try
			{
				var info = new ProcessStartInfo { Verb = "runas", Arguments = "-f \"" + tempFile + "\"", FileName = "netsh", UseShellExecute = true };

				ConsoleWriter.Info("Updating URL reservation...");

				foreach (var command in commands)
                {
					ConsoleWriter.Info(command);
                }

				try
				{
					var p = Process.Start(info);

					// A null process from Process.Start is treated as a failed update.
					if(p == null)
					{
						return false;
					}

					p.WaitForExit();

					if(p.ExitCode == 0)
					{
						ConsoleWriter.Success("URL reservation update successful.");
					}
					else
					{
						ConsoleWriter.Error("URL reservation update failed. Exit code: " + p.ExitCode);
					}

					return p.ExitCode == 0;
				}
				catch(Exception e)
				{
					ApplicationLog.WriteError(e);

					// Every exception is logged, but it is echoed to the console only when it is
					// not a Win32Exception carrying the cancel code.
					if(e is not Win32Exception win32Exception || win32Exception.ErrorCode != Win32ErrorCanceledByUser)
					{
						Console.WriteLine(e);
					}

					ConsoleWriter.Error("URL reservation update failed.");

					return false;
				}
			}
			finally
			{
				File.Delete(tempFile);
			}
		}

		/// <summary>
		/// Initialize must have run first, because _webHost is started here. Returns false without
		/// starting when Configure cannot confirm or create the URL reservation.
		/// </summary>
		public bool Start()
		{
			if(!Configure())
			{
				return false;
			}

			_webHost.Start();

			if(HostEnvironment.Type != HostEnvironmentType.Cloud)
			{
			    Url = _configuration.Url;
			    ConsoleWriter.Info("Listening on: " + Url);
			}
			else
			{
				IServerAddressesFeature feature = _webHost.ServerFeatures.Get<IServerAddressesFeature>();

				// In cloud hosting, the first address the server bound becomes Url, and every
				// bound address is printed.
				Url = feature.Addresses.First();

				foreach(var listeningUrls in feature.Addresses)
				{
					ConsoleWriter.Info("Listening on: " + listeningUrls);
				}
			}

			SetListeningUrl(Url);

			return true;
		}

		private void SetListeningUrl(string url)
		{
			// Publishes the URL as a read-only "web.listeningUrl" setting layered onto the global
			// settings.
			_globalAppSettings.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings().UpdateOrNull("web.listeningUrl", url, _globalAppSettings.Defaults)));
		}

		private HttpListener CreateListener()
		{
			var listener = new HttpListener();

			string hostName = _configuration.HostName == "0.0.0.0" ? "+" : _configuration.HostName;

			listener.Prefixes.Add(
				$"{_configuration.Protocol}://{hostName}:{_configuration.PortNumber}/{(_configuration.VirtualDir == string.Empty ? string.Empty : _configuration.VirtualDir + "/")}");

			return listener;
		}

		public void Stop(string reason)
		{
			if(_webHost == null)
			{
				return;
			}

			ApplicationLog.WriteInfo(reason + ". Stopping server...");

			IHostApplicationLifetime lifetime = _webHost.Services.GetService<IHostApplicationLifetime>();

			// StopApplication signals shutdown, and the wait blocks until the ApplicationStopping
			// token has been cancelled.
			lifetime.StopApplication();
			lifetime.ApplicationStopping.WaitHandle.WaitOne();
			var webHost = _webHost;
			// The field is cleared before disposal, so a later Stop or Dispose returns at the null
			// check.
			_webHost = null;
			webHost?.Dispose();

			Startup.Container.Dispose();

			ConsoleWriter.Info("Stopped listening: " + Url);
		}

		public void Dispose()
		{
			Stop("Host disposed");
		}

		/// <summary>
		/// Starting and stopping a listener on the configured prefix tests whether this process may
		/// bind it. ErrorCode 5 maps to NotRegistered, 183 maps to Conflict, and any other listener
		/// error is rethrown.
		/// </summary>
		private HttpConfigurationState GetHttpConfigurationState()
		{
			using(HttpListener l = CreateListener())
			{
				try
				{
					l.Start();
					l.Stop();

					return HttpConfigurationState.Registered;
				}
				catch(HttpListenerException e)
				{
					if(e.ErrorCode == 5)
					{
						return HttpConfigurationState.NotRegistered;
					}

					if(e.ErrorCode == 183)
					{
						return HttpConfigurationState.Conflict;
					}

					throw;
				}
			}
		}
	}
}
