using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Text;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Management;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        /// <summary>
        /// Scans DM ports from the configured DM port up to the configured own-port value and stops
        /// at the first port that accepts a TCP connection. If a connection exists and no arrival
        /// has been sent yet, it then builds and sends a connect request. Every failure is logged,
        /// and none is rethrown to the caller.
        /// </summary>
        private static void ConnectWithDM()
        {
            try
            {
                #region "Configuration"
                    // All three values come from the INI file as strings and are parsed only
                    // later, so a non-numeric port surfaces as a FormatException in the outer
                    // catch.
                    string strDmIp = (string)IniRW.ReadSettingFromINI(StringLookup.StringTable.GetString(3050), StringLookup.StringTable.GetString(3078));
                    string strDmPort = (string)IniRW.ReadSettingFromINI(StringLookup.StringTable.GetString(3102), StringLookup.StringTable.GetString(3130));
                    string strMyPort = (string)IniRW.ReadSettingFromINI(StringLookup.StringTable.GetString(3168), StringLookup.StringTable.GetString(3196));
                    Console.WriteLine(StringLookup.StringTable.GetString(3230) + AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(3254));
                    Console.WriteLine("DeviceManagerIP :: " + strDmIp);
                    Console.WriteLine("DeviceManagerPort :: " + strDmPort);
                    Console.WriteLine("MyPort :: " + strMyPort);
                    logstocsv(DsrNumber, StringLookup.StringTable.GetString(3432), StringLookup.StringTable.GetString(3450), AppDomain.CurrentDomain.BaseDirectory, DateTime.Now.ToString(), StringLookup.StringTable.GetString(3462) + strDmIp);
                    int Port = Convert.ToInt32(strDmPort);
                #endregion
                // The upper bound is re-read on each pass, and the range includes both ends. For
                // example, settings of 5000 and 5002 try 5000, 5001 and 5002, while a start above
                // the end tries no port at all.
                for (; Port <= Convert.ToInt32(strMyPort); Port++)
                {
                    try
                    {
                        // A new socket is opened only when there is no live client, so calling
                        // this method again keeps an existing connection.
                        if (client == null || !client.Connected)
                        {
                            client = new TcpClient(strDmIp, Port);
                            IsConnectedToDM = true;
                            clientStream = client.GetStream();
                            // The reader thread starts only after the shared stream is assigned,
                            // because ReceiveMsg reads from clientStream.
                            ThrdReadData = new System.Threading.Thread(new System.Threading.ThreadStart(ReceiveMsg));
                            ThrdReadData.Start();
                        }
                        if (IsConnectedToDM)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(StringLookup.StringTable.GetString(3528) + Port);
                        Console.WriteLine(StringLookup.StringTable.GetString(3594) + ex.ToString());
                        logstocsv(DsrNumber, StringLookup.StringTable.GetString(3628), StringLookup.StringTable.GetString(3660), StringLookup.StringTable.GetString(3672), DateTime.Now.ToString(), ex.ToString() + StringLookup.StringTable.GetString(3738) + Port);
                        Logs.AddErrorLog(StringLookup.StringTable.GetString(3804) + Port);
                        // Clearing the flag after a failed port lets the loop go on to the next
                        // port, and it stops the arrival block below from running.
                        IsConnectedToDM = false;
                    }
                }
                    // IsArrivalSent guards against repeating the request, and the request is sent
                    // only once a connection was made in this call or an earlier one.
                    if (!IsArrivalSent && IsConnectedToDM)
                    {
                        CreateRequiestID();
                        string DtnEvntCde = (string)IniRW.ReadSettingFromINI(StringLookup.StringTable.GetString(3870), StringLookup.StringTable.GetString(3900));
                        string Operation = (string)IniRW.ReadSettingFromINI(StringLookup.StringTable.GetString(3926), StringLookup.StringTable.GetString(3956));
                        objXmlOpr.CreateConnectRequest(RequestID, StringLookup.StringTable.GetString(3986), StringLookup.StringTable.GetString(4004));
                        SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(4022));
                        logstocsv(DsrNumber, StringLookup.StringTable.GetString(4048), StringLookup.StringTable.GetString(4080), StringLookup.StringTable.GetString(4098), DateTime.Now.ToString(), StringLookup.StringTable.GetString(4142) + DtnEvntCde + StringLookup.StringTable.GetString(4200) + Operation);
                    }
            }
            catch (Exception ex)
            {
                // CurrentIndex is shared state that is logged only to help trace which step was in
                // progress when the exception happened.
                Console.WriteLine(StringLookup.StringTable.GetString(4224) + CurrentIndex.ToString());
                Console.WriteLine(StringLookup.StringTable.GetString(4274) + ex.ToString());
                logstocsv(DsrNumber, StringLookup.StringTable.GetString(4308), StringLookup.StringTable.GetString(4340), StringLookup.StringTable.GetString(4352), DateTime.Now.ToString(), ex.ToString());
                Logs.AddErrorLog(StringLookup.StringTable.GetString(4394) + ex.ToString());
            }
        }

        /// <summary>
        /// Copies one byte per pixel from a tightly packed buffer into an 8bpp indexed bitmap.
        /// RawImage must hold at least Width*Height bytes, or Marshal.Copy throws and the error box
        /// is shown.
        /// </summary>
        public static void CopyRawImageIntoBitmap(byte[] RawImage, ref Bitmap bmpImage)
        {
            System.Drawing.Imaging.BitmapData bmpData = null;
            try
            {
                Rectangle rect = new Rectangle(0, 0, bmpImage.Width, bmpImage.Height);
                // If LockBits throws, bmpData stays null, so the finally block skips UnlockBits.
                bmpData = bmpImage.LockBits(rect,
                                               ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);

                #region "Copy Image byte[] to Bitmap object on the stride gaps "
                // Stride is each locked row's length in bytes, which can be longer than Width. For
                // example, at width 250 with a stride of 252, the padding is 2, so row r is
                // written at Scan0+r*252 and read from r*250.
                int stridePadding = bmpData.Stride - bmpImage.Width;
                if (stridePadding != 0)
                {
                    int rawIndex = 0;
                    IntPtr bmpDataIndex = bmpData.Scan0;
                    for (int iRows = 0; iRows < bmpImage.Height; iRows++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(RawImage, rawIndex, bmpDataIndex, bmpImage.Width);
                        // Advance the destination by the full stride but the source by only Width,
                        // so each row lands at its padded offset.
                        bmpDataIndex += bmpData.Stride;
                        rawIndex += bmpImage.Width;
                    }
                }
                else  //no stridepadding are there
                {
                    // With no padding, the destination rows are contiguous, so a single copy of
                    // Width*Height bytes fills the whole image.
                    System.Runtime.InteropServices.Marshal.Copy(RawImage, 0, bmpData.Scan0, bmpImage.Width * bmpImage.Height);
                }
                #endregion
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString() + StringLookup.StringTable.GetString(4468), StringLookup.StringTable.GetString(4524), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The bitmap is unlocked even when a copy throws.
                if (bmpData != null)
                {
                    bmpImage.UnlockBits(bmpData);
                }
            }
        }

        /// <summary>
        /// Builds a GUID-shaped ID, stores it in the shared RequestID and prepares a removal
        /// request with it.
        /// </summary>
        public static string CreateRequiestID()
        {
            try
            {
                // The first three GUID fields come from Random, in the ranges 1111–9998, 11–98 and
                // 10–98. For example, 1234 prints as 000004d2 and 50 prints as 0032. The last
                // eight bytes come from the cryptographic generator.
                Random gen = new Random();
                byte[] _b = new byte[8];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(_b);
                }
                Guid _id = new Guid(gen.Next(1111, 9999),
                    (short)gen.Next(11, 99),
                    (short)gen.Next(10, 99),
                    _b);

                // ConnectWithDM and check_regular later read this shared field, so it must be set
                // before either of them builds a request.
                RequestID = _id.ToString();
                objXmlOpr.CreateRemovalRequest(RequestID);

                return RequestID;
            }
            catch (Exception ex)
            {
                Logs.AddErrorLog(StringLookup.StringTable.GetString(4538) + ex.ToString());
                // On failure, RequestID keeps its previous value, and the caller receives a fixed
                // fallback string instead of it.
                return StringLookup.StringTable.GetString(4694);
            }
        }

        /// <summary>
        /// Removes up to three files from the application folder, checking each one before deleting
        /// it. An exception stops the remaining deletions and is only logged.
        /// </summary>
        public static void DeleteAllxml()
        {
            try
            {
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(4770)))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(4812));
                }
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(4854)))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(4894));
                }
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(4934)))
                {
                    File.Delete(AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(4976));
                }
            }
            catch (Exception ex)
            {
                logstocsv(DsrNumber, StringLookup.StringTable.GetString(5018), StringLookup.StringTable.GetString(5054), "", DateTime.Now.ToString(), ex.ToString());
                Logs.AddErrorLog(StringLookup.StringTable.GetString(5066) + ex.ToString());
            }
        }

        /// <summary>
        /// Returns true as soon as any USB device's description matches the expected text.
        /// Otherwise it runs teardown and returns false, so an empty device list also triggers
        /// teardown.
        /// </summary>
        public static bool check_regular()
        {
            // Exceptions from the WMI query are not caught here and go straight to the caller.
            List<USBDeviceInfo> devices = GetUSBDevices();

            foreach (USBDeviceInfo device in devices)
            {
                if (device.Description == StringLookup.StringTable.GetString(5114))
                {
                    return true;
                }
            }

            // A removal request is sent only if an arrival was sent earlier. Clearing the flag
            // afterwards keeps repeated calls from sending duplicate removals.
            if (IsArrivalSent)
            {
                objXmlOpr.CreateRemovalRequest(RequestID);
                SendToDMForVDM(false, AppDomain.CurrentDomain.BaseDirectory + StringLookup.StringTable.GetString(5158));
                IsArrivalSent = false;
                IsAquesionInProcess = false;
            }
            #region "Exit SDK here"
            // The initialised flag and the device count are reset before the SDK is shut down, so
            // other code sees the scanner as gone even if an exit call throws.
            is_sdk_intialised = false;
            CurrentAttachedDev = 0;
            RealScan.RealScanSDK.RS_ExitAllDevices();
            RealScan.RealScanSDK.RS_ExitSDK();
            #endregion
            CurrentAttachedDev = 0;
            IsAquesionInProcess = false;
            return false;
        }

        /// <summary>
        /// Runs a WMI query and wraps three string properties from each result. A missing property
        /// becomes null through the cast, while a non-string value throws InvalidCastException.
        /// </summary>
        private static List<USBDeviceInfo> GetUSBDevices()
        {
            List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringLookup.StringTable.GetString(5198)))
            using (ManagementObjectCollection collection = searcher.Get())
                foreach (ManagementObject device in collection)
                {
                    // The three property values are passed in query order, which must match the
                    // USBDeviceInfo constructor's parameter order.
                    devices.Add(new USBDeviceInfo((string)device.GetPropertyValue(StringLookup.StringTable.GetString(5254)), (string)device.GetPropertyValue(StringLookup.StringTable.GetString(5274)), (string)device.GetPropertyValue(StringLookup.StringTable.GetString(5300))));
                }
            return devices;
        }
    }
}
