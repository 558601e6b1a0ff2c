using System;

namespace RENNEZO
{
    public delegate void afterAutoCaptureCallback(int captureResult, IntPtr imageData, int imageWidth, int imageHeight);
}
