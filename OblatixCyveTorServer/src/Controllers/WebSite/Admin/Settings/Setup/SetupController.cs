using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Security;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup
{
	using Shared = global::Oblatix.CyveTor.Shared;

	[Obfuscation(Exclude = false, Feature = "control flow", ApplyToMembers = true)]
	[Route("ui-api/setup")]
    public class SetupController : Controller
	{
		private readonly Shared.Security.IAuthorizationTokenAccessor _authorizationTokenAccessor;
		private readonly Shared.AppSettings.GlobalAppSettings _globalAppSettings;
		private readonly Shared.Users.IUserDatabase _userDatabase;
		private readonly ILogger<SetupController> _logger;

		public SetupController(
			Shared.Security.IAuthorizationTokenAccessor authorizationTokenAccessor,
			Shared.AppSettings.GlobalAppSettings globalAppSettings,
			Shared.Users.IUserDatabase userDatabase,
			ILogger<SetupController> logger)
		{
			_authorizationTokenAccessor = authorizationTokenAccessor;
			_globalAppSettings = globalAppSettings;
			_userDatabase = userDatabase;
			_logger = logger;
		}

		[Authorize]
		[HttpGet]
        [Route("")]
		public DeploymentFileDto Get()
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Shared.Security.Operation.ModifyServerSettings);

            var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
			var deploymentFile = appSettingsSnapshot.GetDeploymentContent();
            deploymentFile.TransformBackJson(true);
			
			return deploymentFile;
		}

        /// <summary>
        /// Returns a ClientValidStatus boxed as object. The permission check sits outside the try,
        /// so a failed check propagates, while any later exception is logged and reported as
        /// Invalid.
        /// </summary>
        [Authorize]
		[HttpGet]
        [Route("checkUser")]
        public async Task<object> CheckUser(string? clientUsername, string? clientPassword, bool updateClientPassword, CancellationToken cancellationToken)
        {
			_authorizationTokenAccessor.Token.AssertAuthorized(Shared.Security.Operation.ModifyServerSettings);

            try
            {
				// A null or empty username returns Invalid before any settings are read.
				if (string.IsNullOrEmpty(clientUsername)) return ClientValidStatus.Invalid;

                var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
				var authenticationType = appSettingsSnapshot.AuthenticationType();

                if (authenticationType == "CyveTor")
                {
                    // The key is lowercased before the lookup, so "Admin" is queried as "admin".
                    var username = clientUsername.ToLower();
                    var users = await _userDatabase.GetAsync(Shared.Users.UserDatabaseQuery.All.WithUserTypeAndKey("CyveTor", username), cancellationToken);
                    if (users.Length == 0) return ClientValidStatus.Invalid;
					
                    // The result is Valid only when exactly one matching user has no LockSecret.
                    // If all matches are locked the result is Invalid, and if two or more are
                    // unlocked SingleOrDefault throws, which the catch turns into Invalid.
                    var user = users.SingleOrDefault(x => x.LockSecret == null);
                    return user == null 
	                    ? ClientValidStatus.Invalid
                        : ClientValidStatus.Valid;
                }

                // A non-CyveTor name must split into exactly two parts: "CORP\svc" passes, while
                // "svc" or "a\b\c" returns Invalid.
                var domainAndUsername = clientUsername.Split('\\');
				if (domainAndUsername.Length != 2) return ClientValidStatus.Invalid;

                // Without a new password, the password stored in the deployment file's server
                // block is validated instead, and null is passed if none is stored.
                if (!updateClientPassword)
                {
	                var deploymentFile = appSettingsSnapshot.GetDeploymentContent();
					deploymentFile.TransformBackJson(false);
					
					clientPassword = deploymentFile?.Server?.Password;
                }

                // A well-formed name that fails Windows validation reports InvalidPassword, which
                // is distinct from Invalid for malformed or empty names.
                return CheckWindowsUser(domainAndUsername[0], domainAndUsername[1], clientPassword)
                    ? ClientValidStatus.Valid
                    : ClientValidStatus.InvalidPassword;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking user {user}", clientUsername);
                return ClientValidStatus.Invalid;
            }
		}

		[Authorize]
		[HttpPost]
        [Route("")]
		public object Post(CancellationToken cancellationToken)
		{
			_authorizationTokenAccessor.Token.AssertAuthorized(Shared.Security.Operation.ModifyServerSettings);

			Response.ContentType = Shared.Http.MediaTypes.ApplicationJson;
			// These headers make the browser save the response as a file named
			// CyveTorTrackerSettings.json instead of displaying it.
			Response.Headers.Append("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");

			var appSettingsSnapshot = _globalAppSettings.GetSnapshot();
			// A missing deployment file becomes an empty DTO, so the server block and URL can
			// still be filled in.
			var deploymentFile = appSettingsSnapshot.GetDeploymentContent() ?? new DeploymentFileDto();

			var server = deploymentFile.Server ??= new global::Oblatix.CyveTor.Server.ClientSettings.Dto.ClientSettingsServerDto();
			server.Url ??= $"{Request.Scheme}://{Request.Host}";

			// This is set on every download and overwrites any stored value.
			deploymentFile._override = "forbid";

			// The output is indented camelCase JSON with null properties omitted, so unset fields
			// do not appear in the file.
			return Json(deploymentFile, new global::Newtonsoft.Json.JsonSerializerSettings
			{
				Formatting = global::Newtonsoft.Json.Formatting.Indented,
				NullValueHandling = global::Newtonsoft.Json.NullValueHandling.Ignore,
				ContractResolver = new global::Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
			});
		}

#pragma warning disable CA1416
		/// <summary>
		/// A domain equal to the machine name, compared case-insensitively, is checked against
		/// local accounts; any other domain is checked against that domain. Any failure to create
		/// the context or validate is logged and returns false.
		/// </summary>
		[SupportedOSPlatform("windows")]
		private bool CheckWindowsUser(string domain, string username, string? password)
		{
			var contextType = domain.EqualsIgnoringCase(Environment.MachineName) ? ContextType.Machine : ContextType.Domain;
			try
			{
				using var context = new PrincipalContext(contextType, domain);
				return context.ValidateCredentials(username, password);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error checking Windows user {user}", username);
				return false;
			}
        }
#pragma warning restore CA1416
	}
}
