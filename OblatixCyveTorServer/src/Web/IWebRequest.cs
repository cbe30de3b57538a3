using System.Net.Mime;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// Facts of the current request, and the API version chosen for it.
/// </summary>
public interface IWebRequest
{
    Uri Url { get; }

    string ClientAddress { get; }

    ContentType[] AcceptTypes { get; }

    int ApiVersion { get; set; }

    string UserHostName { get; }

    string PathBase { get; }
}
