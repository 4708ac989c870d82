/*
 * Each test instance starts an aiosmtpd process on a loopback port that was free a moment before,
 * and sends through EmailSender. It then kills the server and reads everything the server printed,
 * to check what was delivered. The constructor waits until the port accepts connections. Received
 * calls Dispose first, so that ReadToEnd can reach the end of the output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Threading;
using PBSend;
using Xunit;

/// <summary>
/// Sends to Debian's aiosmtpd on a free loopback port; it prints each message it receives.
/// </summary>
public class EmailSenderTests : IDisposable
{
    private readonly int port;
    private readonly Process server;

    public EmailSenderTests()
    {
        // Binding to port 0 makes the system choose a free port; the listener is stopped so that
        // aiosmtpd can bind the same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // -u stops Python buffering its output, so text already printed is in the pipe when the
        // process is killed.
        server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-u -m aiosmtpd -n -l 127.0.0.1:{port}") { UseShellExecute = false, RedirectStandardOutput = true });
        // Up to 100 tries, 100 ms apart, gives the server about ten seconds; if it never answers,
        // the constructor returns anyway and the send fails.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                new TcpClient("127.0.0.1", port).Close();
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
    }

    public void Dispose()
    {
        if (!server.HasExited)
        {
            server.Kill();
        }
    }

    private string Received()
    {
        Dispose();
        // ReadToEnd returns only once the killed process has closed its output.
        return server.StandardOutput.ReadToEnd();
    }

    [Fact]
    public void SendDeliversListsReplyToHtmlBodyAndAttachment()
    {
        string attachment = Path.GetTempFileName();
        File.WriteAllText(attachment, "attached text");
        var sender = new EmailSender();
        sender.Init("127.0.0.1", port, "user", "secret", false);
        // The arguments are from, to, cc, reply-to, subject, body, html, has-attachment and path;
        // To holds two comma-separated addresses.
        sender.Send("from@test.local", "a@test.local,b@test.local", "c@test.local", "reply@test.local", "Subject", "<b>Body</b>", true, true, attachment);

        string mail = Received();
        Assert.Contains("To: a@test.local, b@test.local", mail);
        Assert.Contains("Cc: c@test.local", mail);
        Assert.Contains("Reply-To: reply@test.local", mail);
        Assert.Contains("text/html", mail);
        Assert.Contains("<b>Body</b>", mail);
        // The 13-byte content encodes to a single base64 line, so it appears unbroken in the
        // printed message.
        Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(attachment)), mail);
        // Opening with FileShare.None throws if any handle on the attachment is still open, so
        // this checks that Send released the file.
        File.Open(attachment, FileMode.Open, FileAccess.Write, FileShare.None).Dispose();
    }

    [Fact]
    public void SendThrowsOnAnEmptyToAndOnSslAgainstAPlainServer()
    {
        var sender = new EmailSender();
        sender.Init("127.0.0.1", port, "user", "secret", false);
        Assert.ThrowsAny<ArgumentException>(() => sender.Send("from@test.local", "", "", "", "Subject", "Body", false, false, ""));
        sender.Init("127.0.0.1", port, "user", "secret", true);
        Assert.Throws<SmtpException>(() => sender.Send("from@test.local", "a@test.local", "", "", "Subject", "Body", false, false, ""));
        // Neither failed send may reach the server, whose printing handler writes this marker
        // before each message.
        Assert.DoesNotContain("MESSAGE FOLLOWS", Received());
    }
}
