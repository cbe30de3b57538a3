/*
 * Immutable pair of a client settings payload and the ETag that identifies it.
 */
namespace Oblatix.CyveTor.Server.ClientSettings;

public class ClientSettingsCacheContent
{
    public ClientSettingsCacheContent(string content, string etag)
    {
        Content = content;
        Etag = etag;
    }

    public string Content { get; }

    public string Etag { get; }
}
