namespace Oblatix.CyveTor.Server.Plugins.Connections;

public enum UrlMessageType
{
    Error,
    Success
}
