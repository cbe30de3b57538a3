/*
 * A known mail server's host, port, SSL and authentication defaults, by id.
 */
namespace Oblatix.CyveTor.Server.Mailing;

public record PredefinedSmtpProvider(int Id, string Name, string HostName, int Port, bool SslEnabled, bool AuthEnabled);
