using System.Diagnostics;
using System.Text;

namespace Oblatix.CyveTor.Server.Tests;

/// <summary>
/// A real SMTP receiver (Debian's python3-aiosmtpd) on a free loopback port; it prints each mail
/// it receives.
/// </summary>
public sealed class SmtpReceiver : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();

    public SmtpReceiver()
    {
        Port = ServerFixture.FreePort();
        _process = Process.Start(new ProcessStartInfo("/usr/bin/python3", ["-m", "aiosmtpd", "-n", "-l", $"127.0.0.1:{Port}"])
        {
            RedirectStandardOutput = true
        })!;
        _process.OutputDataReceived += (_, e) =>
        {
            lock (_output) _output.AppendLine(e.Data);
        };
        _process.BeginOutputReadLine();

        // Ready once it accepts connections.
        for (var i = 0; i < 100; i++)
        {
            try
            {
                using var client = new System.Net.Sockets.TcpClient("127.0.0.1", Port);
                return;
            }
            catch (System.Net.Sockets.SocketException)
            {
                Thread.Sleep(100);
            }
        }
    }

    public int Port { get; }

    /// <summary>
    /// The received mails so far, with quoted-printable soft line breaks and "=3D" undone.
    /// </summary>
    public async Task<string> WaitForMailAsync(string text)
    {
        for (var i = 0; i < 100; i++)
        {
            string received;
            lock (_output) received = _output.ToString().Replace("=\n", "").Replace("=\r\n", "").Replace("=3D", "=");
            if (received.Contains(text))
            {
                return received;
            }

            await Task.Delay(100);
        }

        throw new TimeoutException($"No mail with '{text}' arrived.");
    }

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
    }
}
