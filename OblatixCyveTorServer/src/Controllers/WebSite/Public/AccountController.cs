/*
 * Serves the public account endpoints under ui-api/account: cookie sign-out, username and password
 * login, setting a password from an emailed secret, requesting a reset mail, and password strength
 * checks. Login first checks the forbidden flag from AccountControllerService, then matches the
 * user against the in-memory UserCache and the PasswordHasher, then requires the LoginAsUser
 * operation before the service issues the cookie. The secret flows encrypt the secret from the URL
 * and compare it with each cached user's LockSecret and PasswordResetSecret, so one secret either
 * unlocks a locked account or resets a password, depending on which field it matched. Most actions
 * answer with bare status codes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Server.Authentication;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login;
using Oblatix.CyveTor.Server.Controllers.WebSite.Shared.Login.Model;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Server.Users;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Users.Caching;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using FromBodyAttribute = Microsoft.AspNetCore.Mvc.FromBodyAttribute;
using Oblatix.CyveTor.Server.PasswordPolicy;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    [Route("ui-api/account")]
    public class AccountController : Controller
    {
        private readonly AccountControllerService _accountControllerService;
        private readonly GlobalAppSettings _appSettings;
        private readonly IUserService _userService;
        private readonly UserCache _userCache;
        private readonly TokenGenerator _tokenGenerator;
        private readonly PasswordValidator _passwordValidator;
        private readonly Mailing.UserAccountMail.UserAccountMail _userAccountMail;
        private readonly PasswordHasher _passwordHasher;
        private readonly TimeProvider _timeProvider;
        private readonly AuthorizationReader _authorizationReader;

        public AccountController(AccountControllerService accountControllerService, GlobalAppSettings appSettings, IUserService userService, UserCache userCache, TokenGenerator tokenGenerator, PasswordValidator passwordValidator, Mailing.UserAccountMail.UserAccountMail userAccountMail, PasswordHasher passwordHasher, TimeProvider timeProvider, AuthorizationReader authorizationReader)
        {
            _accountControllerService = accountControllerService;
            _userCache = userCache;
            _userService = userService;
            _tokenGenerator = tokenGenerator;
            _passwordValidator = passwordValidator;
            _userAccountMail = userAccountMail;
            _appSettings = appSettings;
            _passwordHasher = passwordHasher;
            _timeProvider = timeProvider;
            _authorizationReader = authorizationReader;
        }

        [Route("logout")]
        public async Task<IActionResult> Logout()
        {
            // The configured authentication type is read from a settings snapshot and sent back as
            // the body of the 200 response.
            var authenticationType = _appSettings.GetSnapshot().AuthenticationType();
            await HttpContext.SignOutAsync(ServerAuthenticationSchemes.Cookies);
            return StatusCode(200, authenticationType);
        }

        [Route("login")]
        [HttpPost]
        public async Task<IActionResult> Login([FromBody] LoginViewModel loginViewModel)
        {
            // Returns 403 before any credential is looked at when the service reports the action
            // forbidden.
            if (_accountControllerService.IsForbidden())
            {
                return new StatusCodeResult(403);
            }

            // A missing user, a locked user and a wrong password all give the same 401.
            if (!TryAuthenticate(loginViewModel, out var authenticatedUser))
            {
                return new StatusCodeResult(401);
            }

            // A password match is not enough on its own: the user's authorization token is checked
            // for LoginAsUser before any cookie is issued.
            var authorizationToken = await _authorizationReader.CreateAuthorizationTokenAsync(AuthorizationUser.Create(authenticatedUser)).ConfigureAwait(false);
            authorizationToken.AssertAuthorized(Operation.LoginAsUser);

            // The cookie secret is stored encrypted and is decrypted here before it goes to the
            // sign-in, along with the RememberMe choice.
            await _accountControllerService.SignInAsync(loginViewModel.RememberMe, authenticatedUser.UserKey,
                authenticatedUser.DisplayName, EncryptionHelper.Decrypt(authenticatedUser.CookieSecret));

            return new StatusCodeResult(200);
        }

        /// <summary>
        /// Returns true only when both fields are non-empty, exactly one unlocked cached user has
        /// the lower-cased username as UserKey, and the password verifies against that user's
        /// stored hash. On a wrong password the out user is already set but the result is false, so
        /// callers must go by the return value.
        /// </summary>
        private bool TryAuthenticate(LoginViewModel loginViewModel, [NotNullWhen(true)] out ServerUser? user)
        {
            user = null;

            // A null model also lands here, because the null-conditional access makes both fields
            // read as null.
            if (string.IsNullOrEmpty(loginViewModel?.Username) || string.IsNullOrEmpty(loginViewModel?.Password))
            {
                return false;
            }

            // Only the typed name is lower-cased, e.g. 'Alice' is compared as 'alice'. Users with
            // a LockSecret are skipped, and SingleOrDefault throws if two users match.
            user = _userCache.Users
                .SingleOrDefault(x => x.UserKey ==
                                      loginViewModel.Username.ToLower() &&
                                      x.LockSecret == null);

            return user != null && _passwordHasher.VerifyHashedPassword(user.Password, loginViewModel.Password);
        }

        /// <summary>
        /// Looks up whoever holds the secret and returns only their name and username, or 404 if
        /// nobody does.
        /// </summary>
        [HttpGet, Route("setPassword/{secret}")]
        public IActionResult SetPassword(string secret)
        {
            // Under OpenIdConnect this lookup stays open even when the service reports the action
            // forbidden.
            if (_accountControllerService.IsForbidden() && _appSettings.GetSnapshot().AuthenticationType() != nameof(GlobalExternalAuthentication.OpenIdConnect))
            {
                return new StatusCodeResult(403);
            }

            var user = GetPasswordResetUser(secret);

            if (user == null)
            {
                return new StatusCodeResult(404);
            }

            return new ObjectResult(new SetPasswordUser { Name = user.Name, Username = user.Username });
        }

        [HttpPost, Route("setPassword/{secret}")]
        public async Task<IActionResult> SetPassword([FromBody] SetPasswordModel setPasswordModel, string secret)
        {
            // This action does not check the forbidden flag. Only Windows authentication blocks
            // it.
            if (_appSettings.GetSnapshot().AuthenticationType() == nameof(GlobalExternalAuthentication.Windows))
            {
                return new StatusCodeResult(403);
            }
            if (string.IsNullOrEmpty(secret))
            {
                return new StatusCodeResult(400);
            }

            var user = GetPasswordResetUser(secret);

            if (user == null)
            {
                return new StatusCodeResult(401);
            }

            // The username goes to the model validation along with the model, and a failed check
            // returns 400.
            if (!_accountControllerService.ValidateSetPasswordModelAsync(setPasswordModel, user.Username))
            {
                return new StatusCodeResult(400);
            }

            // The operation depends on which stored field the secret matched. A LockSecret match
            // unlocks the account. Any other match, which can only be the PasswordResetSecret,
            // resets the password. Both pass the plain secret on.
            if (user.LockSecret == EncryptionHelper.Encrypt(secret))
            {
                await UnlockUserAsync(setPasswordModel.Password, user, secret, CancellationToken.None);
            }
            else
            {
                await ResetUserPasswordAsync(setPasswordModel.Password, user, secret, CancellationToken.None);
            }
            return new StatusCodeResult(200);
        }

        [HttpPost, Route("resetPassword")]
        public async Task<IActionResult> ResetPassword([FromBody] ResetPasswordModel resetPasswordModel)
        {
            GlobalAppSettings appSettings = _appSettings;
            // Without an email configuration there is no way to send the reset mail, so the action
            // is refused like the forbidden case.
            if (_accountControllerService.IsForbidden() || appSettings.GetSnapshot().GetEmail() == null)
            {
                return new StatusCodeResult(403);
            }

            if (string.IsNullOrEmpty(resetPasswordModel?.Email))
            {
                return new StatusCodeResult(400);
            }

            // The lower-cased email, a fresh token and the current UTC time are handed to the
            // service. A null result means no user was found for that email.
            var user = await _userService.ForgetPasswordAsync(
                new CyveTorUser(resetPasswordModel.Email.ToLower(), _tokenGenerator.Generate(), _timeProvider.GetUtcNow().DateTime), CancellationToken.None);

            if (user == null)
            {
                return new StatusCodeResult(401);
            }

            // The returned user's reset secret is stored encrypted, so it is decrypted before
            // being mailed to the username.
            await _userAccountMail.SendPasswordResetMailForForgottenPasswordAsync(user.Username, EncryptionHelper.Decrypt(user.PasswordResetSecret), CancellationToken.None);

            return new StatusCodeResult(200);
        }

        [HttpPost, Route("validatePassword")]
        public IActionResult ValidatePassword([FromBody] ValidatePasswordModel validatePasswordModel)
        {
            if (_accountControllerService.IsForbidden() && _appSettings.GetSnapshot().AuthenticationType() != nameof(GlobalExternalAuthentication.OpenIdConnect))
            {
                return new StatusCodeResult(403);
            }

            // The username is passed as the only entry in the validator's second argument. The
            // message and success flag come back in the body even when validation fails.
            var validatorResult = _passwordValidator.Validate(validatePasswordModel.Password, new[] { validatePasswordModel.Username });

            return new ObjectResult(new ValidatePasswordResponseModel
            {
                Message = validatorResult.Message,
                Success = validatorResult.Success
            });
        }

        /// <summary>
        /// Encrypts the plain secret and compares it with the stored encrypted values, so it
        /// matches only if Encrypt gives the same output for the same input. A match on either
        /// LockSecret or PasswordResetSecret counts, and SingleOrDefault throws if two users hold
        /// it.
        /// </summary>
        private ServerUser? GetPasswordResetUser(string secret)
        {
            var encryptedSecret = EncryptionHelper.Encrypt(secret);
            return _userCache.Users
                .SingleOrDefault(x => x.LockSecret == encryptedSecret ||
                                      x.PasswordResetSecret == encryptedSecret);
        }

        /// <summary>
        /// Builds a user source through the service from the new password, two freshly generated
        /// tokens and the lock secret, then hands it to the service's unlock.
        /// </summary>
        private async Task UnlockUserAsync(string password, ServerUser user, string lockSecret, CancellationToken cancellationToken)
        {
            await _userService.UnlockUserAsync
                (_userService.CreateUserSource(user.Username,
                    user.DisplayName,
                    password,
                    _tokenGenerator.Generate(),
                    _tokenGenerator.Generate(),
                    lockSecret: lockSecret), cancellationToken);
        }

        /// <summary>
        /// Mirrors the unlock path, but builds a CyveTorUser directly and passes the secret as
        /// passwordResetSecret to the service's password reset.
        /// </summary>
        private async Task ResetUserPasswordAsync(string password, ServerUser user, string passwordResetSecret, CancellationToken cancellationToken)
        {
            await _userService.ResetPasswordAsync(
                new CyveTorUser(user.Username,
                    user.DisplayName,
                    password,
                    _tokenGenerator.Generate(),
                    _tokenGenerator.Generate(),
                    passwordResetSecret: passwordResetSecret), cancellationToken);
        }
    }
}
