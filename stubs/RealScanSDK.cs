// Stand-in for the RealScan fingerprint scanner SDK (a device, not rebuilt here). The scanner is a
// greyscale PGM (P5) file named by the environment variable REALSCAN_IMAGE: it is attached while the
// file exists, its pixels are the finger, and its serial number is the digits of its file name.
// Only the members that the service calls are here; error codes are this stand-in's own.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace RealScan
{
    public struct RSDeviceInfo
    {
        public byte[] deviceID;
        public byte[] productName;
    }

    public struct RSSDKInfo
    {
        public byte[] version;
    }

    public delegate void RSAdvPreviewCallback(int deviceHandle, int errorCode, IntPtr imageData, int imageWidth, int imageHeight, int quality, int status);
    public delegate void CaptureDataCallback(int deviceHandle, int errorCode, IntPtr imageData, int imageWidth, int imageHeight);
    public delegate void RSPreviewDataCallback(int deviceHandle, int errorCode, IntPtr imageData, int imageWidth, int imageHeight);

    public static class RealScanSDK
    {
        public const int RS_SUCCESS = 0;
        public const int RS_ERR_SDK_UNINITIALIZED = -100;
        public const int RS_ERR_NO_DEVICE = -101;
        public const int RS_ERR_INVALID_HANDLE = -102;
        public const int RS_ERR_DEVICE_ALREADY_OPEN = -106;
        public const int RS_ERR_CAPTURE_RUNNING = -200;
        public const int RS_ERR_IMAGE_READ = -202;
        public const string ProductName = "RealScan";
        public const int PreviewFrames = 3;
        public const int FrameIntervalMs = 100;

        private static readonly object sync = new object();
        private static bool initialised;
        private static bool opened;
        private static volatile bool capturing;
        private static RSAdvPreviewCallback previewCallback;
        private static CaptureDataCallback captureCallback;
        private static IntPtr lastImage = IntPtr.Zero;
        private static int lastImageSize;

        private static string ImagePath
        {
            get { return Environment.GetEnvironmentVariable("REALSCAN_IMAGE"); }
        }

        private static bool Attached
        {
            get { return !string.IsNullOrEmpty(ImagePath) && File.Exists(ImagePath); }
        }

        /// <summary>Reads the scanner image: a binary PGM with one byte a pixel.</summary>
        public static byte[] ReadImage(out int width, out int height)
        {
            byte[] file = File.ReadAllBytes(ImagePath);
            int pos = 0;
            string[] header = new string[4];
            for (int n = 0; n < 4; n++)
            {
                while (pos < file.Length && (char.IsWhiteSpace((char)file[pos]) || file[pos] == '#'))
                {
                    if (file[pos] == '#')
                    {
                        while (pos < file.Length && file[pos] != '\n') pos++;
                    }
                    else pos++;
                }
                int start = pos;
                while (pos < file.Length && !char.IsWhiteSpace((char)file[pos])) pos++;
                header[n] = Encoding.ASCII.GetString(file, start, pos - start);
            }
            if (header[0] != "P5" || Convert.ToInt32(header[3]) > 255)
            {
                throw new InvalidDataException("not an 8-bit binary PGM: " + ImagePath);
            }
            width = Convert.ToInt32(header[1]);
            height = Convert.ToInt32(header[2]);
            byte[] pixels = new byte[width * height];
            Array.Copy(file, pos + 1, pixels, 0, pixels.Length);
            return pixels;
        }

        public static int RS_InitSDK(string option, int param, ref int numOfDevice)
        {
            lock (sync)
            {
                initialised = true;
                numOfDevice = Attached ? 1 : 0;
                return RS_SUCCESS;
            }
        }

        public static int RS_ExitSDK()
        {
            lock (sync)
            {
                capturing = false;
                opened = false;
                initialised = false;
                return RS_SUCCESS;
            }
        }

        public static int RS_GetSDKInfo(ref RSSDKInfo sdkInfo)
        {
            if (!initialised) return RS_ERR_SDK_UNINITIALIZED;
            sdkInfo.version = Encoding.ASCII.GetBytes("1.0");
            return RS_SUCCESS;
        }

        public static int RS_InitDevice(int deviceIndex, ref int deviceHandle)
        {
            lock (sync)
            {
                if (!initialised) return RS_ERR_SDK_UNINITIALIZED;
                if (deviceIndex != 0 || !Attached) return RS_ERR_NO_DEVICE;
                if (opened) return RS_ERR_DEVICE_ALREADY_OPEN;
                opened = true;
                deviceHandle = 0;
                return RS_SUCCESS;
            }
        }

        public static int RS_ExitAllDevices()
        {
            lock (sync)
            {
                capturing = false;
                opened = false;
                return RS_SUCCESS;
            }
        }

        private static int Check(int deviceHandle)
        {
            if (!initialised) return RS_ERR_SDK_UNINITIALIZED;
            if (!opened || deviceHandle != 0) return RS_ERR_INVALID_HANDLE;
            if (!Attached) return RS_ERR_NO_DEVICE;
            return RS_SUCCESS;
        }

        public static int RS_GetDeviceInfo(int deviceHandle, ref RSDeviceInfo deviceInfo)
        {
            int result = Check(deviceHandle);
            if (result != RS_SUCCESS) return result;
            deviceInfo.deviceID = Encoding.ASCII.GetBytes(Regex.Replace(Path.GetFileName(ImagePath), "[^0-9]", ""));
            deviceInfo.productName = Encoding.ASCII.GetBytes(ProductName);
            return RS_SUCCESS;
        }

        public static int RS_StopViewWindow(int deviceHandle)
        {
            return Check(deviceHandle);
        }

        public static int RS_RemoveAllOverlay(int deviceHandle)
        {
            return Check(deviceHandle);
        }

        /// <summary>
        /// In the RealScan SDK this sets how many fingers a capture needs; this stub ignores
        /// minimumFinger and only checks the handle.
        /// </summary>
        public static int RS_SetMinimumFinger(int deviceHandle, int minimumFinger)
        {
            return Check(deviceHandle);
        }

        public static int RS_RegisterAdvPreviewCallback(int deviceHandle, RSAdvPreviewCallback callback)
        {
            int result = Check(deviceHandle);
            if (result == RS_SUCCESS) previewCallback = callback;
            return result;
        }

        public static int RS_RegisterCaptureDataCallback(int deviceHandle, CaptureDataCallback callback)
        {
            int result = Check(deviceHandle);
            if (result == RS_SUCCESS) captureCallback = callback;
            return result;
        }

        /// <summary>
        /// Starts a capture on a thread: preview frames go to the preview callback every
        /// FrameIntervalMs; with autoCapture the image goes to the capture callback after
        /// PreviewFrames frames, else the preview runs until the image is taken or the capture ends.
        /// </summary>
        public static int RS_StartCapture(int deviceHandle, bool autoCapture, int captureTimeout)
        {
            lock (sync)
            {
                int result = Check(deviceHandle);
                if (result != RS_SUCCESS) return result;
                if (capturing) return RS_ERR_CAPTURE_RUNNING;
                capturing = true;
            }
            Thread thread = new Thread(() => CaptureLoop(deviceHandle, autoCapture));
            thread.IsBackground = true;
            thread.Start();
            return RS_SUCCESS;
        }

        private static void CaptureLoop(int deviceHandle, bool autoCapture)
        {
            for (int frame = 0; capturing; frame++)
            {
                if (!Attached)
                {
                    capturing = false;
                    if (autoCapture && captureCallback != null) captureCallback(deviceHandle, RS_ERR_NO_DEVICE, IntPtr.Zero, 0, 0);
                    return;
                }
                int width, height, grade = 0;
                IntPtr data = LoadUnmanaged(out width, out height);
                RS_GetQualityScore(data, width, height, ref grade);
                if (autoCapture && frame >= PreviewFrames)
                {
                    capturing = false;
                    if (captureCallback != null) captureCallback(deviceHandle, RS_SUCCESS, data, width, height);
                    return;
                }
                if (previewCallback != null) previewCallback(deviceHandle, RS_SUCCESS, data, width, height, (6 - grade) * 20, frame == 0 ? 0 : 1);
                Thread.Sleep(FrameIntervalMs);
            }
        }

        /// <summary>Copies the image into the one unmanaged buffer that every frame shares.</summary>
        private static IntPtr LoadUnmanaged(out int width, out int height)
        {
            byte[] pixels = ReadImage(out width, out height);
            lock (sync)
            {
                if (lastImageSize != pixels.Length)
                {
                    if (lastImage != IntPtr.Zero) Marshal.FreeHGlobal(lastImage);
                    lastImage = Marshal.AllocHGlobal(pixels.Length);
                    lastImageSize = pixels.Length;
                }
                Marshal.Copy(pixels, 0, lastImage, pixels.Length);
                return lastImage;
            }
        }

        public static int RS_AbortCapture(int deviceHandle)
        {
            int result = Check(deviceHandle);
            capturing = false;
            return result;
        }

        /// <summary>Takes the image now on the sensor and ends a running capture.</summary>
        public static int RS_TakeCurrentImageData(int deviceHandle, int captureTimeout, ref IntPtr imageData, ref int imageWidth, ref int imageHeight)
        {
            int result = Check(deviceHandle);
            if (result != RS_SUCCESS) return result;
            capturing = false;
            try
            {
                imageData = LoadUnmanaged(out imageWidth, out imageHeight);
            }
            catch (IOException)
            {
                return RS_ERR_IMAGE_READ;
            }
            return RS_SUCCESS;
        }

        /// <summary>
        /// Grades an image 1 (best) to 5 from the spread of its pixels: a finger pressed well gives
        /// dark ridges on a light ground, an empty or smudged sensor a flat image.
        /// </summary>
        public static int RS_GetQualityScore(IntPtr imageData, int imageWidth, int imageHeight, ref int qualityScore)
        {
            if (imageData == IntPtr.Zero || imageWidth <= 0 || imageHeight <= 0) return RS_ERR_IMAGE_READ;
            byte[] pixels = new byte[imageWidth * imageHeight];
            Marshal.Copy(imageData, pixels, 0, pixels.Length);
            double sum = 0, squares = 0;
            foreach (byte p in pixels)
            {
                sum += p;
                squares += (double)p * p;
            }
            double mean = sum / pixels.Length;
            double deviation = Math.Sqrt(Math.Max(0, squares / pixels.Length - mean * mean));
            qualityScore = deviation >= 64 ? 1 : deviation >= 48 ? 2 : deviation >= 32 ? 3 : deviation >= 16 ? 4 : 5;
            return RS_SUCCESS;
        }

        public static int RS_GetErrString(int errorCode, ref string errorMsg)
        {
            switch (errorCode)
            {
                case RS_SUCCESS: errorMsg = "Success"; break;
                case RS_ERR_SDK_UNINITIALIZED: errorMsg = "The SDK is not initialised"; break;
                case RS_ERR_NO_DEVICE: errorMsg = "No scanner is attached"; break;
                case RS_ERR_INVALID_HANDLE: errorMsg = "The device handle is not open"; break;
                case RS_ERR_DEVICE_ALREADY_OPEN: errorMsg = "The scanner is already open"; break;
                case RS_ERR_CAPTURE_RUNNING: errorMsg = "A capture is already running"; break;
                case RS_ERR_IMAGE_READ: errorMsg = "The image cannot be read"; break;
                default: errorMsg = "Unknown error " + errorCode; break;
            }
            return RS_SUCCESS;
        }

        public static int RS_GetCaptureStatusString(int captureStatus, ref string statusMsg)
        {
            statusMsg = captureStatus == 0 ? "Place a finger" : "Finger detected";
            return RS_SUCCESS;
        }
    }
}
