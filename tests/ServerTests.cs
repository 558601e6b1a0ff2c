/*
 * These tests check the three TCP servers that CheckDeviceManager starts on ports 50210 (event),
 * 50211 (video) and 50212 (sample). An event client's commands are answered on its own stream, a
 * video client gets preview frames, and a sample client gets the final record. A port that is
 * already bound fails only its own server, and all three servers open and close together with
 * IsDMRunning when PollAttcahedDevice runs. Each scenario ends with OnStopService so the servers
 * are closed.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace RENNEZO.Tests
{
    public class ServerTests
    {
        private const int EventPort = 50210;
        private const int VideoPort = 50211;
        private const int SamplePort = 50212;
        private const string Capture = "<UIDR><FaceCaptureRequest ID=\"cap-3\"/><CaptureRequest id=\"RightThumb\" AutoCapture=\"True\"/></UIDR>";

        /// <summary>
        /// A single Read may return fewer bytes than asked for, so the loop keeps reading until the
        /// record is complete. The 15 s timeout makes a missing record fail the test instead of
        /// hanging it.
        /// </summary>
        private static byte[] ReadRecord(NetworkStream stream, int length)
        {
            byte[] record = new byte[length];
            stream.ReadTimeout = 15000;
            for (int read = 0; read < length;)
            {
                read += stream.Read(record, read, length - read);
            }
            return record;
        }

        private static void EventServer()
        {
            TestSupport.Prepare();
            Program.check_License = true;
            // The StopResponse sent back to the event client carries this id.
            Program.SvrRequestId = "event-1";
            TestSupport.Call("CheckDeviceManager");
            NetworkStream client = new TcpClient("127.0.0.1", EventPort).GetStream();
            // Waits until the server has accepted the client and stored its stream before any
            // command is written.
            Assert.True(TestSupport.WaitFor(() => TestSupport.Get("ServerclientStream") != null));

            byte[] request = Encoding.ASCII.GetBytes("<UIDR><StopRequest/></UIDR>");
            client.Write(request, 0, request.Length);

            byte[] reply = new byte[4096];
            client.ReadTimeout = 15000;
            Assert.Contains("<Response RequestID=\"event-1\" Name=\"StopResponse\">", Encoding.ASCII.GetString(reply, 0, client.Read(reply, 0, reply.Length)));

            // A second client does not take the first one's commands away.
            object first = TestSupport.Get("ServerclientStream");
            new TcpClient("127.0.0.1", EventPort);
            // The second client replaces ServerclientStream, yet both later commands from the
            // first client must still be handled.
            Assert.True(TestSupport.WaitFor(() => TestSupport.Get("ServerclientStream") != first));
            foreach (string id in new[] { "a-1", "a-2" })
            {
                request = Encoding.ASCII.GetBytes("<UIDR><ExtQualityRequest id=\"" + id + "\"/></UIDR>");
                client.Write(request, 0, request.Length);
                Assert.True(TestSupport.WaitFor(() => Program.responceid == id), id);
            }
            TestSupport.Call("OnStopService");
        }

        [Fact]
        public void AnEventClientsCommandIsAnsweredToIt()
        {
            TestSupport.Isolated(EventServer);
        }

        private static void VideoServer()
        {
            TestSupport.Prepare();
            TestSupport.Call("CheckDeviceManager");
            byte[] image = File.ReadAllBytes(TestSupport.OpenScanner("scanner6160.pgm"));
            NetworkStream client = new TcpClient("127.0.0.1", VideoPort).GetStream();

            Program.AddMsg(false, Capture);

            // The length is 46 header bytes plus 64 × 80 pixels, as in CaptureTests. The first
            // frame read must already hold the image's pixels.
            byte[] frame = ReadRecord(client, 64 * 80 + 46);
            Assert.Equal(new byte[] { (byte)'F', (byte)'I', (byte)'R', 0 }, frame.Take(4));
            Assert.Equal(image.Skip(13), frame.Skip(46));
            Assert.True(TestSupport.WaitFor(() => CaptureGlobals.AcquisitionEnded));
            TestSupport.Call("OnStopService");
        }

        [Fact]
        public void DuringACaptureAVideoClientGetsEachPreviewFrame()
        {
            TestSupport.Isolated(VideoServer);
        }

        private static void SampleServer()
        {
            TestSupport.Prepare();
            TestSupport.Call("CheckDeviceManager");
            TestSupport.OpenScanner("scanner6161.pgm");
            NetworkStream client = new TcpClient("127.0.0.1", SamplePort).GetStream();

            Program.AddMsg(false, Capture);

            byte[] sample = ReadRecord(client, 64 * 80 + 46);
            Assert.True(TestSupport.WaitFor(() => CaptureGlobals.AcquisitionEnded));
            // The record sent to the sample client must equal Program.LastFrame byte for byte.
            Assert.Equal(Program.LastFrame, sample);
            Assert.True(TestSupport.WaitFor(() => !Program.IsStartCapture));
            TestSupport.Call("OnStopService");
        }

        [Fact]
        public void AfterACaptureASampleClientGetsTheRecord()
        {
            TestSupport.Isolated(SampleServer);
        }

        private static void PortTaken()
        {
            TestSupport.Prepare();
            // Binding the video port first makes StartVideoServer(0) return false. The failure is
            // logged while the event and sample ports still accept connections.
            TcpListener squatter = new TcpListener(IPAddress.Loopback, VideoPort);
            squatter.Start();

            Assert.False(Program.StartVideoServer(0));
            TestSupport.Call("CheckDeviceManager");

            Assert.Contains(",Initialize the Video Event server,Fail,", File.ReadAllText(Path.Combine(TestSupport.Base, "Output", "Logs", "Devicelog.csv")));
            // Refuses false means a connection was accepted.
            Assert.False(TestSupport.Refuses(EventPort));
            Assert.False(TestSupport.Refuses(SamplePort));
            squatter.Stop();
            TestSupport.Call("OnStopService");
        }

        [Fact]
        public void AServerThatCannotBindIsLoggedAndTheOthersStart()
        {
            TestSupport.Isolated(PortTaken);
        }

        private static void DmComesBack()
        {
            TestSupport.Prepare();
            int[] ports = { EventPort, VideoPort, SamplePort };
            // The true, false, true sequence checks that the servers open, close and reopen, with
            // all three ports changing together.
            foreach (bool running in new[] { true, false, true })
            {
                Program.IsDMRunning = running;
                TestSupport.Call("PollAttcahedDevice", null, null);
                Assert.True(ports.All(port => TestSupport.Refuses(port) != running), "DM running: " + running);
            }
            TestSupport.Call("OnStopService");
        }

        [Fact]
        public void TheServersCloseWhenTheDmStopsAndOpenWhenItComesBack()
        {
            TestSupport.Isolated(DmComesBack);
        }
    }
}
