/*
 * Data object identifying a user's screenshot documents by OpenID Connect user, environment,
 * screenshot time and sequence. A factory copies the four values into a new instance.
 */
namespace Oblatix.CyveTor.Server.UserDataMoving.Target;

public class ScreenshotDocumentsResource
{
    public string? OpenIdConnectUserId { get; set; }
    public string? EnvironmentId { get; set; }
    public DateTimeOffset ScreenshotTime { get; set; }
    public long Sequence { get; set; }

    public static ScreenshotDocumentsResource Create(
        string? OpenIdConnectUserId, string? environmentId, DateTimeOffset screenshotTime, long sequence)
    {
        return new ScreenshotDocumentsResource
        {
            OpenIdConnectUserId = OpenIdConnectUserId, EnvironmentId = environmentId,
            ScreenshotTime = screenshotTime, Sequence = sequence
        };
    }
}
