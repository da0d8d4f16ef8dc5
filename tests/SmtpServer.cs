using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    // A real SMTP server on this machine (Debian's python3-aiosmtpd) that keeps each message in a maildir.
    public class SmtpServer : IDisposable
    {
        public string MailDir;
        Process proc;

        public SmtpServer()
        {
            MailDir = Path.Combine(SegyHelper.TempDir(), "mail");
            proc = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox " + MailDir) { UseShellExecute = false });
            // Up to 100 attempts 100 ms apart, about 10 s. If the port never opens, the
            // constructor still returns without an error.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("127.0.0.1", 25).Close(); return; } catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public string[] Messages()
        {
            string d = Path.Combine(MailDir, "new");
            // The new folder may not exist before the first message arrives, so an empty array is
            // returned.
            return Directory.Exists(d) ? Directory.GetFiles(d) : new string[0];
        }

        public void Dispose() { proc.Kill(); proc.WaitForExit(); }
    }

    /// <summary>
    /// xUnit makes one SmtpServer for all tests in the "smtp" collection and disposes of it when
    /// they have finished.
    /// </summary>
    [CollectionDefinition("smtp")]
    public class SmtpCollection : ICollectionFixture<SmtpServer> { }
}
