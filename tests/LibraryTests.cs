/*
 * These tests check helpers that are used apart from the message loop. They cover the XML response
 * writer and its licence gate, the CSV device log and the application logs with their size limits,
 * and the GBMSAPI_Util tables and image cutting. They also cover the LED masks from CaptureUtils
 * and the copying of raw pixels into an 8-bit bitmap. Only the application-log append test goes
 * through TestSupport.Isolated; the rest call the code directly.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using Xunit;

namespace RENNEZO.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts with the licence on and none
    /// of the three response files present.
    /// </summary>
    public class XmlWriterTests : IDisposable
    {
        public XmlWriterTests()
        {
            Program.check_License = true;
            foreach (string name in new[] { "CaptureResponse", "ErrorResponse.xml", "DeviceStatus.xml" })
            {
                TestSupport.Delete(TestSupport.Base + name);
            }
        }

        public void Dispose()
        {
            // Turns the licence flag back off, so it does not stay on in the static state once the
            // test ends.
            Program.check_License = false;
        }

        /// <summary>
        /// Loads a written response and returns its Return element; the parent Response element
        /// carries the RequestID.
        /// </summary>
        private static XmlElement Return(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(TestSupport.Base + file);
            return (XmlElement)doc.SelectSingleNode("/UIDR/Response/Return");
        }

        [Fact]
        public void UpdateResponseWritesTheCaptureAnswerWithDataOnlyOnSuccess()
        {
            new xmlClintOpr().UpdateResponse("id-1", "capture", false);
            XmlElement ret = Return("CaptureResponse");
            Assert.Equal("id-1", ((XmlElement)ret.ParentNode).GetAttribute("RequestID"));
            Assert.Equal("False", ret.GetAttribute("Failed"));
            // A successful capture answer also carries a Data element.
            Assert.NotNull(ret.ParentNode.SelectSingleNode("Data"));

            // The second call rewrites the same file. A failed answer has no Data element.
            new xmlClintOpr().UpdateResponse("id-2", "capture", true);
            ret = Return("CaptureResponse");
            Assert.Equal("True", ret.GetAttribute("Failed"));
            Assert.Null(ret.ParentNode.SelectSingleNode("Data"));
        }

        [Fact]
        public void ErrorAndDetachedResponsesGoToTheirFiles()
        {
            // The failure code is passed as the enum member's name and written unchanged into
            // FailureCode.
            new xmlClintOpr().WriteErrorResponse("id-3", ErrorCode.ENCODE_SERVICE_EXCEPTION.ToString(), true);
            new xmlClintOpr().WriteDeviceDetachedResponse("id-4");
            Assert.Equal("ENCODE_SERVICE_EXCEPTION", Return("ErrorResponse.xml").GetAttribute("FailureCode"));
            Assert.Equal("id-4", ((XmlElement)Return("DeviceStatus.xml").ParentNode).GetAttribute("RequestID"));
        }

        [Fact]
        public void WithoutTheLicenceNothingIsWritten()
        {
            // The constructor turned the licence on, so this test turns it off itself before
            // writing.
            Program.check_License = false;
            new xmlClintOpr().UpdateResponse("id-5", "capture", false);
            new xmlClintOpr().WriteErrorResponse("id-5", "34", true);
            new xmlClintOpr().WriteDeviceDetachedResponse("id-5");
            Assert.False(File.Exists(TestSupport.Base + "CaptureResponse"));
            Assert.False(File.Exists(TestSupport.Base + "ErrorResponse.xml"));
            Assert.False(File.Exists(TestSupport.Base + "DeviceStatus.xml"));
        }
    }

    public class LogTests
    {
        private static readonly string LogDir = Path.Combine(TestSupport.Base, "Output", "Logs");

        /// <summary>
        /// Each call appends one comma-joined row. A log that has reached 100000 bytes is moved to
        /// Devicelog_old.csv before the new row starts a fresh file.
        /// </summary>
        [Fact]
        public void LogstocsvAppendsARowAndMovesAFullLogAside()
        {
            string log = Path.Combine(LogDir, "Devicelog.csv");
            string old = Path.Combine(LogDir, "Devicelog_old.csv");
            TestSupport.Delete(log);
            TestSupport.Delete(old);

            Program.logstocsv("dev", "op", "ok", "fb", "now", "extra");
            Program.logstocsv("dev", "op2", "ok", "fb", "now", "extra");
            Assert.Equal(new[] { "dev,op,ok,fb,now,extra", "dev,op2,ok,fb,now,extra" }, File.ReadAllLines(log));

            File.WriteAllText(log, new string('x', 100000));
            Program.logstocsv("dev", "op3", "ok", "fb", "now", "extra");
            // The moved file keeps exactly the oversized content, so the log is renamed, not cut
            // down.
            Assert.Equal(100000, new FileInfo(old).Length);
            Assert.Equal(new[] { "dev,op3,ok,fb,now,extra" }, File.ReadAllLines(log));
        }

        [Fact]
        public void ApplicationLoggingAppendsAndStartsAnOversizedFileEmpty()
        {
            // Its writers stay open, so it runs in a domain that takes them with it.
            TestSupport.Isolated(AppendAndTrim);
        }

        /// <summary>
        /// Passes as long as neither call throws, because entries that cannot be written are
        /// dropped.
        /// </summary>
        [Fact]
        public void AnEntryThatCannotBeWrittenIsDropped()
        {
            // Folders in the place of the two files: the writers can be neither made nor opened.
            string[] files = { Path.Combine(TestSupport.Base, "logs", "error.log"), Path.Combine(TestSupport.Base, "logs", "log.log") };
            foreach (string file in files)
            {
                TestSupport.Delete(file);
                Directory.CreateDirectory(file);
            }
            try
            {
                ApplicationLogging logging = new ApplicationLogging();
                logging.AddErrorLog("an error");
                logging.AddLog("an entry");
            }
            finally
            {
                // Removing the folders lets later tests create the real log files.
                foreach (string file in files)
                {
                    Directory.Delete(file);
                }
            }
        }

        /// <summary>
        /// An error.log of 1000001 bytes must be started empty, while a small log.log keeps its
        /// content and has the new entry appended.
        /// </summary>
        private static void AppendAndTrim()
        {
            string logs = Path.Combine(TestSupport.Base, "logs");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "error.log"), new string('e', 1000001));
            File.WriteAllText(Path.Combine(logs, "log.log"), "kept\n");

            ApplicationLogging logging = new ApplicationLogging();
            logging.AddLog("first entry");
            logging.AddErrorLog("first error");

            string[] lines = File.ReadAllLines(Path.Combine(logs, "log.log"));
            Assert.Equal("kept", lines[0]);
            // The new entry sits on the third line with three spaces in front; the second line is
            // not checked.
            Assert.Equal("   first entry", lines[2]);
            string error = File.ReadAllText(Path.Combine(logs, "error.log"));
            // The absence of the old filler shows the oversized file was emptied, not appended to.
            Assert.DoesNotContain("eee", error);
            Assert.Contains("first error", error);
        }
    }

    public class DeviceUtilTests
    {
        [Fact]
        public void DeviceNamesAndObjectNamesRoundTrip()
        {
            // Every member of both enums must map to a name and back to the same id.
            foreach (GBMSAPI_GIO id in Enum.GetValues(typeof(GBMSAPI_GIO)))
            {
                string name = GBMSAPI_Util.GBMSAPI_GetDevNameFromDevID((byte)id);
                Assert.Equal((byte)id, GBMSAPI_Util.GBMSAPI_GetDevIDFromDevName(name));
            }
            foreach (GBMSAPI_OBJECT_TO_SCAN id in Enum.GetValues(typeof(GBMSAPI_OBJECT_TO_SCAN)))
            {
                string name = GBMSAPI_Util.GetObjectToScanNameFromID((uint)id);
                Assert.Equal((uint)id, GBMSAPI_Util.GetObjectToScanIDFromName(name));
            }
        }

        [Fact]
        public void UnknownNamesAndIdsGiveNothing()
        {
            Assert.Equal(0, GBMSAPI_Util.GBMSAPI_GetDevIDFromDevName("no such device"));
            // The overload that takes a number also gives 0 for an unknown value.
            Assert.Equal(0, GBMSAPI_Util.GBMSAPI_GetDevIDFromDevName(42));
            Assert.Null(GBMSAPI_Util.GBMSAPI_GetDevNameFromDevID(0));
            Assert.Equal(0u, GBMSAPI_Util.GetObjectToScanIDFromName(null));
            Assert.Null(GBMSAPI_Util.GetObjectToScanNameFromID(0));
        }

        [Fact]
        public void ErrorCodesHaveTheirText()
        {
            Assert.Equal("NO DEVICE APPEARS TO BE OPEN", GBMSAPI_Util.GBMSAPI_GetErrorStringFromCode(GBMSAPI.GBMSAPI_ERROR_NO_DEV_OPEN));
            // An unknown code gives an empty string, not null.
            Assert.Equal("", GBMSAPI_Util.GBMSAPI_GetErrorStringFromCode(-12345));
        }

        [Fact]
        public void CutImageRoundsTheWidthToFourAndStopsAtTheEdges()
        {
            // frame[i] = i, so each pixel's value is row × 10 + column, which makes the expected
            // bytes easy to read.
            byte[] frame = new byte[10 * 6];
            for (int i = 0; i < frame.Length; i++) frame[i] = (byte)i;

            // A width of 6 becomes 4: columns 1 to 4 of rows 2 and 3.
            Assert.Equal(new byte[] { 21, 22, 23, 24, 31, 32, 33, 34 }, GBMSAPI_Util.CutImage(frame, 10, 6, 1, 2, 6, 2));

            // Past the right or the bottom edge the rows keep their place and the rest stays zero.
            Assert.Equal(new byte[] { 48, 49, 0, 0, 58, 59, 0, 0, 0, 0, 0, 0 }, GBMSAPI_Util.CutImage(frame, 10, 6, 8, 4, 4, 3));
        }

        /// <summary>
        /// Slap ids 0 and 21 fall outside the mapped set and give a mask of 0.
        /// </summary>
        [Theory]
        [InlineData(1u, 0x1c0u)]
        [InlineData(7u, 0x1au)]
        [InlineData(11u, 0x240u)]
        [InlineData(17u, 0x12u)]
        [InlineData(0u, 0u)]
        [InlineData(21u, 0u)]
        public void SlapNamesGiveTheirLedMask(uint slap, uint mask)
        {
            Assert.Equal(mask, CaptureUtils.GetLedMaskFromSlapName(slap));
        }
    }

    public class BitmapCopyTests
    {
        /// <summary>
        /// Bitmap rows are padded to a multiple of four bytes, so each raw row must land at its own
        /// stride offset and never run on into the padding.
        /// </summary>
        [Theory]
        [InlineData(250, 3)]   // a stride of 252: two padding bytes a row
        [InlineData(8, 3)]     // no padding
        public void RawImageRowsLandInTheBitmap(int width, int height)
        {
            byte[] raw = new byte[width * height];
            // Multiplying by 7 gives neighbouring rows different bytes, so a row copied to the
            // wrong place shows up.
            for (int i = 0; i < raw.Length; i++) raw[i] = (byte)(i * 7);
            Bitmap bmp = new Bitmap(width, height, PixelFormat.Format8bppIndexed);

            Program.CopyRawImageIntoBitmap(raw, ref bmp);

            BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);
            byte[] row = new byte[width];
            for (int y = 0; y < height; y++)
            {
                // Each row is read at Scan0 plus y times the stride, which skips the padding
                // bytes.
                Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, width);
                Assert.Equal(new ArraySegment<byte>(raw, y * width, width), new ArraySegment<byte>(row));
            }
            bmp.UnlockBits(data);
        }
    }
}
