/*
 * Runs as a Windows service that drives a fingerprint scanner through the RealScan SDK and keeps
 * its state in static fields shared by the SDK callbacks. A raw capture callback goes through
 * captureDataCallback to captureCallbackInt and then captureProcess, which copies the native
 * image, grades its quality, builds LastFrame with SampleCapture and updates the pending request.
 * A preview callback goes through advPreviewDataCallback to advPreviewCallbackInt, which does the
 * same for each live frame. The SendSample and SendVideo flags record whether the latest result
 * came out at the expected length. DoautoCapture starts a capture, and TestStartupAndStop runs the
 * service start and stop from a console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ServiceProcess;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Xml;
using System.Text.RegularExpressions;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using RealScan;
using System.Security.Principal;
using System.Drawing;
using System.Timers;
using System.IO;
using System.Drawing.Imaging;

namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetStdHandle(uint nStdHandle);
        public static string DsrNumber; // device SL.Number
        public static string DMIp;  // Device Managemnet IP
        public static string DMPort;  // Device Managemnet Port
        public static string RequestID;
        public static string responceid;
        public static string msgrcvd;
        public static bool StopRequest;
        public static int xcount;
        public static double LastFrameNominalFrameRate = 0.0;
        public static double LastFrameCurrentFrameRate = 0.0;
        /// <summary>
        /// int.MaxValue fits in a uint, so this starts at 2147483647.
        /// </summary>
        public static uint LastDiagnosticValue = int.MaxValue;
        public static string DeviceUri;
        public static bool IsStopped;
        public static int CurrentAttachedDev;
        public static int DeviceSerialNumber;
        public static bool IsConnectedToDM;
        public static int logscount = 0;
        private static ASCIIEncoding encoder;
        public static string PendingRequestId;
        public static string AutoCap;
        private static bool m_advancedContrast;
        public static bool IsArrivalSent = false;
        private static StreamReader FileReader;
        private static StreamWriter FileWriter;
        /// <summary>
        /// Holds the result of SampleCapture for the most recent capture or preview frame. Both
        /// paths overwrite it, so it reflects whichever ran last.
        /// </summary>
        public static byte[] LastFrame = null;
        public static int LastFrameSizeX;
        public static int LastFrameSizeY;
        public static int FrameSizeXforSingleFing;
        public static int FrameSizeYforSingleFing;
        /// <summary>
        /// Passed to SampleCapture as the finger position for every capture and preview frame.
        /// </summary>
        public static int FingerPosition = 6;
        public static bool RepeatAcquisation = false;

        public static bool AutoCapture = false;
        public static bool AcqStarted;
        public static Bitmap bmp;
        public static int CurrentIndex;
        public static bool IsConsoleStoped;
        public static bool IsMainServerStarted;
        public static bool IsSampleServerStarted;
        public static List<string> lstreqid;
        public static xmlClintOpr objXmlOpr;
        /// <summary>
        /// Holds the raw greyscale copy of the latest image. A new array of width*height bytes
        /// replaces it on each capture or accepted preview frame.
        /// </summary>
        public static byte[] CurrentFrame = null;
        public static byte[] CurrentFrameforSingleFing;     // For storing single finger frame
        public static bool IsStartCapture;  // true : that means the scanning started  false: scanning not started
        public static uint ObjToComp;    // if the device has more than one sensor (Atlas) -> 0/1
        public static uint ObjectToScan; //If the device has more than one scanner gets which scanner is to scan       -> 0/1
        /// <summary>
        /// Ten slots, written by nothing shown here.
        /// </summary>
        public static uint[] MissingObject = new uint[10]; // Only for ATLAS -> gets which scanner was not scanned in previous time 
        public static uint MissingObjectCount; // Only for ATLAS -> gets number of scanners not scanned in previous time  
        public static uint CurrentLedMask;  // Gets current led mask value
        public static bool IsDMRunning; // true : device managemnt server running
        /// <summary>
        /// Cleared by captureProcess on both its success and failure paths.
        /// </summary>
        public static bool IsAquesionInProcess;
        public static byte[] CurrentXMLData = null;
        public static int TargetRange;
        public static int Contrast;
        public static int isstreamingon = 0;
        private static System.Timers.Timer PingT;
        private static System.Timers.Timer PollDevice;
        private static System.Timers.Timer PollDM;
        private static TcpClient client;
        private static NetworkStream clientStream;
        private static int little_finger_incli;
        private static int little_finger_quality;
        private static int little_finger_size;
        private static int middle_finger_incli;
        private static int middle_finger_quality;
        private static int middle_finger_size;
        private static int ring_finger_incli;
        private static int ring_finger_quality;
        private static int ring_finger_size;
        private static ImageBERBiometricSample SampleBioSample;
        public static TcpClient Sampleclient;
        public static NetworkStream SampleclientStream;
        public static ASCIIEncoding Sampleencoder;
        public static System.Threading.Thread SamplelistenThread;
        public static string Samplemsgrcvd;
        private static ImageBERRequest SampleReq;
        private static ImageBERResponse SampleResp;
        private static ImageBERReturn Sampleret;
        public static TcpListener SampletcpListener;
        private static TcpClient Serverclient;
        private static NetworkStream ServerclientStream;
        private static ASCIIEncoding Serverencoder;
        private static IPEndPoint serverEndPoint;
        private static System.Threading.Thread ServerlistenThread;
        private static TcpListener ServertcpListener;
        private static System.Threading.Thread ThrdReadData;
        private static ImageBERBiometricSample VideoBioSample;
        public static TcpClient Videoclient;
        public static NetworkStream VideoclientStream;
        public static ASCIIEncoding Videoencoder;
        public static System.Threading.Thread VideolistenThread;
        public static string Videomsgrcvd;
        private static ImageBERRequest VideoReq;
        private static ImageBERResponse VideoResp;
        private static ImageBERReturn Videoret;
        public static TcpListener VideotcpListener;
        /// <summary>
        /// Holds the latest SDK result code. It is set by captureCallbackInt and by DoautoCapture,
        /// and it is read back there to build the error text.
        /// </summary>
        private static int m_result;
        private static int m_errorcode;
        private static int m_overlayHandle;
        private static int deviceHandle;
        private static bool m_automatic;
        private static int m_manualContrast;
        private static int m_rollDirection;
        private static int m_rollTime;
        private static int m_rollProfile;
        private static int m_mode;
        private static int m_option;
        private static bool m_contrastEnhancement;
        private static bool m_noiseReduction;
        private static int m_reductionLevel;
        private static int m_keyCode;
        private static string m_errorMsg;
        private static bool m_prevStopped;
        private static bool m_bCaptureModeSelected;
        private static int m_captureMode;
        private static int m_minCount;
        private static int m_captureDir;
        private static int m_slapType;
        private static int m_fingerCount;
        private static int m_nCustomSegWidth;
        private static int m_nCustomSegHeight;
        private static int m_nCustomCaptX;
        private static int m_nCustomCaptY;
        private static int m_nCustomCaptW;
        private static int m_nCustomCaptH;
        public static bool IsPrimaryPending = false;
        
        private static PrevMode _selectedPrevMode;

        // Function pointer declaration
        private RSPreviewDataCallback previewCallback;
        public static RSAdvPreviewCallback advPreviewCallback;
        public static CaptureDataCallback rawCaptureCallback;
        private System.Threading.Thread autoCaptureThread;
        private static bool is_sdk_intialised = false;
        /// <summary>
        /// Width, height and native pointer of the last successful capture, stored by
        /// captureProcess before the pixels are copied.
        /// </summary>
        static int capturedImageWidth;
        static int capturedImageHeight;
        static IntPtr capturedImageData;
        public static ApplicationLogging Logs;
        public static bool IsVideoServerStarted;
        public static string SvrRequestId;
        private byte[][] m_pSeqCheckTargetImages;
        private int[] m_nSeqCheckTargetWidths;
        private int[] m_nSeqCheckTargetHeights;
        private int[] m_nSeqCheckTargetSlapTypes;
        private int m_numOfTargerFingers;
        private int m_numOfTargets;
        /// <summary>
        /// Set by captureProcess when LastFrame has width*height+46 bytes. For a 100x100 image that
        /// means exactly 10046 bytes.
        /// </summary>
        public static bool SendSample = false;
        public static bool SendVideo;
        private static string CaptureTimeout;
        private static string ReductionLevel;
        /// <summary>
        /// Counts successful captures and accepted preview frames. It is incremented in
        /// captureCallbackInt and advPreviewCallbackInt.
        /// </summary>
        private static int count;
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void captureCallbackInt(int errorCode, IntPtr imageData, int imageWidth, int imageHeight)
        {
                // The code is kept in m_result before branching, so it outlasts this callback.
                m_result = errorCode;
                if (errorCode != 0)
                {
                    RealScanSDK.RS_GetErrString(errorCode, ref m_errorMsg);

                    Console.WriteLine("After autocapture Error Code : " + errorCode + " : Finger Capture- soft done" + m_errorMsg);

                    // The code is compared as text with a lookup entry. When they match,
                    // captureProcess still runs on its failure path, which files the removal
                    // request and marks the acquisition ended before the devices are closed.
                    if (errorCode.ToString() == StringLookup.StringTable.GetString(62))
                    {
                        captureProcess(errorCode, imageData, imageWidth, imageHeight);
                    }

                    // Every nonzero code reaches this line, whether or not the lookup matched, so
                    // all open devices are shut down after a failed capture.
                    RealScanSDK.RS_ExitAllDevices();
                }
                else
                {
                    // On success captureProcess builds the sample first, and only then is xcount
                    // advanced.
                    captureProcess(errorCode, imageData, imageWidth, imageHeight);

                    xcount++;
                }
        }

        /// <summary>
        /// Function (Callback function) for Raw Capture method.
        /// </summary>
        /// <param name="deviceHandle">Device handle where capture occurs. Return value of RS_Open().</param>
        /// <param name="errorCode">Result value of capture.</param>
        /// <param name="imageData">Data of captured image.</param>
        /// <param name="imageWidth">Width of captured image.</param>
        /// <param name="imageHeight">Height of captured image.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void captureDataCallback(int deviceHandle, int errorCode, IntPtr imageData, int imageWidth, int imageHeight)
        {
            // The device handle is dropped here. It shadows the static deviceHandle field, and the
            // rest of the chain works from the static state.
            captureCallbackInt(errorCode, imageData, imageWidth, imageHeight);
        }

        static int size;
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static void set_size(int finger) {
            if(finger==0)
            {
                size = 600139;
            }
            else if (finger == 1)
            {
                size = 202639;
            }
            else {
                size = 0; 
            }
        }
        /// <summary>
        /// Function (Callback function) for adv_preview.
        /// </summary>
        /// <param name="deviceHandle">Device handle where capture occurs. Return value of RS_Open ().</param>
        /// <param name="errorCode">Result value of capture.</param>
        /// <param name="imageData">Data of captured image.</param>
        /// <param name="imageWidth">Width of captured image.</param>
        /// <param name="imageHeight">Height of captured image.</param>
        /// <param name="quality">Quality decision of captured image.</param>
        /// <param name="status">Real time status of finger being captured.</param>
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void advPreviewDataCallback(int deviceHandle, int errorCode, IntPtr imageData, int imageWidth, int imageHeight, int quality, int status)
        {
            // Copy previewing image data
            // The frame is sized as one byte per pixel, width*height, so the SDK preview buffer is
            // assumed to be 8-bit greyscale.
            byte[] frame = new byte[imageWidth * imageHeight];
            // The pixels are copied into a managed array here. The handler after this works on
            // that array and not on the SDK pointer. If width or height is 0, the array is empty
            // and nothing is copied.
            Marshal.Copy(imageData, frame, 0, imageWidth * imageHeight);
            advPreviewCallbackInt(errorCode, frame, imageWidth, imageHeight, quality, status);
            
        }
        #region DoCapture
        //*****************************************************************************************
        /// <summary>
        /// Realscan SDK - RS_StartCapture ()
        /// Starts capture on the opened device
        /// </summary>
        /// 
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void DoautoCapture()
        {
            // A zero result means capture started, and the image arrives later through the capture
            // callback chain. Only a nonzero result falls through to the cleanup below.
            m_result = RealScanSDK.RS_StartCapture(deviceHandle, AutoCapture, 0);
            if (m_result == 0)
            {
                return;
            }

            // The pending request is updated with the failure flag set to true, while
            // captureProcess passes false on success.
            objXmlOpr.UpdateResponse(PendingRequestId, StringLookup.StringTable.GetString(72), true);
            m_advancedContrast = false;
            // The devices are closed before the error text is looked up. This still works because
            // m_result keeps the start code.
            RealScanSDK.RS_ExitAllDevices();
            // A one-second pause follows closing the devices, before logging and console output.
            System.Threading.Thread.Sleep(1000);
            Logs.AddLog(MethodBase.GetCurrentMethod().Name + StringLookup.StringTable.GetString(106));
            RealScanSDK.RS_GetErrString(m_result, ref m_errorMsg);
            Console.WriteLine(StringLookup.StringTable.GetString(162) + m_errorMsg);
        }

        //*****************************************************************************************

        //*****************************************************************************************
        // Finger Capture done and proccess it
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void captureProcess(int captureResult, IntPtr imagedata, int imagewidth, int imageheight)
        {
            // A failed capture does not build a sample. It files a removal request for
            // SvrRequestId, not PendingRequestId, then marks the acquisition finished and returns.
            if (captureResult != 0)
            {
                RealScanSDK.RS_GetErrString(captureResult, ref m_errorMsg);
                objXmlOpr.CreateRemovalRequest(SvrRequestId);
                Logs.AddLog(MethodBase.GetCurrentMethod().Name + StringLookup.StringTable.GetString(462));

                IsAquesionInProcess = false;
                CaptureGlobals.AcquisitionEnded = true;

                return;
            }

            m_advancedContrast = false;

            capturedImageData = imagedata;
            capturedImageWidth = imagewidth;
            capturedImageHeight = imageheight;

            // SendVideo is cleared, so a preview frame that set it earlier does not stay flagged
            // once a final capture exists.
            SendVideo = false;
            CurrentFrame = new byte[capturedImageWidth * capturedImageHeight];

            int quality = 0;

            // Only width*height bytes are copied, one byte per pixel, matching the array sized
            // just above.
            Marshal.Copy(capturedImageData, CurrentFrame, 0, capturedImageWidth * capturedImageHeight);

            // The SDK writes a grade into quality, and the switch below turns it into a
            // percentage before it is passed on as the sample quality. Grade 1 maps to 100, grade
            // 5 to 20, and each step in between lowers it by 20.
            RealScanSDK.RS_GetQualityScore(capturedImageData, capturedImageWidth, capturedImageHeight, ref quality);

            // A grade outside 1 to 5 falls through the switch unchanged. For example, a 0 from the
            // SDK is passed to SampleCapture as 0.
            switch (quality)
            {
                case 1:
                    quality = 100;
                    break;
                case 2:
                    quality = 80;
                    break;
                case 3:
                    quality = 60;
                    break;
                case 4:
                    quality = 40;
                    break;
                case 5:
                    quality = 20;
                    break;
            }

            LastFrame = SampleCapture(CurrentFrame, capturedImageWidth, capturedImageHeight, FingerPosition, quality);

            // The flag depends only on the length of SampleCapture's result. For a 400x500 image,
            // SendSample is true only when LastFrame holds 200046 bytes.
            if (LastFrame.Length == (capturedImageWidth * capturedImageHeight) + 46)
            {
                SendSample = true;
            }
            else
            {
                SendSample = false;
            }

            // A CSV log row is written with the device number and the current local time, and the
            // request is then updated as successful.
            logstocsv(DsrNumber, StringLookup.StringTable.GetString(196), StringLookup.StringTable.GetString(222), StringLookup.StringTable.GetString(240), DateTime.Now.ToString(), "");
            objXmlOpr.UpdateResponse(PendingRequestId, StringLookup.StringTable.GetString(310), false);
            Logs.AddLog(MethodBase.GetCurrentMethod().Name + StringLookup.StringTable.GetString(344));
            Console.WriteLine("capture Success");

            // Both paths of this method finish by clearing IsAquesionInProcess and setting
            // AcquisitionEnded, so the acquisition is marked over whether capture succeeded or
            // not.
            IsAquesionInProcess = false;
            CaptureGlobals.AcquisitionEnded = true;
        }

        //*************************************************************************************************           
        #endregion DoCapture


        #region Live Video Start
        //*************************************************************************************************
        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static void advPreviewCallbackInt(int errorCode, object imageData, int imageWidth, int imageHeight, int quality, int status)
        {
                try
                {
                    string statusmsg = "";
                    // The status text is fetched on every frame, including frames that carry an
                    // error code.
                    RealScanSDK.RS_GetCaptureStatusString(status, ref statusmsg);
                    // A frame with an error code returns before the frame counter, CurrentFrame,
                    // LastFrame or SendVideo change, so those keep the last good frame's values.
                    if (errorCode != 0)
                    {
                        RealScanSDK.RS_GetErrString(errorCode, ref m_errorMsg);
                        return;
                    }

                    // Only frames without an error code are counted here.
                    CaptureGlobals.FrameNumber++;

                    CurrentFrame = new byte[imageWidth * imageHeight];

                    ((Array)imageData).CopyTo(CurrentFrame, 0);

                    // Each preview frame goes through the same SampleCapture call as a final
                    // capture, using the quality value the SDK reported with it.
                    LastFrame = SampleCapture(CurrentFrame, imageWidth, imageHeight, FingerPosition, quality);

                    // Frames at the expected length set SendVideo. Any other length clears it, for
                    // example when SampleCapture returns a shorter array.
                    if (LastFrame.Length == (imageWidth * imageHeight) + 46)//if frame is initialized with null
                    {
                        SendVideo = true;
                    }
                    else
                    {
                        SendVideo = false;
                    }

                    // xcount is only reached when the copy and SampleCapture both succeed. Any
                    // exception jumps to the empty catch, so that frame changes neither SendVideo
                    // nor xcount.
                    xcount++;

                }catch(Exception)
                {
                }
        }
        #endregion Live Video End

        #region Callbacks

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        internal void TestStartupAndStop(string[] args)
        {
            OnStart(args);
            Console.ReadLine();
            OnStopService();
        }
        #endregion Callbacks
    }
}
