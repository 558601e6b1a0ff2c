/*
 * Holds the counters, last results and slap flags of one acquisition as static fields, so every
 * thread sees the same values; none of them is synchronised except AcquisitionEnded.
 */
namespace RENNEZO
{
    /// <summary>
    /// The shared state of one acquisition; CaptureUtils.ResetCaptureGlobals clears it.
    /// </summary>
    public static class CaptureGlobals
    {
        /// <summary>
        /// Volatile, so a thread polling this flag sees another thread's write without taking a
        /// lock.
        /// </summary>
        public static volatile bool AcquisitionEnded;
        public static int FrameNumber;
        public static int ImageContrast;
        public static int ImageSize;
        public static uint LastDiagnosticValue;
        public static int LastErrorCode;
        public static uint CurrentFinger;
        public static uint Current3Slap;
        public static uint Current2Slap;
        public static bool CurrentObjectIsASlap3;
        public static bool CurrentObjectIsASlap2;
        public static int FairCount;
    }
}
