/*
 * Moves XML messages between files and a server reader thread, and watches the capture device and
 * a companion process. ComWithServer reads a file in full and passes its text to AddMsg. AddMsg
 * picks a target file by substring match, writes the text there through the shared static
 * FileWriter, and queues ReadXmlFromServer on the thread pool with that path. CaptureSlap prepares
 * the RealScan device and starts DoautoCapture on its own thread; its error path writes
 * ErrorResponse.xml and feeds it back through ComWithServer. CheckDMState looks for the
 * DigitalMadeira process on each timer tick and, when it is absent, sends DeviceStatus.xml the
 * same way.
 */
using System;
using System.IO;
using System.Timers;
using System.ServiceProcess;
using System.Diagnostics;
using RealScan;
using System.Threading;
using System.Windows.Forms;
using System.Configuration.Install;
using System.DirectoryServices.Protocols;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.DirectoryServices;
using System.Management;



namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        /// <summary>
        /// Routes one XML message by its root-element text: known server responses go to a per-type
        /// file, others to StartResponse.xml (Server true) or LORVONIX_LOG.LOG (Server false). When
        /// a file path is produced, it is handed to ReadXmlFromServer on the thread pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public static void AddMsg(bool Server, string Xmlmessage)
        {
            try
            {
                string messagePath = "";
                // This check needs the leading '<', and it only adds a log entry; the same message
                // is still routed by the processinitialencodingresponse branch below.
                if (Xmlmessage.Contains("<processinitialencodingresponse"))
                {
                    logstocsv(DsrNumber, INFO, "Server", "Error", DateTime.Now.ToString(), "");
                }
                // A stop response is dropped before anything is written, so no file changes and no
                // read is queued.
                if (Xmlmessage.Contains("stopresponse"))
                {
                    return;
                }
                // The branches form one else-if chain, so the first matching substring wins. A
                // message matching none of the three response names falls through to the Server
                // flag.
                if (Xmlmessage.Contains("encodingcaptureresponse"))
                {
                    // A response file that already exists is neither overwritten nor re-read;
                    // messagePath stays empty and no read is queued until the file is gone.
                    if (!File.Exists(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\SvrResposnse.xml"))
                    {
                        // FileWriter is the shared static writer; each branch replaces it, and it
                        // is closed once after the chain rather than inside each branch.
                        FileWriter = new StreamWriter(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\SvrResposnse.xml");
                        FileWriter.WriteLine(Xmlmessage);
                        FileWriter.Flush();
                        messagePath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\SvrResposnse.xml";
                        logstocsv(DsrNumber, INFO, "Server", "Response", DateTime.Now.ToString(), Xmlmessage);
                    }
                }
                else if (Xmlmessage.Contains("processinitialencodingresponse"))
                {
                    if (!File.Exists(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ProcessResponse.xml"))
                    {
                        FileWriter = new StreamWriter(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ProcessResponse.xml");
                        FileWriter.WriteLine(Xmlmessage);
                        FileWriter.Flush();
                        messagePath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ProcessResponse.xml";
                        logstocsv(DsrNumber, INFO, "Server", "Response", DateTime.Now.ToString(), Xmlmessage);
                    }
                }
                else if (Xmlmessage.Contains("arrivalnotifyresponse"))
                {
                    if (!File.Exists(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ArrivalResponse.xml"))
                    {
                        FileWriter = new StreamWriter(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ArrivalResponse.xml");
                        FileWriter.WriteLine(Xmlmessage);
                        FileWriter.Flush();
                        messagePath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ArrivalResponse.xml";
                        logstocsv(DsrNumber, INFO, "Server", "Response", DateTime.Now.ToString(), Xmlmessage);
                    }
                }
                else if (Server)
                {
                    // Unlike the response files, StartResponse.xml has no existence check: the
                    // StreamWriter(path) constructor truncates it, so each server message replaces
                    // the previous one and always queues a read.
                    FileWriter = new StreamWriter(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\StartResponse.xml");
                    messagePath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\StartResponse.xml";
                    FileWriter.WriteLine(Xmlmessage);
                    FileWriter.Flush();
                }
                else
                {
                    // The log file is likewise truncated on every write, so it holds only the
                    // latest non-server message.
                    FileWriter = new StreamWriter(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\LORVONIX_LOG.LOG");
                    messagePath = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\LORVONIX_LOG.LOG";
                    FileWriter.WriteLine(Xmlmessage);
                    FileWriter.Flush();
                }
                // When no branch opened a writer, this closes the writer left from an earlier
                // call, and closing an already closed StreamWriter has no effect.
                if (FileWriter != null)
                {
                    FileWriter.Close();
                }
                // An empty messagePath means nothing new was written, so no read is queued.
                if (messagePath != "")
                {
                    // PrepareResponseRead runs on the calling thread while the method's type-wide
                    // lock is still held, before the reader is queued to run asynchronously.
                    PrepareResponseRead();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(ReadXmlFromServer), messagePath);
                }
            }
            catch (System.Exception ex)
            {
                // The writer is closed here as well, so an exception after opening does not leave
                // the response file handle open before ResetAfterError runs.
                logstocsv(DsrNumber, INFO, "AddMsg", "Error", DateTime.Now.ToString(), ex.Message);
                if (FileWriter != null)
                {
                    FileWriter.Close();
                }
                Logs.AddLog("AddMsg Exception " + ex.Message);
                ResetAfterError();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CaptureSlap(uint SlapName)
        {
            Thread thread;
            try
            {
                // Snapshots the request id so a later SvrRequestId change cannot alter which
                // request the capture, or an error on the way to it, answers.
                PendingRequestId = SvrRequestId;
                // Init runs before any SDK call below that uses deviceHandle.
                Init();
                // In auto mode the raw capture callback is registered; otherwise registration is
                // cleared by passing null.
                if (AutoCapture)
                {
                    m_result = RealScan.RealScanSDK.RS_RegisterCaptureDataCallback(deviceHandle, rawCaptureCallback);
                    if (m_result != 0)
                    {
                        RealScan.RealScanSDK.RS_GetErrString(m_result, ref m_errorMsg);
                    }
                }
                else
                {
                    RealScan.RealScanSDK.RS_RegisterCaptureDataCallback(deviceHandle, null);
                    if (m_result != 0)
                    {
                        RealScan.RealScanSDK.RS_GetErrString(m_result, ref m_errorMsg);
                    }
                }
                // SDK failures here only fetch a message into m_errorMsg; the method goes on and
                // still starts the capture thread.
                m_result = RealScan.RealScanSDK.RS_RemoveAllOverlay(deviceHandle);
                if (m_result != 0)
                {
                    RealScan.RealScanSDK.RS_GetErrString(m_result, ref m_errorMsg);
                }
                // Capture runs on a separate thread, so the 0 returned only means the capture was
                // started, not that it succeeded.
                thread = new Thread(new ThreadStart(DoautoCapture));
                thread.Start();
                return 0;
            }
            catch (System.Exception e)
            {
                // The error response is tied to the request id snapshotted at entry.
                objXmlOpr.WriteErrorResponse(PendingRequestId, ErrorCode.ENCODE_SERVICE_EXCEPTION.ToString(), true);
                SetDeviceStatus("ENCODE_SERVICE_EXCEPTION");
                m_advancedContrast = true;
                // Passing true sends the error file through AddMsg; if its text matches none of
                // the known response names, it ends up in StartResponse.xml and queues a read.
                ComWithServer(true, Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\ErrorResponse.xml");
                logstocsv(DsrNumber, INFO, "CaptureSlap", "Error", DateTime.Now.ToString(), e.Message);
                Logs.AddLog("CaptureSlap Exception " + e.Message);
                ResetAfterError();
            }
            // Reached only through the catch block, returning the exception error code as an int.
            return (int)ErrorCode.ENCODE_SERVICE_EXCEPTION;
        }



        /// <summary>
        /// Timer callback. The timer is stopped during the scan so ticks cannot overlap, then
        /// started again at the end, after an exception too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CheckDMState(object source, object e)
        {
            try
            {
                PollDM.Stop();
                bool dmRunning = false;
                // Every running process is scanned, and the loop stops at the first match.
                // String.Equals is ordinal and case sensitive, so only these three exact spellings
                // count.
                Process[] processes = Process.GetProcesses();
                for (int i = 0; i < processes.Length; i++)
                {
                    Process process = processes[i];
                    if (process.ProcessName.Equals("DigitalMadeiraV") || process.ProcessName.Equals("DigitalMadeira") || process.ProcessName.Equals("digitalmadeiraV"))
                    {
                        dmRunning = true;
                        break;
                    }
                }
                // Finding the process sets only IsDMRunning; IsConnectedToDM is not restored here.
                if (dmRunning)
                {
                    IsDMRunning = true;
                }
                else
                {
                    IsConnectedToDM = false;
                    IsDMRunning = false;
                    SetDeviceStatus("DEVICE_DETACHED");
                    logstocsv(DsrNumber, "98", "LORVONIX Server", "", DateTime.Now.ToString(), "The current user name lacks authority to run a digital madeira or does not login to digital madeira");
                    // The detached response is sent only after an arrival was sent. Clearing
                    // IsArrivalSent then limits it to one notice per arrival, even though every
                    // later tick without the process repeats the status update and log entry.
                    if (IsArrivalSent)
                    {
                        objXmlOpr.WriteDeviceDetachedResponse(RequestID);
                        ComWithServer(false, Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory) + "\\DeviceStatus.xml");
                        IsArrivalSent = false;
                        IsAquesionInProcess = false;
                    }
                }
                // Restarting the timer after the check means the next interval is counted from the
                // end of this scan.
                PollDM.Start();
            }
            catch (System.Exception ex)
            {
                logstocsv(DsrNumber, INFO, "CheckDMState", "Error", DateTime.Now.ToString(), ex.Message);
                Logs.AddLog("CheckDMState Exception " + ex.Message);
                PollDM.Start();
            }
        }
        /// <summary>
        /// Server is passed on to AddMsg, where it decides between StartResponse.xml and
        /// LORVONIX_LOG.LOG for messages matching no known response name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ComWithServer(bool Server,string ComXmlPath)
        {
            string message = "";
            try
            {
                FileReader = new StreamReader(ComXmlPath);
                message = FileReader.ReadToEnd();
                // AddMsg runs while the reader is still open, and the reader is closed only after
                // AddMsg returns.
                AddMsg(Server, message);
                FileReader.Close();
            }
            catch (System.Exception ex)
            {
                // Read failures, such as a missing file, are logged only; nothing is forwarded to
                // AddMsg.
                logstocsv(DsrNumber,INFO, "ComWithserver", "Error", DateTime.Now.ToString(), ex.Message);
                Logs.AddLog("Communication with LORVONIX server Exception Occured : " + ex.Message);
            }
        }
    }
}
