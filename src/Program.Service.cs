/*
 * Runs the scanner side as a Windows service: Main hosts it under the service control manager, or
 * runs it through TestStartupAndStop when started interactively, and OnStop tears down the
 * pollers, sockets and RealScan SDK. CheckDeviceManager starts the event, video and sample
 * servers, each only while its started flag is clear. The video and sample listeners share
 * ServeLastFrame, which pushes the shared LastFrame to the one current client whenever that
 * server's flag is raised. SampleCapture wraps a raw 8-bit frame in an ISO/IEC 19794-4 record. The
 * small helpers reset capture flags, record device status and send files to the DM or to the
 * event-server client.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using RealScan;

namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        /// <summary>
        /// Nothing in the service sets this: without a licence every xmlClintOpr writer returns
        /// before writing.
        /// </summary>
        public static bool check_License;
        /// <summary>
        /// Category tag that SendToDMForVDM passes to logstocsv.
        /// </summary>
        public const string INFO = "INFO";

        /// <summary>
        /// An interactive run, such as a console or debugger, cannot be hosted by ServiceBase.Run,
        /// so it goes through TestStartupAndStop. ServiceBase.Run blocks until the service stops.
        /// </summary>
        static void Main(string[] args)
        {
            if (Environment.UserInteractive)
            {
                new Program().TestStartupAndStop(args);
            }
            else
            {
                ServiceBase.Run(new Program());
            }
        }

        protected override void OnStop()
        {
            OnStopService();
        }

        /// <summary>
        /// The pollers and pinger stop before the sockets close, and the devices are released
        /// before the SDK exits. One try covers every step, so the first exception skips all later
        /// ones, RS_ExitSDK included.
        /// </summary>
        private static void OnStopService()
        {
            try
            {
                PollDM.Stop();
                PollDevice.Stop();
                PingT.Stop();
                close_device_recieve_event_socket();
                close_Video_send_socket();
                close_Sample_socket();
                // client may never have been assigned; without this check Close would throw and
                // skip the SDK shutdown.
                if (client != null)
                {
                    client.Close();
                }
                RealScanSDK.RS_ExitAllDevices();
                RealScanSDK.RS_ExitSDK();
            }
            catch (Exception ex)
            {
                Logs.AddLog("OnStopService Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the file's bytes to the event-server client when Server is true and one is
        /// connected, else to the DM. A missing file or stream is only logged.
        /// </summary>
        public static void SendToDMForVDM(bool Server, string path)
        {
            try
            {
                // The whole file is read into memory; a missing file throws here, so nothing is
                // written.
                byte[] data = File.ReadAllBytes(path);
                // Falls back to clientStream whenever the server client is absent or disconnected,
                // even when Server is true; a null clientStream makes Write throw into the catch.
                NetworkStream stream = (Server && Serverclient != null && Serverclient.Connected) ? ServerclientStream : clientStream;
                stream.Write(data, 0, data.Length);
            }
            catch (Exception ex)
            {
                logstocsv(DsrNumber, INFO, "SendToDMForVDM", "Error", DateTime.Now.ToString(), ex.Message);
                Logs.AddLog("SendToDMForVDM Exception " + ex.Message);
            }
        }

        /// <summary>
        /// Starts each server whose started flag is clear; PollAttcahedDevice clears the flags
        /// when the DM stops. Two polling threads call it, hence one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void CheckDeviceManager()
        {
            // Each flag is set once the start call returns, whatever it returned, so a server is
            // started again only after its flag is cleared.
            if (!IsMainServerStarted)
            {
                Start_Device_event_Request_Server(0);
                IsMainServerStarted = true;
            }
            if (!IsVideoServerStarted)
            {
                StartVideoServer(0);
                IsVideoServerStarted = true;
            }
            if (!IsSampleServerStarted)
            {
                StartSampleServer(0);
                IsSampleServerStarted = true;
            }
        }

        /// <summary>
        /// The sample server, as the video server but on SAMPLEPORT.
        /// </summary>
        public static bool StartSampleServer(int Port)
        {
            try
            {
                // Address and port come from the [VDM] section of Settings.ini. A missing address
                // gives null and IPAddress.Parse throws into the catch. A missing port gives null,
                // which Convert.ToInt32 turns into 0, so the listener binds a port the OS picks.
                string address = (string)IniRW.ReadSettingFromINI("VDM", "IPADDRESS");
                string text = (string)IniRW.ReadSettingFromINI("VDM", "SAMPLEPORT");
                SampletcpListener = new TcpListener(IPAddress.Parse(address), Convert.ToInt32(text));
                // Start throws if the port is already bound, and the method then returns false.
                SampletcpListener.Start();
                // IsBackground is left false, so this accept thread keeps the process alive until
                // the listener is stopped.
                SamplelistenThread = new Thread(new ThreadStart(SampleListenForClients));
                SamplelistenThread.Start();
                logstocsv(DsrNumber, "INSTALLATION", "Initialize the Sample server", "Success", DateTime.Now.ToString(), "[" + address + "]/" + text);
                return true;
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog("Error while Initialize the Sample server... " + ADMExceptionHandling(ex));
                logstocsv(DsrNumber, "INSTALLATION", "Initialize the Sample server", "Fail", DateTime.Now.ToString(), ADMExceptionHandling(ex));
                return false;
            }
        }

        /// <summary>
        /// Thread entry that serves the video listener, with the video flag set.
        /// </summary>
        private static void VideoListenForClients()
        {
            ServeLastFrame(VideotcpListener, true);
        }

        /// <summary>
        /// Thread entry that serves the sample listener, with the video flag clear.
        /// </summary>
        private static void SampleListenForClients()
        {
            ServeLastFrame(SampletcpListener, false);
        }

        /// <summary>
        /// Accepts one client at a time and writes LastFrame to it each time SendVideo (video) or
        /// SendSample (sample) is set, then clears the flag. Ends when the server is closed.
        /// </summary>
        private static void ServeLastFrame(TcpListener listener, bool video)
        {
            try
            {
                // One client per pass. AcceptTcpClient blocks and throws once the listener is
                // stopped; the outer catch then ends the thread.
                while (true)
                {
                    TcpClient tcpClient = listener.AcceptTcpClient();
                    NetworkStream stream = tcpClient.GetStream();
                    // The newest client replaces the previous one in the shared fields.
                    if (video)
                    {
                        Videoclient = tcpClient;
                        VideoclientStream = stream;
                    }
                    else
                    {
                        Sampleclient = tcpClient;
                        SampleclientStream = stream;
                    }
                    try
                    {
                        // The stop closes the client's stream, which ends this loop.
                        while (tcpClient.Connected)
                        {
                            // Connected only reflects the last I/O, so a client that has gone is
                            // noticed when Write throws.
                            if (video ? SendVideo : SendSample)
                            {
                                // LastFrame is read once into a local, so the bytes written and
                                // the length used come from the same array even if another thread
                                // replaces LastFrame. A null LastFrame throws at frame.Length and
                                // drops the client.
                                byte[] frame = LastFrame;
                                // The flag is cleared before the write, so a frame requested while
                                // this one is being sent raises the flag again and goes out on the
                                // next pass instead of being lost.
                                if (video) SendVideo = false; else SendSample = false;
                                stream.Write(frame, 0, frame.Length);
                            }
                            // The 10 ms sleep keeps the polling loop from spinning and bounds the
                            // delay before a requested frame is sent.
                            Thread.Sleep(10);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The client has gone: wait for the next one.
                        Logs.AddLog((video ? "Video" : "Sample") + " client closed : " + ex.Message);
                        // The shared client fields still refer to this closed client until the
                        // next accept replaces them.
                        tcpClient.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached once the listener stops or fails; the thread then ends.
                Logs.AddLog((video ? "Video" : "Sample") + " server stopped : " + ex.Message);
            }
        }

        /// <summary>
        /// Builds an ISO/IEC 19794-4 finger image record: the 46-byte header, then the w*h
        /// uncompressed 8-bit pixels.
        /// </summary>
        public static byte[] SampleCapture(byte[] frame, int w, int h, int fingerPosition, int quality)
        {
            FingerImageRecordHeader header = new FingerImageRecordHeader();
            // The marshalled size of the header, which its type gives as 46 bytes.
            int headerSize = Marshal.SizeOf(typeof(FingerImageRecordHeader));
            header.FormatIdentifier = 0x46495200;   // "FIR\0"
            header.Version = 0x30313000;            // "010\0"
            // The high part stays zero: the whole length is computed in an int, so it fits the
            // four low bytes. headerSize + w*h is int arithmetic and wraps for huge images.
            header.RecordLengthHigh = (short)0;
            // Example: a 500×500 frame gives 46 + 250000 = 250046.
            header.RecordLength = headerSize + w * h;
            header.CaptureDeviceId = (short)0;
            header.ImageAcquisitionLevel = (short)31;
            header.NumberOfFingers = 1;
            header.ScaleUnits = 1;                  // pixels per inch
            header.HorizontalScanResolution = (short)500;
            header.VerticalScanResolution = (short)500;
            header.HorizontalImageResolution = (short)500;
            header.VerticalImageResolution = (short)500;
            header.PixelDepth = 8;
            header.CompressionAlgorithm = 0;        // uncompressed, no bit packing
            // 14 is the finger header alone, so the 32-byte general header is counted only in
            // RecordLength. Example: a 500×500 frame gives 14 + 250000 = 250014.
            header.FingerDataLength = 14 + w * h;
            // The unchecked cast keeps the low 8 bits, so 300 becomes 44. quality is narrowed the
            // same way.
            header.FingerPosition = (byte)fingerPosition;
            header.CountOfViews = 1;
            header.ViewNumber = 1;
            header.FingerQuality = (byte)quality;
            header.ImpressionType = 0;              // live-scan plain
            // The short casts wrap for sizes above 32767.
            header.HorizontalLineLength = (short)w;
            header.VerticalLineLength = (short)h;

            // One buffer holds the header followed by the pixels. It is pinned so StructureToPtr
            // can write the header into its first headerSize bytes through a raw address.
            byte[] record = new byte[headerSize + w * h];
            GCHandle pinned = GCHandle.Alloc(record, GCHandleType.Pinned);
            try
            {
                // false, because the buffer is new and holds no earlier structure to release.
                Marshal.StructureToPtr(header, pinned.AddrOfPinnedObject(), false);
            }
            finally
            {
                // The array is unpinned in finally even if marshalling throws.
                pinned.Free();
            }
            // frame must hold at least w*h bytes, otherwise Array.Copy throws ArgumentException;
            // any extra bytes are dropped.
            Array.Copy(frame, 0, record, headerSize, w * h);
            return record;
        }

        private static void Init()
        {
            // Clears the CaptureGlobals state before a new acquisition.
            CaptureUtils.ResetCaptureGlobals();
        }

        /// <summary>
        /// True while a scanner is counted and, once its arrival was sent, still answers; this is
        /// how a removed scanner is noticed.
        /// </summary>
        private static bool UserDefined_PerformPreCheck()
        {
            // Fails without calling the SDK when no scanner is counted.
            if (CurrentAttachedDev <= 0)
            {
                return false;
            }
            if (IsArrivalSent)
            {
                RSDeviceInfo deviceInfo = new RSDeviceInfo();
                // Only a 0 (RS_SUCCESS) result counts as still attached; the returned info is
                // discarded.
                return RealScanSDK.RS_GetDeviceInfo(deviceHandle, ref deviceInfo) == 0;
            }
            return true;
        }

        private static void UsetDefined_MainVars()
        {
            m_prevStopped = false;
            IsStartCapture = false;
        }

        private static void PrepareResponseRead()
        {
            AcqStarted = false;
            StopRequest = false;
        }

        private static void ResetAfterError()
        {
            IsAquesionInProcess = false;
            IsStartCapture = false;
            DeleteAllxml();
        }

        private static void SetDeviceStatus(string status)
        {
            try
            {
                // The whole status replaces the file's text; a write failure is only logged.
                File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "DeviceStatus.txt", status);
            }
            catch (Exception ex)
            {
                Logs.AddLog("SetDeviceStatus Exception " + ex.Message);
            }
        }

        private static void SetDeviceMode(int mode)
        {
            m_mode = mode;
        }

        private static void SetDisplayStatus(uint status)
        {
            CurrentLedMask = CaptureUtils.GetLedMaskFromSlapName(status);
        }

        private static void SetIndicator(int indicator)
        {
            // Builds the user-feedback XML for RequestID, then sends userfb.xml through
            // clientStream, since Server is false.
            objXmlOpr.DeviceUserFeedbackEventRequest(RequestID);
            SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + "userfb.xml");
        }

        public static string ADMExceptionHandling(Exception ex)
        {
            // Adds only one level of inner message: outer "A" with inner "B" gives "A : B".
            if (ex.InnerException != null)
            {
                return ex.Message + " : " + ex.InnerException.Message;
            }
            return ex.Message;
        }
    }
}
