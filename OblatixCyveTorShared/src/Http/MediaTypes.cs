/*
 * Holds the HTML and JSON media type strings as constants.
 */
namespace Oblatix.CyveTor.Shared.Http;

public static class MediaTypes
{
    public const string TextHtml = "text/html";
    public const string ApplicationJson = "application/json";
}
