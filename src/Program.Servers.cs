/*
 * Starts and shuts down the service's TCP servers and drives forced fingerprint capture through
 * the RealScan SDK, sharing static state on Program such as listeners, listener threads, client
 * streams, the device handle and the last SDK result and message. Each server start reads its IP
 * address and port from the VDM section of the INI file, starts a TcpListener, then hands
 * accepting to a dedicated thread, logging Success or Fail to CSV. The capture methods store SDK
 * codes in shared fields and turn them into text in m_errorMsg. The close methods release the
 * stream, then stop the listener and null it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using RealScan;

namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        /// <summary>
        /// Listens on the ADMPORT value from the INI file and runs on the caller's thread; any
        /// failure in reading, parsing or binding is only logged, so the caller gets no signal.
        /// </summary>
        private static void Start_Device_event_Request_Server(int Port)
        {
            string text;
            try
            {
                // The address is only written to the CSV log here; the listener itself binds to
                // IPAddress.Any, so every local interface accepts connections.
                string address = (string)IniRW.ReadSettingFromINI("VDM", "IPADDRESS");
                text = (string)IniRW.ReadSettingFromINI("VDM", "ADMPORT");
                Program.ServertcpListener = new TcpListener(IPAddress.Any, Convert.ToInt32(text));
                Program.ServertcpListener.Start();
                Program.logstocsv(Program.DsrNumber, "INSTALLATION", "Initialize the Device Event server", "Success", DateTime.Now.ToString(), "[" + address + "]/" + text);
                // The accept loop runs on its own thread so this method returns at once; the
                // thread starts only after Start() has bound the port.
                Program.ServerlistenThread = new Thread(new ThreadStart(Program.ListenForClients));
                Program.ServerlistenThread.Start();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error while Initialize the Event server... " + Program.ADMExceptionHandling(ex));
                Program.logstocsv(Program.DsrNumber, "INSTALLATION", "Initialize the Device Event server", "Fail", DateTime.Now.ToString(), Program.ADMExceptionHandling(ex));
                Program.Logs.AddLog("Program.cs:Error while Initialize the Event server... " + Program.ADMExceptionHandling(ex));
            }
        }

        /// <summary>
        /// Returns true only when the listener is bound and its accept thread is started; otherwise
        /// it returns false after logging.
        /// </summary>
        public static bool StartVideoServer(int Port)
        {
            string text;
            bool result;
            try
            {
                string address = (string)IniRW.ReadSettingFromINI("VDM", "IPADDRESS");
                text = (string)IniRW.ReadSettingFromINI("VDM", "VIDEOPORT");
                // Unlike the device event server, this binds only the configured IPADDRESS, so
                // text that IPAddress.Parse rejects, or a non-numeric VIDEOPORT, throws and ends
                // in the catch with false.
                Program.VideotcpListener = new TcpListener(IPAddress.Parse(address), Convert.ToInt32(text));
                Program.VideotcpListener.Start();
                Program.VideolistenThread = new Thread(new ThreadStart(Program.VideoListenForClients));
                Program.VideolistenThread.Start();
                Program.Logs.AddErrorLog("Video Event server started...");
                Program.logstocsv(Program.DsrNumber, "INSTALLATION", "Initialize the Video Event server", "Success", DateTime.Now.ToString(), "[" + address + "]/" + text);
                result = true;
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Error while Initialize the Video Event server... " + Program.ADMExceptionHandling(ex));
                Program.logstocsv(Program.DsrNumber, "INSTALLATION", "Initialize the Video Event server", "Fail", DateTime.Now.ToString(), Program.ADMExceptionHandling(ex));
                Program.Logs.AddLog("Program.cs:Error while Initialize the Video Event server... " + Program.ADMExceptionHandling(ex));
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Aborts a running capture on deviceHandle; an exception here is logged and then
        /// Application.Exit() is called.
        /// </summary>
        private static void StopAcquisationProcess()
        {
            try
            {
                Program.m_errorcode = RealScanSDK.RS_AbortCapture(Program.deviceHandle);
                // The SDK result is turned into text in m_errorMsg, and the log line records
                // Success or Fail from the code.
                RealScanSDK.RS_GetErrString(Program.m_errorcode, ref Program.m_errorMsg);
                Program.logstocsv(Program.DsrNumber, "COMMON", "Force Capture Stop", Program.m_errorcode == 0 ? "Success" : "Fail", DateTime.Now.ToString(), "");
            }
            catch (Exception e)
            {
                Program.logstocsv(Program.DsrNumber, "COMMON", "Forece Capture Stop", "Fail", DateTime.Now.ToString(), Program.ADMExceptionHandling(e));
                Program.Logs.AddLog("Error while close the device (Stop Acquistion) handle... " + Program.ADMExceptionHandling(e));
                Application.Exit();
            }
        }

        /// <summary>
        /// Takes the current image, passing 2000 as the timeout argument, and sets
        /// m_advancedContrast from the result code.
        /// </summary>
        private static void Force_Capture()
        {
            int quality;
            try
            {
                Program.m_result = RealScanSDK.RS_TakeCurrentImageData(Program.deviceHandle, 2000, ref Program.capturedImageData, ref Program.capturedImageWidth, ref Program.capturedImageHeight);
                // Result 0 is success: the captured image is kept and advanced contrast is
                // cleared.
                if (Program.m_result == 0)
                {
                    Program.m_advancedContrast = false;
                    Thread.Sleep(100);
                    RealScanSDK.RS_GetErrString(Program.m_result, ref Program.m_errorMsg);
                    Program.logstocsv(Program.DsrNumber, "COMMON", "Force Image Capture", "Success", DateTime.Now.ToString(), "");
                }
                else
                {
                    // Only code -9011 gets a quality check on the image buffer: a score of 4 or
                    // more turns advanced contrast on, so a score of 3 leaves it off.
                    if (Program.m_result.ToString() == "-9011")
                    {
                        quality = 0;
                        RealScanSDK.RS_GetQualityScore(Program.capturedImageData, Program.capturedImageWidth, Program.capturedImageHeight, ref quality);
                        if (quality >= 4)
                        {
                            Program.m_advancedContrast = true;
                        }
                        else
                        {
                            Program.m_advancedContrast = false;
                        }
                    }
                    else
                    {
                        // Every other nonzero code turns advanced contrast on without checking the
                        // image.
                        Program.m_advancedContrast = true;
                    }
                    RealScanSDK.RS_GetErrString(Program.m_result, ref Program.m_errorMsg);
                }
            }
            catch (Exception e)
            {
                Program.logstocsv(Program.DsrNumber, "COMMON", "Force Image Capture", "Fail", DateTime.Now.ToString(), Program.ADMExceptionHandling(e));
                Program.Logs.AddLog("Error while Get Force Capture... " + Program.ADMExceptionHandling(e));
                // Any exception ends the application after logging, as in StopAcquisationProcess.
                Application.Exit();
            }
        }

        /// <summary>
        /// Closes the client stream before stopping the listener. The listener is set to null so a
        /// repeated call skips it and a later start can create a fresh one, but the stream field
        /// keeps its reference.
        /// </summary>
        public static void close_device_recieve_event_socket()
        {
            if (Program.ServerclientStream != null)
            {
                Program.ServerclientStream.Close();
                Program.ServerclientStream.Dispose();
            }
            if (Program.ServertcpListener != null)
            {
                Program.ServertcpListener.Stop();
                Program.ServertcpListener = null;
            }
        }

        /// <summary>
        /// Same close order as the device event socket, applied to the video stream and listener.
        /// </summary>
        public static void close_Video_send_socket()
        {
            if (Program.VideoclientStream != null)
            {
                Program.VideoclientStream.Close();
                Program.VideoclientStream.Dispose();
            }
            if (Program.VideotcpListener != null)
            {
                Program.VideotcpListener.Stop();
                Program.VideotcpListener = null;
            }
        }

        /// <summary>
        /// Same pattern for the sample stream and listener; only the listener field is reset to
        /// null.
        /// </summary>
        public static void close_Sample_socket()
        {
            if (Program.SampleclientStream != null)
            {
                Program.SampleclientStream.Close();
                Program.SampleclientStream.Dispose();
            }
            if (Program.SampletcpListener != null)
            {
                Program.SampletcpListener.Stop();
                Program.SampletcpListener = null;
            }
        }
    }
}
