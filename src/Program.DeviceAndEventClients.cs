/*
 * Detects and opens a scanner through the RealScan SDK and serves a TCP listener whose clients'
 * text is passed to AddMsg. FindAttachedDeviecs initialises the SDK when needed, runs the
 * pre-check and reports whether a device is present, tearing the SDK down and sending a removal
 * request when a counted device fails the pre-check. InitialiseDevice opens device 0 into the
 * shared deviceHandle, reads its info and builds DsrNumber, the identifier every logstocsv call
 * here passes. ListenForClients accepts connections in a loop and starts one HandleClientComm
 * thread per client. The methods share static state: is_sdk_intialised, CurrentAttachedDev,
 * deviceHandle, m_result and m_errorMsg.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.ServiceProcess;

namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        /// <summary>
        /// Returns true only when the SDK is initialised, the pre-check passes and at least one
        /// device is counted. On success CurrentAttachedDev is set to 1, so three attached scanners
        /// still leave a count of 1. Any exception gives false and leaves the flags as they were
        /// when it was thrown.
        /// </summary>
        public static bool FindAttachedDeviecs()
        {
            bool flag = false;

            try
            {
                RealScan.RSSDKInfo pInfo = new RealScan.RSSDKInfo();

                // RS_InitSDK fills CurrentAttachedDev through its ref argument. If it fails, the
                // count is reset to 0, so the next call tries initialisation again.
                if (!is_sdk_intialised || CurrentAttachedDev == 0)
                {
                    m_result = RealScan.RealScanSDK.RS_InitSDK(null, 0, ref CurrentAttachedDev);
                    if (m_result != 0)
                    {
                        RealScan.RealScanSDK.RS_GetErrString(m_result, ref m_errorMsg);
                        Logs.AddLog("RS_InitSDK Failed");
                        Console.WriteLine("RS_InitSDK Error: " + m_errorMsg);
                        logstocsv(DsrNumber, "RS_InitSDK Error", "1", "1", DateTime.Now.ToString(), m_errorMsg);
                        CurrentAttachedDev = 0;
                        RealScan.RealScanSDK.RS_ExitAllDevices();
                        return false;
                    }
                }

                is_sdk_intialised = true;

                // A failed pre-check with no counted device just returns false. With a counted
                // device it is handled as a detach: removal.xml is created and sent, the status
                // becomes DEVICE_DETACHED, and the flags and count are reset so the next call
                // re-initialises the SDK.
                if (!UserDefined_PerformPreCheck())
                {
                    if (CurrentAttachedDev <= 0)
                    {
                        return false;
                    }

                    objXmlOpr.CreateRemovalRequest(RequestID);
                    SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + "removal.xml");
                    SetDeviceStatus("DEVICE_DETACHED");
                    IsArrivalSent = false;
                    IsAquesionInProcess = false;
                    is_sdk_intialised = false;
                    CurrentAttachedDev = 0;
                    IsArrivalSent = false;
                    RealScan.RealScanSDK.RS_ExitAllDevices();
                    RealScan.RealScanSDK.RS_ExitSDK();
                    return false;
                }

                RealScan.RSDeviceInfo deviceInfo = new RealScan.RSDeviceInfo();
                RealScan.RealScanSDK.RS_GetDeviceInfo(deviceHandle, ref deviceInfo);

                m_result = RealScan.RealScanSDK.RS_GetSDKInfo(ref pInfo);
                if (m_result != 0)
                {
                    Console.WriteLine("RS_GetSDKInfo Error");
                }
                else
                {
                    Console.WriteLine("PreCheck Success");
                }

                // Builds one name per counted device, "Scanner_0" up to "Scanner_{n-1}". A count
                // of 2 gives "Scanner_0" and "Scanner_1".
                List<string> scanners = new List<string>();
                scanners.Clear();

                int nIndex = 0;
                string str;

                while (nIndex < CurrentAttachedDev)
                {
                    str = "Scanner_";
                    str = str + nIndex;
                    scanners.Add(str);

                    nIndex++;
                }

                if (CurrentAttachedDev <= 0)
                {
                    Logs.AddLog("Device not found");
                    Console.WriteLine("Device not found, please check your device connection!");
                    logstocsv(DsrNumber, "Device Not Found", "1", "1", DateTime.Now.ToString(), "");
                    CurrentAttachedDev = 0;
                    flag = false;
                }
                else
                {
                    CurrentAttachedDev = 1;
                    flag = true;
                }
            }
            catch (Exception exception)
            {
                logstocsv(DsrNumber, "Read Error", "1", "", DateTime.Now.ToString(), exception.Message);
                Logs.AddLog("doStartUp : " + exception.Message);
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// Runs on its own thread for one accepted client and reads until the peer closes the
        /// connection or a read throws. The 4096-byte buffer is reused across reads. Only the first
        /// numberOfBytesRead bytes are decoded, so a 20-byte read after a 100-byte one yields just
        /// those 20 bytes.
        /// </summary>
        private static void HandleClientComm(object client)
        {
            byte[] data = new byte[4096];

            try
            {
                while (true)
                {
                    string message;
                    int numberOfBytesRead = 0;

                    try
                    {
                        // Each thread reads the client passed in to it, not the shared
                        // ServerclientStream, which each new connection replaces.
                        numberOfBytesRead = ((System.Net.Sockets.TcpClient)client).GetStream().Read(data, 0, data.Length);
                    }
                    catch (Exception exception)
                    {
                        logstocsv(DsrNumber, "HandleClientComm Read Error", "1", "", DateTime.Now.ToString(), exception.Message);
                        return;
                    }

                    // A zero-byte read means the peer has closed its side, so the loop ends and
                    // finally closes the client.
                    if (numberOfBytesRead == 0)
                    {
                        logstocsv(DsrNumber, "0", "1", "", DateTime.Now.ToString(), "N_0 Connection Close due to 0 Bytes");
                        return;
                    }

                    // Each read is treated as one whole request. A request split across reads, or
                    // two requests in one read, reach AddMsg as they arrived.
                    message = encoder.GetString(data, 0, numberOfBytesRead);

                    logstocsv(DsrNumber, "Receive", "0", "", DateTime.Now.ToString(), message);

                    Logs.AddLog(message);

                    // Every received chunk is handed to AddMsg, whatever its content.
                    AddMsg(true, message);
                }
            }
            catch (Exception exception)
            {
                logstocsv(DsrNumber, "HandleClientComm Error", "1", "", DateTime.Now.ToString(), exception.Message);

                Logs.AddLog("HandleClientComm Error : " + exception.Message);
            }
            finally
            {
                // The connection is over: its socket is released.
                ((System.Net.Sockets.TcpClient)client).Close();
            }
        }


        /// <summary>
        /// Returns 0 on success, the SDK error code if opening the device or reading its info
        /// fails, and 100 if an exception is thrown. The device is always opened at index 0, and
        /// the handle is written to the shared deviceHandle.
        /// </summary>
        private static int InitialiseDevice()
        {
            try
            {
                UsetDefined_MainVars();

                RealScan.RSDeviceInfo deviceInfo = new RealScan.RSDeviceInfo();

                int result;

                bool bStarted;

                result = RealScan.RealScanSDK.RS_InitDevice(0, ref deviceHandle);

                if (result != 0)
                {
                    RealScan.RealScanSDK.RS_GetErrString(result, ref m_errorMsg);
                    logstocsv(DsrNumber, "Error Opening Scanner", "1", "", DateTime.Now.ToString(), "Not Possible to Open the Scanner :: " + m_errorMsg);
                    Console.WriteLine("Result of Open Device `" + result + "` Err String " + m_errorMsg);
                    return result;
                }

                Console.WriteLine("Device opening function returned " + result);

                // If preview was not marked stopped and the mode is directDraw, the view window is
                // stopped. Either way preview is then marked stopped.
                if (!m_prevStopped)
                {
                    bStarted = (_selectedPrevMode != PrevMode.directDraw);

                    if (bStarted == false)
                    {
                        RealScan.RealScanSDK.RS_StopViewWindow(deviceHandle);
                    }
                }

                m_prevStopped = true;

                // These capture settings are stored as strings and reset to these values on every
                // initialisation.
                CaptureTimeout = "0";
                ReductionLevel = "100";

                result = RealScan.RealScanSDK.RS_GetDeviceInfo(deviceHandle, ref deviceInfo);
                if (result != 0)
                {
                    RealScan.RealScanSDK.RS_GetErrString(result, ref m_errorMsg);
                    logstocsv(DsrNumber, "Error Reading Scanner Info", "1", "1",  DateTime.Now.ToString(), "Cannot Read Scanner Info :: " + m_errorMsg);
                    Console.WriteLine("Result of Read Scanner Info `" + result + "` Err String " + m_errorMsg);
                    return result;
                }

                // A failed callback registration is only written to the console. Opening still
                // counts as successful, and the method returns 0.
                result = RealScan.RealScanSDK.RS_RegisterAdvPreviewCallback(deviceHandle, advPreviewCallback);
                if (result != 0)
                {
                    RealScan.RealScanSDK.RS_GetErrString(result, ref m_errorMsg);
                    Console.WriteLine("Result of Register Preview Callback `" + result + "` Err String " + m_errorMsg);
                }

                // The ASCII device ID is parsed as a decimal integer, so "00123" becomes 123 and
                // leading zeros are lost in DsrNumber. A non-numeric ID throws. The catch then
                // returns 100, even though the device was opened and its callback registered.
                DeviceSerialNumber = Convert.ToInt32(Encoding.ASCII.GetString(deviceInfo.deviceID));

                Console.WriteLine("Serial No Read From Scanner " + DeviceSerialNumber);

                // For example, a product name "ABC" and serial 123 give DsrNumber "ABC123".
                DsrNumber = Encoding.ASCII.GetString(deviceInfo.productName) + DeviceSerialNumber;

                logstocsv(DsrNumber, "Scanner Connection Successful", "0", "1",  DateTime.Now.ToString(), "Device Serial No " + DsrNumber);

                return 0;
            }
            catch (Exception exception)
            {
                logstocsv(DsrNumber, "Error Occurred", "1", "", DateTime.Now.ToString(), exception.Message);

                Console.WriteLine("Error in Opening Scanner Device " + exception.Message);
                Logs.AddLog("Error in Opening Scanner Device : " + exception.Message);
            }
            return 100;
        }

        /// <summary>
        /// Blocks on AcceptTcpClient forever. Each connection overwrites the shared Serverclient
        /// and ServerclientStream and gets its own thread. Any exception from Start or Accept ends
        /// the loop after logging, and no further clients are accepted.
        /// </summary>
        private static void ListenForClients()
        {
            try
            {

                ServertcpListener.Start();

                while (true)
                {
                    Serverclient = ServertcpListener.AcceptTcpClient();

                    ServerclientStream = Serverclient.GetStream();

                    Thread clientThread = new System.Threading.Thread(new ParameterizedThreadStart(HandleClientComm));
                    clientThread.Start(Serverclient);

                }

            }
            catch (Exception exception)
            {
                logstocsv(DsrNumber, "Error Occurred in ListenForClients", "1", "", DateTime.Now.ToString(), exception.Message);
                Logs.AddLog("Error in ListenForClients : " + exception.Message);
            }
        }
    }
}
