/*
 * Maps a numeric slap identifier to a fixed LED mask and returns the shared capture state kept in
 * CaptureGlobals to its starting values. Both methods are static, so callers use them without an
 * instance. The mask lookup reads no state, while the reset writes only to CaptureGlobals fields.
 */
using System;

namespace RENNEZO
{
    /// <summary>
    /// Holds only static members, so an instance carries no state of its own.
    /// </summary>
    public class CaptureUtils
    {
        /// <summary>
        /// Process-wide value shared by every caller. It starts at 0 and ResetCaptureGlobals does
        /// not clear it, so it keeps whatever was last assigned.
        /// </summary>
        public static int finalQuality;

        /// <summary>
        /// Returns the LED mask that belongs to the given slap.
        /// </summary>
        /// <returns>Led Mask</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static UInt32 GetLedMaskFromSlapName(UInt32 SlapName)
        {
            // Starting at 0 means any identifier without a case also yields 0, and the default
            // branch sets the same value again.
            UInt32 ledMask = 0;

            // Identifiers 1 through 20 each select exactly one constant, and every one of those
            // constants is nonzero. Anything else, such as 0 or 21, falls to default, so a result
            // of 0 marks an identifier outside 1 to 20.
            switch (SlapName)
            {
                case 1:
                    {
                        ledMask = 0x1c0;
                        break;
                    }
                case 2:
                    {
                        ledMask = 0x2c0;
                        break;
                    }
                case 3:
                    {
                        ledMask = 0x340;
                        break;
                    }
                case 4:
                    {
                        ledMask = 0x380;
                        break;
                    }
                case 5:
                    {
                        ledMask = 0x0e;
                        break;
                    }
                case 6:
                    {
                        ledMask = 0x16;
                        break;
                    }
                case 7:
                    {
                        ledMask = 0x1a;
                        break;
                    }
                case 8:
                    {
                        ledMask = 0x1c;
                        break;
                    }
                case 9:
                    {
                        ledMask = 0xc0;
                        break;
                    }
                case 10:
                    {
                        ledMask = 0x140;
                        break;
                    }
                case 11:
                    {
                        ledMask = 0x240;
                        break;
                    }
                case 12:
                    {
                        ledMask = 0x180;
                        break;
                    }
                case 13:
                    {
                        ledMask = 0x280;
                        break;
                    }
                case 14:
                    {
                        ledMask = 0x300;
                        break;
                    }
                case 15:
                    {
                        ledMask = 0x06;
                        break;
                    }
                case 16:
                    {
                        ledMask = 0x0a;
                        break;
                    }
                case 17:
                    {
                        ledMask = 0x12;
                        break;
                    }
                case 18:
                    {
                        ledMask = 0x0c;
                        break;
                    }
                case 19:
                    {
                        ledMask = 0x14;
                        break;
                    }
                case 20:
                    {
                        ledMask = 0x18;
                        break;
                    }
                default:
                    {
                        ledMask = 0;
                        break;
                    }
            }

            // For example, slap 5 takes case 5 and returns 0x0e, while slap 25 takes default and
            // returns 0.
            return ledMask;

        }

        /// <summary>
        /// Resets the shared capture state.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ResetCaptureGlobals()
        {
            // Sets each listed CaptureGlobals field to false or 0, and fields not listed here keep
            // their values across the reset.
            CaptureGlobals.AcquisitionEnded = false;
            CaptureGlobals.FrameNumber = 0;
            CaptureGlobals.ImageContrast = 0;
            CaptureGlobals.ImageSize = 0;
            CaptureGlobals.LastDiagnosticValue = 0;
            CaptureGlobals.LastErrorCode = 0;
            // Zeroing the finger and slap selections puts them outside the mapped range, so
            // passing a cleared slap value of 0 to GetLedMaskFromSlapName yields mask 0.
            CaptureGlobals.CurrentFinger = 0;
            CaptureGlobals.Current3Slap = 0;
            CaptureGlobals.Current2Slap = 0;
            CaptureGlobals.CurrentObjectIsASlap3 = false;
            CaptureGlobals.CurrentObjectIsASlap2 = false;
            // The count is cleared along with the other counters, so a new capture starts from
            // zero rather than adding to the previous total.
            CaptureGlobals.FairCount = 0;

            return;
        }
    }
}
