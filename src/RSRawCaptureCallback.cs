using System;

namespace RENNEZO
{
    public delegate void RSRawCaptureCallback(int errorCode, IntPtr imageData, int imageWidth, int imageHeight);
}
