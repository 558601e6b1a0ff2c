using System.Runtime.InteropServices;

namespace RENNEZO
{
    /// <summary>
    /// The 46-byte header of an ISO/IEC 19794-4 finger image record: the 32-byte general record
    /// header, then the 14-byte header of the one finger. Multi-byte fields are big-endian.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct FingerImageRecordHeader
    {
        public IntBigEndian FormatIdentifier;
        public IntBigEndian Version;
        // The record length takes six bytes: the two high bytes, then the four low ones.
        public ShortBigEndian RecordLengthHigh;
        public IntBigEndian RecordLength;
        public ShortBigEndian CaptureDeviceId;
        public ShortBigEndian ImageAcquisitionLevel;
        public byte NumberOfFingers;
        public byte ScaleUnits;
        public ShortBigEndian HorizontalScanResolution;
        public ShortBigEndian VerticalScanResolution;
        public ShortBigEndian HorizontalImageResolution;
        public ShortBigEndian VerticalImageResolution;
        public byte PixelDepth;
        public byte CompressionAlgorithm;
        public ShortBigEndian Reserved;
        public IntBigEndian FingerDataLength;
        public byte FingerPosition;
        public byte CountOfViews;
        public byte ViewNumber;
        public byte FingerQuality;
        public byte ImpressionType;
        public ShortBigEndian HorizontalLineLength;
        public ShortBigEndian VerticalLineLength;
        public byte FingerReserved;
    }
}
