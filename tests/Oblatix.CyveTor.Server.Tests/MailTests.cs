/*
 * These tests cover mailing settings and the mail the server sends. Mail goes to an SmtpReceiver
 * on a local port, and the test reads the received text back. AdminAsync and SaveSettingsAsync set
 * up a signed-in administrator and a custom SMTP server at 127.0.0.1. The last test follows a
 * forgotten password from the reset request, through the mailed link, to a login with the new
 * password.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Security;
using Oblatix.CyveTor.Shared.Users;
using Xunit;

namespace Oblatix.CyveTor.Server.Tests;

[Collection(ServerCollection.Name)]
public class MailTests(ServerFixture server)
{
    [Fact]
    public async Task MailingSettingsAreListedSavedWithAnEncryptedPasswordAndRemoved()
    {
        using var client = await AdminAsync();

        // The list of predefined providers is checked only for one known name.
        Assert.Contains("\"name\":\"Gmail\"", await client.GetStringAsync("ui-api/mailingSettings/getPredefinedSmtpProviders"));

        await SaveSettingsAsync(client, 2525, "smtp-secret");
        // The stored password is encrypted, and decrypting it gives back the original.
        var stored = server.Resolve<GlobalAppSettings>().GetSnapshotForGlobalScope().Get<string>("email.password");
        Assert.Equal("smtp-secret", EncryptionHelper.Decrypt(stored));
        // The password is never sent back: it is replaced by a mask of nine x characters.
        Assert.Contains("\"password\":\"xxxxxxxxx\"", await client.GetStringAsync("ui-api/mailingSettings/getMailingSettings"));

        // A custom server needs its host name.
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.PostAsync("ui-api/mailingSettings/postMailingSettings",
            Form(("predefinedSmtpProviderId", "0"), ("port", "2525"), ("hostName", "")))).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("ui-api/mailingSettings/removeEmailAccount", null)).StatusCode);
        // After removal the host name is null.
        Assert.Contains("\"hostName\":null", await client.GetStringAsync("ui-api/mailingSettings/getMailingSettings"));
    }

    [Fact]
    public async Task TestMailReachesTheReceiverWithTheStoredPasswordAndAWrongPortAnswersTheError()
    {
        using var receiver = new SmtpReceiver();
        using var client = await AdminAsync();
        await SaveSettingsAsync(client, receiver.Port, "smtp-secret");

        // The test form sends the mask as its password, so the server has to use the stored one.
        var sent = await client.PostAsync("ui-api/mailingSettings/sendTestMail", TestMailForm(receiver.Port));
        Assert.Equal(HttpStatusCode.OK, sent.StatusCode);
        Assert.Contains("To: boss@example.org", await receiver.WaitForMailAsync("CyveTor Server test mail"));

        // A free port has nothing listening, so sending fails with 500. The answer carries the
        // mailing error text.
        var failed = await client.PostAsync("ui-api/mailingSettings/sendTestMail", TestMailForm(ServerFixture.FreePort()));
        Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
        Assert.Contains("Failure sending mail", await failed.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ForgottenPasswordMailLinkSetsANewPassword()
    {
        using var receiver = new SmtpReceiver();
        using (var admin = await AdminAsync())
        {
            // A null password saves with passwordChanged false, so no password is set.
            await SaveSettingsAsync(admin, receiver.Port, null);
        }

        await server.CreateUserAsync("kim@example.org", password: "Kim-Old-Pass-11");
        using var client = server.CreateClient();

        // An address that belongs to no user gets 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("ui-api/account/resetPassword", new { email = "nobody@example.org" })).StatusCode);
        await server.Resolve<IUserDatabase>().SaveAsync(await server.CreateUserAsync("carl") with { Email = "carl@example.org" }, CancellationToken.None);
        // A user whose name is not an address gets 401 even with an email set, so the mail is
        // looked up through the user name.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("ui-api/account/resetPassword", new { email = "carl@example.org" })).StatusCode);
        // The address is matched without regard to case.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("ui-api/account/resetPassword", new { email = "KIM@example.org" })).StatusCode);

        var mail = await receiver.WaitForMailAsync("setPassword/");
        // The secret is the hex part of the setPassword link in the mail.
        var secret = Regex.Match(mail, @"setPassword/([0-9a-f]+)").Groups[1].Value;
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"ui-api/account/setPassword/{secret}", new { password = "Kim-New-Pass-22" })).StatusCode);

        // After the reset the old password is refused and the new one accepted.
        Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, "kim@example.org", "Kim-Old-Pass-11")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(client, "kim@example.org", "Kim-New-Pass-22")).StatusCode);
    }

    /// <summary>
    /// The caller owns the returned client and disposes it.
    /// </summary>
    private async Task<HttpClient> AdminAsync()
    {
        var client = server.CreateClient();
        await server.LoginAsync(client, "admin", ServerFixture.AdminPassword);
        return client;
    }

    private static async Task SaveSettingsAsync(HttpClient client, int port, string? password)
    {
        var response = await client.PostAsync("ui-api/mailingSettings/postMailingSettings", Form(
            ("fromMail", "Reports"), ("fromMailAddress", "server@example.org"), ("predefinedSmtpProviderId", "0"), ("port", port.ToString()),
            ("hostName", "127.0.0.1"), ("sslEnabled", "false"), ("authEnabled", "false"), ("password", password ?? ""), ("passwordChanged", (password != null).ToString())));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
    }

    /// <summary>
    /// Sends the masked password, so the test mail uses the password stored by SaveSettingsAsync.
    /// </summary>
    private static FormUrlEncodedContent TestMailForm(int port) => Form(
        ("predefinedSmtpProviderId", "0"), ("port", port.ToString()), ("hostName", "127.0.0.1"), ("sslEnabled", "false"), ("authEnabled", "false"),
        ("password", "xxxxxxxxx"), ("senderEmailAddress", "server@example.org"), ("recipients", "boss@example.org"));

    /// <summary>
    /// Unlike a dictionary, a list of pairs allows repeated keys.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string Key, string Value)[] values) =>
        new(values.Select(v => new KeyValuePair<string, string>(v.Key, v.Value)));
}
