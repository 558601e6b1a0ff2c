using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// The service keeps its state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENNEZO.Tests
{
    /// <summary>The DM stand-in, stubs/DigitalMadeira, run at a port; Output gathers what it prints.</summary>
    internal class DmStandIn : IDisposable
    {
        private readonly System.Diagnostics.Process process;
        private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

        public DmStandIn(int port)
        {
            System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo(
                Path.GetFullPath(Path.Combine(TestSupport.Base, "../../../../stubs/DigitalMadeira")), port.ToString());
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            process = System.Diagnostics.Process.Start(start);
            process.OutputDataReceived += (sender, line) => { lock (output) output.AppendLine(line.Data); };
            process.BeginOutputReadLine();
            TestSupport.WaitFor(() => Output.Contains("-- listening"));
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>A DM played by the test: it listens at a port and gathers what the service sends.</summary>
    internal class DmPeer
    {
        private readonly System.Net.Sockets.TcpListener listener;
        private readonly System.Text.StringBuilder received = new System.Text.StringBuilder();
        public System.Net.Sockets.NetworkStream Stream;

        public DmPeer(int port)
        {
            listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
            listener.Start();
        }

        public DmPeer Accept()
        {
            Stream = listener.AcceptTcpClient().GetStream();
            System.Threading.Thread reader = new System.Threading.Thread(() =>
            {
                byte[] buffer = new byte[4096];
                try
                {
                    for (int n; (n = Stream.Read(buffer, 0, buffer.Length)) > 0;)
                    {
                        lock (received) received.Append(System.Text.Encoding.ASCII.GetString(buffer, 0, n));
                    }
                }
                catch (IOException)
                {
                    // The domain is going.
                }
            });
            reader.IsBackground = true;
            reader.Start();
            return this;
        }

        /// <summary>Connects the service to this DM through ConnectWithDM.</summary>
        public static DmPeer Connected()
        {
            DmPeer dm = new DmPeer(50200);
            TestSupport.Call("ConnectWithDM");
            return dm.Accept();
        }

        public string Received
        {
            get { lock (received) return received.ToString(); }
        }

        public int Count(string text)
        {
            return Received.Split(new[] { text }, StringSplitOptions.None).Length - 1;
        }

        public System.Net.Sockets.TcpListener Listener
        {
            get { return listener; }
        }
    }

    internal static class TestSupport
    {
        public static string Base
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>Calls a static member of Program, public or not.</summary>
        public static object Call(string name, params object[] args)
        {
            MethodInfo method = typeof(Program).GetMethod(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                return method.Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public static object Get(string name)
        {
            return typeof(Program).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
        }

        public static void Set(string name, object value)
        {
            typeof(Program).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);
        }

        public static void Delete(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        /// <summary>
        /// Runs a static test body in an AppDomain of its own, so that the service's statics and
        /// threads start fresh and go with it. Its base directory ends in a separator, as a
        /// Windows service's does.
        /// </summary>
        public static void Isolated(CrossAppDomainDelegate body)
        {
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ApplicationBase = Path.GetFullPath(Base).TrimEnd('/') + "/";
            AppDomain domain = AppDomain.CreateDomain("service", null, setup);
            // Message files left by an earlier test would be sent again.
            foreach (string message in Directory.GetFiles(setup.ApplicationBase, "*.xml").Concat(new[] { setup.ApplicationBase + "CaptureResponse" }))
            {
                Delete(message);
            }
            // A failed body may leave the service's threads running: the domain then stays, as
            // unloading it would abort them in the middle of their work.
            domain.DoCallBack(new Runner { Body = body }.Run);
            // Work the body set going (a queued message read, say) ends first.
            System.Threading.Thread.Sleep(500);
            AppDomain.Unload(domain);
        }

        /// <summary>Carries a failure out of the domain as text: xunit's exceptions do not cross.</summary>
        [Serializable]
        private class Runner
        {
            public CrossAppDomainDelegate Body;

            public void Run()
            {
                try
                {
                    Body();
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.ToString());
                }
            }
        }

        /// <summary>Creates what OnStart creates, without starting anything.</summary>
        public static void Prepare()
        {
            Program.Logs = new ApplicationLogging();
            Program.objXmlOpr = new xmlClintOpr();
            Program.lstreqid = new System.Collections.Generic.List<string>();
            Set("encoder", new System.Text.ASCIIEncoding());
            Program.advPreviewCallback = (RealScan.RSAdvPreviewCallback)Delegate.CreateDelegate(typeof(RealScan.RSAdvPreviewCallback), typeof(Program), "advPreviewDataCallback");
            Program.rawCaptureCallback = (RealScan.CaptureDataCallback)Delegate.CreateDelegate(typeof(RealScan.CaptureDataCallback), typeof(Program), "captureDataCallback");
            foreach (string timer in new[] { "PollDM", "PollDevice", "PingT" })
            {
                Set(timer, new System.Timers.Timer());
            }
        }

        /// <summary>Writes a scanner image: a PGM of ridges whose file name holds the serial.</summary>
        public static string MakeScanner(string name)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            using (FileStream file = File.Create(path))
            {
                byte[] header = System.Text.Encoding.ASCII.GetBytes("P5\n64 80\n255\n");
                file.Write(header, 0, header.Length);
                for (int i = 0; i < 64 * 80; i++)
                {
                    file.WriteByte((byte)(128 + 110 * Math.Sin(i % 64 / 2.0)));
                }
            }
            Environment.SetEnvironmentVariable("REALSCAN_IMAGE", path);
            return path;
        }

        /// <summary>Attaches a scanner and opens it, as a polling pass does.</summary>
        public static string OpenScanner(string name)
        {
            string path = MakeScanner(name);
            Assert.True((bool)Call("FindAttachedDeviecs"));
            Assert.Equal(0, Call("InitialiseDevice"));
            return path;
        }

        public static bool Refuses(int port)
        {
            try
            {
                new System.Net.Sockets.TcpClient("127.0.0.1", port).Close();
                return false;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return true;
            }
        }

        /// <summary>Waits up to fifteen seconds for a condition.</summary>
        public static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 300 && !condition(); i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            return condition();
        }
    }
}
