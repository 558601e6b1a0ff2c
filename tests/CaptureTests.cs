/*
 * These tests drive the program's message loop through Program.AddMsg and check three things: what
 * a connected DmPeer receives, the static Program and CaptureGlobals state, and the files written
 * under TestSupport.Base. Each scenario body changes static state, opens scanners or starts
 * threads, so its [Fact] runs it through TestSupport.Isolated, and the body begins with
 * TestSupport.Prepare. CommandTests covers scanner commands, stop requests and stop responses,
 * quality and missing-object requests, and the files that server responses are saved to.
 * CaptureTests covers a whole capture, the finger position chosen for each capture id, the byte
 * layout SampleCapture builds, and how capture errors end a capture.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace RENNEZO.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Sends three scanner requests in a single UIDR message and expects one response for each,
        /// named after it and tagged with Program.RequestID. check_License is set because, as
        /// WithoutTheLicenceNothingIsWritten shows, nothing is written without it.
        /// </summary>
        private static void ScannerCommands()
        {
            TestSupport.Prepare();
            Program.check_License = true;
            DmPeer dm = DmPeer.Connected();

            Program.AddMsg(false, "<UIDR><SCANNER_CHECK_QUALITY_REQUEST/><SCANNER_CANCEL_REQUEST/><SCANNER_ABORT_REQUEST/></UIDR>");

            foreach (string name in new[] { "SCANNER_CHECK_QUALITY_RESPONSE", "SCANNER_CANCEL_RESPONSE", "SCANNER_ABORT_RESPONSE" })
            {
                // The response name is the assertion message, so a failure shows which of the
                // three responses never arrived.
                Assert.True(TestSupport.WaitFor(() => dm.Received.Contains("RequestID=\"" + Program.RequestID + "\" Name=\"" + name + "\"")), name);
            }
        }

        [Fact]
        public void QualityCancelAndAbortRequestsAreAnswered()
        {
            TestSupport.Isolated(ScannerCommands);
        }

        /// <summary>
        /// Runs two stops in turn: first with a scanner open and an image available, then with the
        /// devices closed.
        /// </summary>
        private static void StopRequests()
        {
            TestSupport.Prepare();
            Program.check_License = true;
            DmPeer dm = DmPeer.Connected();
            // ExtMessages, the event sent on the second stop, carries this id as its RequestID.
            Program.SvrRequestId = "stop-1";
            TestSupport.OpenScanner("scanner777.pgm");

            // The image is taken: only the stop is answered.
            Program.AddMsg(false, "<UIDR><StopRequest/></UIDR>");
            Assert.True(TestSupport.WaitFor(() => dm.Count("Name=\"StopResponse\"") == 1));
            Assert.True(Program.StopRequest);
            Assert.True(Program.SendSample);
            // The pause lets the first stop finish before the devices are closed under it.
            Thread.Sleep(1500);

            // No image can be taken: advanced contrast is on and the extended messages follow.
            RealScan.RealScanSDK.RS_ExitAllDevices();
            Program.AddMsg(false, "<UIDR><StopRequest/></UIDR>");
            Assert.True(TestSupport.WaitFor(() => dm.Received.Contains("<DeviceEventRequest RequestID=\"stop-1\" Name=\"ExtMessages\" />")));
            // Count checks that the second stop sends the ExtMessages event exactly once.
            Assert.Equal(1, dm.Count("ExtMessages"));
        }

        [Fact]
        public void AStopRequestTakesTheImageAndAnswers()
        {
            TestSupport.Isolated(StopRequests);
        }

        /// <summary>
        /// Starts a manual capture (AutoCapture False) and sends a StopResponse while frames are
        /// flowing. The reply carries cap-2, the ID from FaceCaptureRequest, and the capture must
        /// really stop.
        /// </summary>
        private static void StopResponseDuringCapture()
        {
            TestSupport.Prepare();
            Program.check_License = true;
            DmPeer dm = DmPeer.Connected();
            TestSupport.OpenScanner("scanner778.pgm");
            Program.AddMsg(false, "<UIDR><FaceCaptureRequest ID=\"cap-2\"/><CaptureRequest id=\"EyeLeft\" AutoCapture=\"False\"/></UIDR>");
            // Waiting for at least one counted frame makes sure the StopResponse arrives
            // mid-capture.
            Assert.True(TestSupport.WaitFor(() => Program.IsStartCapture && CaptureGlobals.FrameNumber > 0));

            Program.AddMsg(false, "<UIDR><StopResponse/></UIDR>");

            Assert.True(TestSupport.WaitFor(() => dm.Received.Contains("RequestID=\"cap-2\" Name=\"StopResponse\"")));
            Assert.True(TestSupport.WaitFor(() => !Program.IsStartCapture));
            // The frame count is read after the capture flag clears. If acquisition were still
            // running, the count would move during the 300 ms pause.
            int frames = CaptureGlobals.FrameNumber;
            Thread.Sleep(300);
            Assert.Equal(frames, CaptureGlobals.FrameNumber);
        }

        [Fact]
        public void AStopResponseAbortsTheCaptureAndEndsTheWait()
        {
            TestSupport.Isolated(StopResponseDuringCapture);
        }

        /// <summary>
        /// Capture and streaming start flagged on. The ExtQualityRequest must turn both off, and
        /// every MissingObject id must be recorded in order; an unknown id still counts and is
        /// stored as 0.
        /// </summary>
        private static void QualityAndMissingObjects()
        {
            TestSupport.Prepare();
            Program.IsStartCapture = true;
            Program.isstreamingon = 1;

            Program.AddMsg(false, "<UIDR><MissingObject id=\"EyeRight\"/><MissingObject id=\"NoSuchId\"/><MissingObject id=\"LeftThumb\"/><MissingObject id=\"FinalRound\"/><ExtQualityRequest id=\"q-9\"/></UIDR>");

            // ExtQualityRequest is the last element, so once its id shows in responceid the
            // MissingObject entries before it are expected to be stored.
            Assert.True(TestSupport.WaitFor(() => Program.responceid == "q-9"));
            Assert.False(Program.IsStartCapture);
            Assert.Equal(0, Program.isstreamingon);
            Assert.Equal(4u, Program.MissingObjectCount);
            // EyeRight, NoSuchId, LeftThumb and FinalRound give 2, 0, 6 and 14, and
            // MissingObjectCount is 4.
            Assert.Equal(new uint[] { 2, 0, 6, 14 }, Program.MissingObject.Take(4));
        }

        [Fact]
        public void QualityRequestsAndMissingObjectsSetTheirState()
        {
            TestSupport.Isolated(QualityAndMissingObjects);
        }

        /// <summary>
        /// Each response tag must be saved to its own file, and a second message with the same tag
        /// must leave the first one's text in place.
        /// </summary>
        private static void ServerResponses()
        {
            TestSupport.Prepare();
            foreach (string pair in new[] { "encodingcaptureresponse:SvrResposnse.xml", "processinitialencodingresponse:ProcessResponse.xml", "arrivalnotifyresponse:ArrivalResponse.xml" })
            {
                string tag = pair.Split(':')[0];
                string file = TestSupport.Base + pair.Split(':')[1];
                // Deleting the file first keeps a copy left from an earlier run from passing the
                // check.
                TestSupport.Delete(file);

                Program.AddMsg(false, "<" + tag + " n=\"1\"/>");
                // Messages are read one at a time: the reader is shared.
                Thread.Sleep(300);
                Program.AddMsg(false, "<" + tag + " n=\"2\"/>");

                // Trim makes the comparison ignore whitespace around the saved element.
                Assert.Equal("<" + tag + " n=\"1\"/>", File.ReadAllText(file).Trim());
            }
        }

        [Fact]
        public void ServerResponsesGoToTheirFileOnce()
        {
            TestSupport.Isolated(ServerResponses);
        }
    }

    public class CaptureTests
    {
        /// <summary>
        /// The FaceCaptureRequest ID becomes the RequestID of the answer. FingerPositions replaces
        /// RightThumb with other ids to choose other objects.
        /// </summary>
        private const string CaptureRight = "<UIDR><FaceCaptureRequest ID=\"cap-1\"/><CaptureRequest id=\"RightThumb\" AutoCapture=\"True\"/></UIDR>";

        /// <summary>
        /// Runs an automatic capture while an event-client quality request and a DM cancel arrive.
        /// All three must be handled, and the sample must be a 46-byte header followed by the
        /// image's pixels.
        /// </summary>
        private static void Capture()
        {
            TestSupport.Prepare();
            Program.check_License = true;
            DmPeer dm = DmPeer.Connected();
            string image = TestSupport.OpenScanner("scanner5150.pgm");

            Program.AddMsg(false, CaptureRight);
            // Commands from the event client and from the DM while the request is still read.
            Thread.Sleep(300);
            Program.AddMsg(true, "<UIDR><ExtQualityRequest id=\"e-1\"/></UIDR>");
            Program.AddMsg(false, "<UIDR><SCANNER_CANCEL_REQUEST/></UIDR>");

            // On success the response carries cap-1, Failed False, FailureCode 0 and an empty Data
            // element.
            Assert.True(TestSupport.WaitFor(() => dm.Received.Contains("<Response RequestID=\"cap-1\" Name=\"310\"><Return Failed=\"False\" FailureCode=\"0\" /><Data /></Response>")));
            Assert.Equal("e-1", Program.responceid);
            Assert.Contains("Name=\"SCANNER_CANCEL_RESPONSE\"", dm.Received);
            Assert.True(Program.SendSample);
            byte[] record = Program.LastFrame;
            // 46 header bytes (a 32-byte general header and a 14-byte finger header, as laid out
            // in TheSampleIsAnIsoFingerImageRecord) plus one byte for each of the 64 × 80 pixels.
            Assert.Equal(64 * 80 + 46, record.Length);
            Assert.Equal(10, record[32 + 4]);    // finger position
            Assert.Equal(100, record[32 + 7]);   // quality: grade 1
            // The first 13 bytes of the .pgm file are skipped, leaving only its pixels to compare
            // with the record's body.
            Assert.Equal(File.ReadAllBytes(image).Skip(13), record.Skip(46));
        }

        [Fact]
        public void ACaptureRequestCapturesAndAnswersWithTheSample()
        {
            TestSupport.Isolated(Capture);
        }

        /// <summary>
        /// For each capture id, checks the finger position byte at offset 36 and the device mode
        /// field m_mode. An unknown id gives position 0 and the same mode as FacePortrait.
        /// </summary>
        private static void FingerPositions()
        {
            TestSupport.Prepare();
            TestSupport.OpenScanner("scanner5151.pgm");
            // id : finger position : device mode
            foreach (string pair in new[] { "EyeLeft:14:4", "EyeRight:13:5", "LeftThumb:10:2", "FacePortrait:15:3", "NoSuchId:0:3" })
            {
                // LastFrame is cleared here and SendSample is reset at the end of each round, so
                // the wait only passes on this round's capture.
                Program.LastFrame = null;
                Program.AddMsg(false, CaptureRight.Replace("RightThumb", pair.Split(':')[0]));
                Assert.True(TestSupport.WaitFor(() => Program.SendSample && Program.LastFrame != null && !Program.IsStartCapture), pair);
                Assert.Equal(int.Parse(pair.Split(':')[1]), Program.LastFrame[36]);
                Assert.Equal(int.Parse(pair.Split(':')[2]), TestSupport.Get("m_mode"));
                Program.SendSample = false;
            }
        }

        [Fact]
        public void EachCaptureIdGivesItsFingerPosition()
        {
            TestSupport.Isolated(FingerPositions);
        }

        [Fact]
        public void TheSampleIsAnIsoFingerImageRecord()
        {
            // The arguments are six pixels, width 3, height 2, finger position 7 and quality 60.
            // The record length is 46 + 6 = 52, the finger block length is 14 + 6 = 20, and the
            // line lengths 0,3 and 0,2 are the width and height as big-endian 16-bit values.
            byte[] record = Program.SampleCapture(new byte[] { 1, 2, 3, 4, 5, 6 }, 3, 2, 7, 60);

            byte[] header = {
                (byte)'F', (byte)'I', (byte)'R', 0, (byte)'0', (byte)'1', (byte)'0', 0,
                0, 0, 0, 0, 0, 52,        // record length, six bytes
                0, 0, 0, 31, 1, 1,        // device, acquisition level, fingers, scale
                0x01, 0xF4, 0x01, 0xF4, 0x01, 0xF4, 0x01, 0xF4,   // 500 ppi, four times
                8, 0, 0, 0,               // depth, compression, reserved
                0, 0, 0, 20, 7, 1, 1, 60, 0,   // finger block length, position, views, view, quality, impression
                0, 3, 0, 2, 0 };          // line lengths, reserved
            Assert.Equal(header.Concat(new byte[] { 1, 2, 3, 4, 5, 6 }), record);
        }

        /// <summary>
        /// Checks both ways a capture can fail: a start with no scanner open, and an error code
        /// delivered to the capture callback.
        /// </summary>
        private static void CaptureFailures()
        {
            TestSupport.Prepare();
            Program.check_License = true;

            // A capture that cannot start (no scanner is open) answers a failed response.
            Program.SvrRequestId = "fail-1";
            Program.AutoCapture = true;
            // With no device open the capture never starts, and a failed response tagged fail-1 is
            // written to the CaptureResponse file.
            Program.ProcessCaptureRequest();
            Assert.False(Program.IsStartCapture);
            Assert.True(TestSupport.WaitFor(() => File.Exists(TestSupport.Base + "CaptureResponse")
                && File.ReadAllText(TestSupport.Base + "CaptureResponse").Contains("RequestID=\"fail-1\" Name=\"72\"><Return Failed=\"True\"")));

            // The one error code that is routed goes to captureProcess's failure branch, and
            // every capture error closes the devices.
            Thread.Sleep(300);
            TestSupport.OpenScanner("scanner5152.pgm");
            Program.SvrRequestId = "fail-2";
            // Calls the private callback directly with error code 62. Afterwards acquisition must
            // have ended, no sample may be flagged, and removal.xml must carry fail-2.
            TestSupport.Call("captureCallbackInt", 62, IntPtr.Zero, 0, 0);
            Assert.True(CaptureGlobals.AcquisitionEnded);
            Assert.False(Program.SendSample);
            Assert.Contains("RequestID=\"fail-2\"", File.ReadAllText(TestSupport.Base + "removal.xml"));
            RealScan.RSDeviceInfo info = new RealScan.RSDeviceInfo();
            // A nonzero return from RS_GetDeviceInfo for device 0 is taken to mean the devices
            // were closed.
            Assert.NotEqual(0, RealScan.RealScanSDK.RS_GetDeviceInfo(0, ref info));
        }

        [Fact]
        public void CaptureErrorsEndTheCaptureAndAreAnswered()
        {
            TestSupport.Isolated(CaptureFailures);
        }
    }
}
