/*
 * Starts the service: OnStart ends conflicting processes, creates the shared callbacks, logger,
 * encoder, list and XML helper, then starts three timers and a background loop that call
 * CheckDMState, PollAttcahedDevice and PingDM. Handlers write rows through logstocsv, which
 * appends comma-joined fields to one CSV file, rolls it to a single backup at 100,000 bytes and
 * empties the log folder once its CSV files pass 3,000,000 bytes. The handlers rely on objects
 * OnStart creates, so OnStart must run first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Management;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using RealScan;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Security.Policy;
using System.Net.NetworkInformation;
using System.Security;
using System.Security.Permissions;



namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        /// <summary>
        /// Synchronized on a static method locks on the Program type, so the timer threads and the
        /// poll loop cannot interleave the counter update, the rotation and the append.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.Synchronized)]
        public static void logstocsv(string device_srno, string op_id, string op_result, string Op_Feedback, string datetime, string extrainfo)
        {
            try
            {
                // The counter is static, so it counts calls from every thread since the last
                // folder scan.
                logscount += 1;

                StreamWriter file;
                string logpath = AppDomain.CurrentDomain.BaseDirectory + @"\Output\Logs\Devicelog.csv";
                string[] fieldsToSave;
                long size = 0;
                FileInfo FI;

                // The folder size is scanned only once every 26 calls, so the cost of listing the
                // directory is not paid on every write; one call runs at a time.
                if (logscount > 25)
                {
                    string[] fileentries = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory + @"\Output\Logs", "*.csv");

                    foreach (string files in fileentries)
                    {
                        FI = new FileInfo(files);
                        size += FI.Length;
                    }

                    // Only *.csv files are summed, but the delete removes every file in the
                    // folder, the backup included.
                    if (size > 3000000)
                    {
                        DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + @"\Output\Logs\");

                        foreach (FileInfo fi in di.GetFiles())
                        {
                            fi.Delete();
                        }
                    }

                    // The counter is reset whether or not anything was deleted, so the next scan
                    // waits another 26 calls.
                    logscount = 0;
                }

                if (File.Exists(logpath))
                {
                    FileInfo fileinfo = new FileInfo(logpath);

                    // The size is checked before this call's write, so the file can grow a little
                    // past 100,000 bytes; the copy overwrites any earlier backup, which keeps only
                    // one older generation.
                    if (fileinfo.Length >= 100000)
                    {
                        string backupname = "Devicelog_old.csv";
                        string backuppath = AppDomain.CurrentDomain.BaseDirectory + @"\Output\Logs\" + backupname;
                        File.Copy(logpath, backuppath, true);
                        File.Delete(logpath);
                    }
                }

                fieldsToSave = new string[] { device_srno, op_id, op_result, Op_Feedback, datetime, extrainfo };

                // Values are joined as given, without quoting, so a comma inside a value adds a
                // column to that row.
                string newLine = string.Join(",", fieldsToSave);

                // The writer is opened in append mode and closed on every call, also when a write
                // throws.
                using (file = new StreamWriter(logpath, true))
                {
                    file.WriteLine(newLine);
                    file.Flush();
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PollLoop()
        {
            while (true)
            {
                // With the 100 ms pause, PollAttcahedDevice runs about ten times a second from
                // here, besides the calls from the 2000 ms timer.
                Thread.Sleep(100);
                PollAttcahedDevice(null, null);
            }
        } 

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnStart(string[] args)
        {
            try
            {
                Process currentprocess;
                Process previousprocess;

                Process[] runningProcesses = Process.GetProcesses();

                for (int i = 0; i < runningProcesses.Length; i++)
                {
                    Process process = runningProcesses[i];

                    // The name match is exact and case-sensitive against the process name without
                    // its extension.
                    if (string.Equals(process.ProcessName, "DEVICE_COMM"))
                    {
                        process.Kill();
                    }

                }

                currentprocess = Process.GetCurrentProcess();
                Process[] processes = Process.GetProcessesByName(currentprocess.ProcessName);

                for (int i = 0; i < processes.Length; i++)
                {
                    previousprocess = processes[i];

                    // Ending only processes with the same name and executable path but another Id
                    // removes earlier copies of this program and leaves the current one. One catch
                    // covers the whole method, so an exception here, such as MainModule failing on
                    // a process that cannot be read, skips every later set-up step.
                    if (previousprocess.Id != currentprocess.Id && string.Equals(previousprocess.MainModule.FileName, currentprocess.MainModule.FileName))
                    {
                        previousprocess.Kill();
                    }
                }

                advPreviewCallback = new RSAdvPreviewCallback(advPreviewDataCallback);

                rawCaptureCallback = new CaptureDataCallback(captureDataCallback);

                Logs = new ApplicationLogging();
                encoder = new ASCIIEncoding();
                lstreqid = new List<string>();
                objXmlOpr = new xmlClintOpr();

                // The three timers raise Elapsed on pool threads, so their handlers can run at the
                // same time as each other and as the poll loop.
                PollDM = new System.Timers.Timer();
                PollDM.Elapsed += new System.Timers.ElapsedEventHandler(CheckDMState);
                PollDM.Interval = 300;
                PollDM.Enabled = true;
                PollDM.Start();

                PollDevice = new System.Timers.Timer();
                PollDevice.Elapsed += new System.Timers.ElapsedEventHandler(PollAttcahedDevice);
                PollDevice.Interval = 2000;
                PollDevice.Enabled = true;
                PollDevice.Start();

                PingT = new System.Timers.Timer();
                PingT.Elapsed += new System.Timers.ElapsedEventHandler(PingDM);
                PingT.Interval = 1000;
                PingT.Enabled = true;
                PingT.Start();

                Thread t = new Thread(new System.Threading.ThreadStart(PollLoop));
                // The loop never ends, so only a background thread lets the process end at stop.
                t.IsBackground = true;
                t.Start();
            }
            catch (Exception ex)
            {
                Logs.AddLog("Suprema OtoStart " + ex.Message);
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void PingDM(object source, object e)
        {
            try
            {
                // Stopping first keeps ticks from overlapping while the handler runs, and the new
                // interval means only the first tick comes after 1 second, with later ones every
                // 15 seconds.
                PingT.Stop();
                PingT.Interval = 15000;

                if (IsConnectedToDM == true)
                {
                    // A row is written only while connected, so a gap in Connected rows shows when
                    // the link was down.
                    logstocsv(DsrNumber, "PingDM", "Connected", "", DateTime.Now.ToString(), "DM reachable");
                }

                PingT.Start();
            }
            catch (Exception ex)
            {
                logstocsv(DsrNumber, "extern_callback_event", "", "", DateTime.Now.ToString(), ex.Message);
                Logs.AddLog("Dm" + ex.Message);
            }
        }
    }
}
