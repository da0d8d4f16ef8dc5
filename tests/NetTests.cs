/*
 * Moves a WorkData job between two threads in one process through Tcp_Put_Get on fixed ports. The
 * receiver polls until the sender is listening, and the fields that arrive are compared with those
 * sent, including non-ASCII text. A raw listener then sends only a block count and closes, and the
 * receiving side is expected to return false. The second test checks that the ready and port
 * messages reach tcp_GetReady as the host name followed by the numbers.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LanveRa;
using Xunit;

namespace Tests
{
    public class NetTests
    {
        [Fact]
        public void JobTravelsBetweenTwoNodes()
        {
            WorkData w = new WorkData();
            // Non-ASCII text checks that strings survive the round trip.
            w.UpdatePath = "upd Проект";
            w.ID = 31;
            w.RetData = true;
            w.data = new ArrayList();
            w.jobs = new ArrayList();
            JobStru j = new JobStru();
            j.Name = "AddStep";
            j.LibName = "Tests";
            j.par = new ArrayList();
            FormParam2 p = new FormParam2();
            p.ParamName = "c_Limit";
            // A value containing a space must arrive whole.
            p.ParamValue = "3 7";
            j.par.Add(p);
            w.jobs.Add(j);

            string taker = "";
            bool sent = false;
            Thread t = new Thread(() => { sent = new Tcp_Put_Get().tcp_SendJob(47310, w, ref taker); });
            t.Start();
            WorkData got = new WorkData();
            Tcp_Put_Get g = new Tcp_Put_Get();
            // Polls up to 100 times at 100 ms, because the sender thread may not be listening yet.
            for (int i = 0; i < 100 && !g.tcp_GetJob(Dns.GetHostName(), 47310, ref got); i++) Thread.Sleep(100);
            Assert.True(t.Join(20000));
            Assert.True(sent);
            // taker is expected to name the host that fetched the job.
            Assert.Equal(Dns.GetHostName(), taker);
            Assert.Equal("upd Проект", got.UpdatePath);
            Assert.Equal(31, got.ID);
            Assert.True(got.RetData);
            JobStru gj = (JobStru)got.jobs[0];
            Assert.Equal("AddStep", gj.Name);
            Assert.Equal("Tests", gj.LibName);
            Assert.Equal("3 7", ((FormParam2)gj.par[0]).ParamValue);

            // a sender that goes away after the block count: the taker gives up
            TcpListener l = new TcpListener(IPAddress.Any, 47313);
            l.Start();
            bool took = true;
            // Runs in the background so that a hang cannot keep the test process alive.
            Thread r = new Thread(() => { WorkData x = new WorkData(); took = g.tcp_GetJob(Dns.GetHostName(), 47313, ref x); });
            r.IsBackground = true;
            r.Start();
            TcpClient c = l.AcceptTcpClient();
            // Sends a 4-byte count of 3 blocks, then closes without sending any.
            c.GetStream().Write(BitConverter.GetBytes(3), 0, 4);
            c.Close();
            l.Stop();
            Assert.True(r.Join(30000));
            Assert.False(took);
        }

        [Fact]
        public void ReadyAndPortReachTheListener()
        {
            string me = Dns.GetHostName();
            Assert.Equal(me + " 42", Listen(47311, () => new Tcp_Put_Get().tcp_PutReady(me, 47311, 42)));
            Assert.Equal(me + " 5000 2 4", Listen(47312, () => new Tcp_Put_Get().tcp_PutPort(me, 47312, 5000, 2, 4)));
        }

        /// <summary>
        /// Runs tcp_GetReady on a thread, retries put until it succeeds, and returns the sender
        /// text the listener received.
        /// </summary>
        static string Listen(int port, Func<bool> put)
        {
            string from = "";
            bool ok = false;
            Thread t = new Thread(() => { ok = new Tcp_Put_Get().tcp_GetReady(port, ref from); });
            t.Start();
            for (int i = 0; i < 100 && !put(); i++) Thread.Sleep(100);
            Assert.True(t.Join(20000));
            Assert.True(ok);
            return from;
        }
    }
}
