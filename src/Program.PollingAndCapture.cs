/*
 * Runs a timer-driven pass that follows the device manager connection and the attached scanner,
 * plus a routine that prepares and starts a capture. The poll pass closes its three sockets while
 * the device manager is down. Otherwise it reconnects if needed and sends a removal or arrival
 * message based on the attached-device count. IsArrivalSent records which message was last sent,
 * so each change is reported once. The capture routine waits briefly for an earlier capture flag
 * to clear, reports the command back and sets the finger position and display from ObjectToScan.
 * It then waits until acquisition ends, a stop is requested or m_result turns nonzero.
 */
using RealScan;
using StringLookup;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;

namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        #region PollDevice
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PollAttcahedDevice(object source, object e)
        {
            int result;
            string operationID;
            string serviceID;

            try
            {
                // Stop the timer for the length of this pass so a slow pass cannot overlap the
                // next tick. Each exit starts it again, a failed pass's too.
                PollDevice.Stop();

                // While the device manager is not running, the connection flag and all three
                // server flags are reset, so a pass that later finds it running must connect and
                // start servers again. The timer is restarted before the early return.
                if (!IsDMRunning)
                {
                    IsConnectedToDM = false;
                    close_device_recieve_event_socket();
                    close_Sample_socket();
                    close_Video_send_socket();
                    IsMainServerStarted = false;
                    IsSampleServerStarted = false;
                    IsVideoServerStarted = false;
                    PollDevice.Start();
                    return;
                }

                CheckDeviceManager();

                if (!IsConnectedToDM)
                {
                    ConnectWithDM();
                }

                // A count of zero after an arrival was sent means the device has gone. Clearing
                // IsArrivalSent lets the next attach send a fresh arrival.
                if (CurrentAttachedDev == 0 && IsArrivalSent)
                {
                    objXmlOpr.CreateRemovalRequest(RequestID);
                    SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + "removal.xml");
                    Logs.AddLog(MethodBase.GetCurrentMethod().Name + StringTable.GetString(8738));
                    IsArrivalSent = false;
                    logstocsv(DsrNumber, StringTable.GetString(8778), StringTable.GetString(8810), StringTable.GetString(8828), DateTime.Now.ToString(), StringTable.GetString(8860));
                }
                else if (CurrentAttachedDev == 1 && !IsArrivalSent && IsConnectedToDM)
                {//No need to send the duplicate Arrival message.
                    // The flag is set before InitialiseDevice runs. If that call throws, the catch
                    // leaves the flag set, so later passes skip this branch while the device stays
                    // attached.
                    IsArrivalSent = true;
                    operationID = (string)IniRW.ReadSettingFromINI(StringTable.GetString(8904), StringTable.GetString(8934));
                    serviceID = (string)IniRW.ReadSettingFromINI(StringTable.GetString(8960), StringTable.GetString(8990));

                    result = InitialiseDevice();

                    // Both 0 and -106 from InitialiseDevice count as an open device and lead to
                    // the arrival message.
                    if (result == 0 || result == -106)
                    {
                        objXmlOpr.CreateArrivalRequest(RequestID, operationID, serviceID, DeviceSerialNumber.ToString());
                        SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + "arrival.xml");
                        Logs.AddLog(MethodBase.GetCurrentMethod().Name + StringTable.GetString(9020));
                        IsArrivalSent = true;
                        logstocsv(DsrNumber, StringTable.GetString(9046), StringTable.GetString(9078), StringTable.GetString(9096), DateTime.Now.ToString(), "");
                        Console.WriteLine(StringTable.GetString(9140));
                    }
                    else
                    {
                        // IsArrivalSent was set just above, and IsConnectedToDM held for this
                        // branch, so a failed initialisation always sends a removal here. Clearing
                        // the flag lets a later pass try the arrival again.
                        if (IsArrivalSent && IsConnectedToDM)
                        {
                            objXmlOpr.CreateRemovalRequest(RequestID);
                            SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + "removal.xml");
                            Logs.AddLog(MethodBase.GetCurrentMethod().Name + StringTable.GetString(9208));
                            IsArrivalSent = false;
                            IsAquesionInProcess = false;
                        }

                        Console.WriteLine(string.Format(StringTable.GetString(9248), result));
                    }
                }

                FindAttachedDeviecs();
                // The one-second sleep happens while the timer is stopped, adding a gap before the
                // next pass can begin.
                Thread.Sleep(1000);
                PollDevice.Start();
            }
            catch (Exception ex)
            {
                // The failure goes to both the CSV log and the text log, and the timer is
                // restarted so polling continues after an exception.
                logstocsv(DsrNumber, StringTable.GetString(9354), StringTable.GetString(9394), "", DateTime.Now.ToString(), ex.Message);
                Logs.AddLog(StringTable.GetString(9406) + ex.Message);
                PollDevice.Start();
            }
        }
        #endregion

        #region Capture Request
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ProcessCaptureRequest()
        {
            try
            {
                int i = 0;

                // Waits for an earlier capture's IsStartCapture flag to clear, sleeping 500 ms per
                // pass. On the eighth pass i becomes 8, which is greater than 7, so after about 4
                // s the routine goes on anyway.
                while (IsStartCapture)
                {
                    i++;
                    Thread.Sleep(500);
                    if (i > 7)
                    {
                        break;
                    }
                }

                // With a nonzero MissingObjectCount, the SDK minimum finger count is set to 1. An
                // error code only fills m_errorMsg, and the capture still goes ahead.
                if (MissingObjectCount != 0)
                {
                    m_result = RealScan.RealScanSDK.RS_SetMinimumFinger(deviceHandle, 1);
                    if (m_result != 0)
                    {
                        RealScan.RealScanSDK.RS_GetErrString(m_result, ref m_errorMsg);
                    }
                }

                // Setting IsStartCapture marks a capture in progress, which the wait loop above
                // sees in any overlapping call.
                IsStartCapture = true;
                objXmlOpr.CreateDeviceManagerCommandResponse(SvrRequestId, StringTable.GetString(9490));
                SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + StringTable.GetString(9490) + ".xml");
                Logs.AddLog(MethodBase.GetCurrentMethod().Name + StringTable.GetString(9518));

                uint imageType = ObjectToScan;

                // ObjectToScan selects finger position, indicator and display status. For example,
                // 2 gives position 13, indicator 0 and status 23. Any value above 3 gives position
                // 10, indicator 3 and status 10. Case 0 leaves the indicator as it was.
                switch (imageType)
                {
                    case 0:
                        FingerPosition = 0;
                        SetDisplayStatus(22u);
                        break;
                    case 1:
                        FingerPosition = 14;
                        SetIndicator(0);
                        SetDisplayStatus(22u);
                        break;
                    case 2:
                        FingerPosition = 13;
                        SetIndicator(0);
                        SetDisplayStatus(23u);
                        break;
                    case 3:
                        FingerPosition = 15;
                        SetIndicator(0);
                        SetDisplayStatus(21u);
                        break;
                    default:
                        FingerPosition = 10;
                        SetIndicator(3);
                        SetDisplayStatus(10u);
                        break;
                }

                // Wait until the capture ends, is stopped or fails.
                if (CaptureSlap(ObjectToScan) == 0)
                {
                    while (!CaptureGlobals.AcquisitionEnded && !StopRequest && m_result == 0)
                    {
                        Thread.Sleep(50);
                    }
                }
                // The flag is also cleared when CaptureSlap returns nonzero, in which case the
                // wait is skipped.
                IsStartCapture = false;
            }
            catch (Exception ex)
            {
                logstocsv(DsrNumber, StringTable.GetString(9570), StringTable.GetString(9616), StringTable.GetString(9628), DateTime.Now.ToString(), ex.Message);
                Logs.AddLog(StringTable.GetString(9692) + ex.Message);
                // Any exception, whether from the SDK calls or from sending the response, hands
                // clean-up to StopAcquisationProcess after logging.
                StopAcquisationProcess();
            }
        }
        #endregion
    }
}
