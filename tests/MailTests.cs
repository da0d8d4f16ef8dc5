/*
 * Sends mail through Err_Send.Email1 and MyConfid.mail_out to the local SMTP server fixture shared
 * by the "smtp" collection. Each test puts a Guid in its text so that Delivered can find its own
 * message among the stored ones.
 */
using System;
using System.IO;
using System.Windows.Forms;
using LanveRa;
using ViewSpectr3;
using Xunit;

namespace Tests
{
    [Collection("smtp")]
    public class MailTests
    {
        SmtpServer smtp;
        public MailTests(SmtpServer s) { smtp = s; }

        /// <summary>
        /// Returns the first stored message containing the text, or null if none has arrived.
        /// </summary>
        string Delivered(string text)
        {
            foreach (string f in smtp.Messages())
            {
                string m = File.ReadAllText(f);
                if (m.Contains(text)) return m;
            }
            return null;
        }

        [Fact]
        public void ErrorReportIsMailed()
        {
            Err_Send es = new Err_Send();
            es.Init2("disk full " + Guid.NewGuid());
            string report = es.Controls["txt_Box"].Text;
            Assert.Contains(Environment.MachineName, report);
            Assert.Contains(System.Globalization.CultureInfo.CurrentCulture.EnglishName, report);
            es.Email1("localhost", "reports@localhost", "dev@localhost", report, "Message from test", "", "");
            // The report's first line is used as the search key, and the test expects it to carry
            // the Guid given to Init2.
            string m = Delivered(report.Split('\n')[0]);
            Assert.NotNull(m);
            Assert.Contains("Message from test", m);
            es.Dispose();
        }

        [Fact]
        public void MailOutDeliversOverRawSmtp()
        {
            string text = "Reason: trace 17 unreadable " + Guid.NewGuid();
            new MyConfid().mail_out("localhost", text);
            string m = Delivered(text);
            Assert.NotNull(m);
            Assert.Contains("Error in ViewSpectr", m);
            Assert.Contains(text, m.Substring(m.IndexOf("\n\n")));   // in the body, not taken for a header
        }
    }
}
