/*
 * These tests check the service's lifecycle and its link to the DM. They start and stop the
 * service through reflection against a DmStandIn on port 50200, and they check how CheckDMState
 * reacts when the DM goes away. They also check that ConnectWithDM moves on to the next port when
 * one does not answer. Arrival and removal events are checked while a background thread calls
 * PollAttcahedDevice in a loop and the scanner file appears, disappears and returns.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using Xunit;

namespace RENNEZO.Tests
{
    public class ServiceTests
    {
        private const int DmPort = 50200;
        private const int EventPort = 50210;

        private static void StartAndStop()
        {
            using (DmStandIn dm = new DmStandIn(DmPort))
            {
                TestSupport.MakeScanner("scanner4711.pgm");
                Program service = new Program();
                // OnStart is protected, so it is invoked through reflection with an empty argument
                // array.
                typeof(Program).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
                Assert.NotNull(Program.objXmlOpr);
                Assert.NotNull(Program.lstreqid);
                Assert.NotNull(TestSupport.Get("encoder"));

                Assert.True(TestSupport.WaitFor(() => dm.Output.Contains("-- service connected")));
                // The number 4711 from the scanner file name ends up in DsrNumber.
                Assert.True(TestSupport.WaitFor(() => Program.DsrNumber == "RealScan4711"));
                Assert.True(TestSupport.WaitFor(() => ((System.Timers.Timer)TestSupport.Get("PingT")).Interval == 15000));
                Assert.Contains(",PingDM,Connected,", File.ReadAllText(Path.Combine(TestSupport.Base, "Output", "Logs", "Devicelog.csv")));
                new TcpClient("127.0.0.1", EventPort);
                new TcpClient("127.0.0.1", 50211);
                new TcpClient("127.0.0.1", 50212);
                // Connects to all three servers; the wait checks that the video and sample streams
                // were stored.
                Assert.True(TestSupport.WaitFor(() => Program.VideoclientStream != null && Program.SampleclientStream != null));

                // The protected OnStop is taken from ServiceBase. Invoking it dispatches to the
                // service's override, the same path the service controller uses.
                typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
                Assert.True(TestSupport.WaitFor(() => dm.Output.Contains("-- service disconnected")));
                Assert.True(TestSupport.Refuses(EventPort));
                // The servers' threads end, so that the process can.
                Assert.True(((Thread)TestSupport.Get("ServerlistenThread")).Join(5000));
                Assert.True(Program.VideolistenThread.Join(5000));
                Assert.True(Program.SamplelistenThread.Join(5000));
                // Without the licence no XML message reaches the DM.
                Assert.DoesNotContain("<", dm.Output);
            }
        }

        [Fact]
        public void TheServiceStartsConnectsAndStops()
        {
            TestSupport.Isolated(StartAndStop);
        }

        private static void DmWatch()
        {
            TestSupport.Prepare();
            Program.check_License = true;
            // While the DmStandIn on 50209 is listening, CheckDMState sees the DM running. Once
            // the using block ends, it no longer is.
            using (new DmStandIn(50209))
            {
                TestSupport.Call("CheckDMState", null, null);
                Assert.True(Program.IsDMRunning);
                TestSupport.Call("CheckDeviceManager");
                Assert.False(TestSupport.Refuses(EventPort));
            }
            // An arrival is marked as sent and a RequestID is set, so the detach path has an
            // arrival to undo and an id to report.
            Program.IsArrivalSent = true;
            Program.RequestID = "detach-1";

            TestSupport.Call("CheckDMState", null, null);

            Assert.False(Program.IsDMRunning);
            Assert.False(Program.IsArrivalSent);
            Assert.Equal("DEVICE_DETACHED", File.ReadAllText(TestSupport.Base + "DeviceStatus.txt"));
            // The detach response went round through ComWithServer and AddMsg.
            Assert.Contains("RequestID=\"detach-1\"", File.ReadAllText(Path.Combine(Path.GetDirectoryName(TestSupport.Base), "LORVONIX_LOG.LOG")));
            TestSupport.Call("PollAttcahedDevice", null, null);
            // After the DM stops, one poll is enough to close the servers.
            Assert.True(TestSupport.Refuses(EventPort));
        }

        [Fact]
        public void WhenTheDmEndsTheDeviceIsReportedDetachedAndTheServersClose()
        {
            TestSupport.Isolated(DmWatch);
        }

        private static void DmConnection()
        {
            TestSupport.Prepare();
            // The first DM port does not answer; the next one does.
            DmPeer dm = new DmPeer(DmPort + 1);

            TestSupport.Call("ConnectWithDM");

            Assert.True(Program.IsConnectedToDM);
            // Connecting gives the service a new GUID as its RequestID.
            Assert.True(Guid.TryParse(Program.RequestID, out Guid unused));
            // Accepting after ConnectWithDM has returned still works, because the connection waits
            // in the listener's queue.
            dm.Accept();
            byte[] hello = Encoding.ASCII.GetBytes("<DmHello/>");
            dm.Stream.Write(hello, 0, hello.Length);
            string log = Path.Combine(Path.GetDirectoryName(TestSupport.Base), "LORVONIX_LOG.LOG");
            // Text sent by the DM must show up in the log file in the folder above Base.
            Assert.True(TestSupport.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("<DmHello/>")));

            File.WriteAllText(TestSupport.Base + "probe.xml", "<Probe/>");
            Program.SendToDMForVDM(false, TestSupport.Base + "probe.xml");
            Assert.True(TestSupport.WaitFor(() => dm.Received == "<Probe/>"));

            // A DM that closes and comes back gets a new connection.
            dm.Stream.Close();
            Program.IsConnectedToDM = false;
            // ConnectWithDM is retried inside the wait until the listener has a new connection
            // pending.
            Assert.True(TestSupport.WaitFor(() => { TestSupport.Call("ConnectWithDM"); return dm.Listener.Pending(); }));
        }

        [Fact]
        public void TheServiceConnectsToTheFirstDmPortThatAnswersAndTalksBothWays()
        {
            TestSupport.Isolated(DmConnection);
        }

        private static void ArrivalAndRemoval()
        {
            TestSupport.Prepare();
            Program.check_License = true;
            Program.IsDMRunning = true;
            string image = TestSupport.MakeScanner("scanner2024.pgm");
            DmPeer dm = new DmPeer(DmPort);
            // A background thread polls continuously, so device changes are picked up without the
            // test having to step each poll. Being a background thread, it does not keep the
            // process alive.
            Thread poll = new Thread(() => { while (true) TestSupport.Call("PollAttcahedDevice", null, null); });
            poll.IsBackground = true;
            poll.Start();
            dm.Accept();
            // Exactly one arrival must be sent, with the serial 2024 taken from the file name.
            Assert.True(TestSupport.WaitFor(() => dm.Count("<ArrivalEvent") == 1));
            Assert.Equal("RealScan2024", Program.DsrNumber);
            Assert.Contains("<ArrivalEvent RequestID=\"" + Program.RequestID + "\" DeviceSerialNo=\"2024\">", dm.Received);

            // Deleting the scanner file counts as a removal and resets CurrentAttachedDev to 0.
            File.Delete(image);
            Assert.True(TestSupport.WaitFor(() => dm.Count("<RemovalEvent") == 1));
            Assert.Equal(0, Program.CurrentAttachedDev);

            TestSupport.MakeScanner("scanner2024.pgm");
            // Recreating the file must produce a second arrival.
            Assert.True(TestSupport.WaitFor(() => dm.Count("<ArrivalEvent") == 2));
            TestSupport.Call("OnStopService");
        }

        [Fact]
        public void TheScannersArrivalAndRemovalReachTheDm()
        {
            TestSupport.Isolated(ArrivalAndRemoval);
        }
    }
}
