/*
 * Turns XML messages into actions on a capture device and sends XML replies back.
 * ReadXmlFromServer reads a message from a file, checks each element, sets the capture state, has
 * objXmlOpr build replies, and sends them through SendToDMForVDM. When a CaptureRequest names a
 * target, it then runs ProcessCaptureRequest. ReceiveMsg reads raw bytes from clientStream,
 * decodes them, logs them and passes each chunk to AddMsg until the stream ends. Both methods are
 * static, so the flags, lstreqid, MissingObject and CurrentXMLData they touch are shared by every
 * call and every thread.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Threading;
using System.Xml;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace RENNEZO
{
    public partial class Program : ServiceBase
    {
        /// <summary>
        /// Takes an object whose ToString gives a file path, reads every element of that file in
        /// order and acts on the elements it knows. Unknown elements are skipped. Every field it
        /// sets is static and shared, so two calls running at once can overwrite each other's flags
        /// and request IDs. Any exception ends the call in the catch, which logs it and calls
        /// ResetAfterError.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReadXmlFromServer(Object path)
        {
            // Becomes true only when a CaptureRequest element carries an id attribute. It gates
            // the capture step after parsing, so that step runs once per message, not once per
            // element.
            bool acqreq = false;
            Thread acqthr;
            // Each call has a reader and an attribute index of its own, as messages can be read
            // at the same time.
            XmlTextReader XmlReader = null;
            int CurrentIndex;

            try
            {
                String strVT = path.ToString();

                // The argument is the path of the file, not raw XML text. The file is read at
                // once, so that the next message can be written to it while this one is handled.
                XmlReader = new XmlTextReader(new StringReader(File.ReadAllText(strVT)));
                // With no resolver, DTDs and external entities named in the message are not
                // fetched from disk or network.
                XmlReader.XmlResolver = null;
                // Read visits every node, including text and end tags. Only Element nodes are
                // acted on, and their attributes are reached through MoveToAttribute.
                while (XmlReader.Read())
                {
                    if (XmlReader.NodeType == XmlNodeType.Element)
                    {
                        // Each reply pairs a response name passed to CreateDeviceResponse with a
                        // sent file of the same name plus .xml in the base directory. Renaming one
                        // without the other sends a different file.
                        if (XmlReader.Name.CompareTo("SCANNER_CHECK_QUALITY_REQUEST") == 0)
                        {
                            // These scanner replies use RequestID, while the stop replies further
                            // down use SvrRequestId.
                            objXmlOpr.CreateDeviceResponse(RequestID, "SCANNER_CHECK_QUALITY_RESPONSE");
                            SendToDMForVDM(true, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "SCANNER_CHECK_QUALITY_RESPONSE.xml"));
                        }

                        if (XmlReader.Name.CompareTo("SCANNER_CANCEL_REQUEST") == 0)
                        {
                            objXmlOpr.CreateDeviceResponse(RequestID, "SCANNER_CANCEL_RESPONSE");
                            SendToDMForVDM(false, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "SCANNER_CANCEL_RESPONSE.xml"));
                        }

                        // The device info request is recognised but gets no reply.
                        if (XmlReader.Name.CompareTo("SCANNER_DEVICE_INFO_REQUEST") == 0)
                        {
                            ;
                        }

                        if (XmlReader.Name.CompareTo("SCANNER_ABORT_REQUEST") == 0)
                        {
                            objXmlOpr.CreateDeviceResponse(RequestID, "SCANNER_ABORT_RESPONSE");
                            SendToDMForVDM(false, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "SCANNER_ABORT_RESPONSE.xml"));
                        }

                        // Every attribute named ID, in upper case unlike the id checked below, is
                        // added to lstreqid. The list keeps growing across messages until the
                        // capture step clears it.
                        if (XmlReader.Name.CompareTo("FaceCaptureRequest") == 0)
                        {
                            if (XmlReader.HasAttributes)
                            {
                                for (int i = 0; i < XmlReader.AttributeCount; i++)
                                {
                                    // MoveToAttribute leaves the reader on an attribute, so from
                                    // here Name gives the attribute's name. The element's own name
                                    // is not seen again until Read moves on.
                                    XmlReader.MoveToAttribute(i);
                                    if (XmlReader.Name.CompareTo("ID") == 0)
                                    {
                                        SvrRequestId = XmlReader.Value;
                                        lstreqid.Add(SvrRequestId);
                                    }
                                }
                            }
                        }

                        if (XmlReader.Name.CompareTo("CaptureRequest") == 0)
                        {
                            // A new CaptureRequest clears StopRequest and restarts the
                            // missing-object count, so MissingObject entries from this message are
                            // written from index 0.
                            StopRequest = false;
                            MissingObjectCount = 0;
                            if (XmlReader.HasAttributes)
                            {
                                // CurrentIndex is this call's own, so a message read at the same
                                // time cannot move this loop on.
                                for (CurrentIndex = 0; CurrentIndex < XmlReader.AttributeCount; CurrentIndex++)
                                {
                                    XmlReader.MoveToAttribute(CurrentIndex);
                                    if (XmlReader.Name.CompareTo("id") == 0)
                                    {
                                        // These flags are set before the value is checked, so even
                                        // an unknown id starts the capture step after parsing.
                                        AcqStarted = true;
                                        IsAquesionInProcess = true;
                                        acqreq = true;
                                        // ObjectToScan codes 1 to 14 match the codes the
                                        // MissingObject branch stores for the same names. For
                                        // example, id="FourFingersLeft" calls SetDeviceMode(2) and
                                        // sets ObjectToScan to 5, and a MissingObject with that id
                                        // stores 5.
                                        if (XmlReader.Value == "EyeLeft") // 4
                                        {
                                            SetDeviceMode(4);
                                            ObjectToScan = 1;
                                        }
                                        else if (XmlReader.Value == "EyeRight") // 5
                                        {
                                            SetDeviceMode(5);
                                            ObjectToScan = 2;

                                        }
                                        else if (XmlReader.Value == "FacePortrait") // 3
                                        {
                                            SetDeviceMode(3);
                                            ObjectToScan = 3;
                                        }
                                        else if (XmlReader.Value == "FourFingersRight") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 4;
                                        }
                                        else if (XmlReader.Value == "FourFingersLeft") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 5;
                                        }
                                        else if (XmlReader.Value == "LeftThumb")
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 6;
                                        }
                                        else if (XmlReader.Value == "RightThumb") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 7;
                                        }
                                        else if (XmlReader.Value == "IndexIndexLeft") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 8;
                                        }
                                        else if (XmlReader.Value == "index_LittleLeft") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 9;
                                        }
                                        else if (XmlReader.Value == "Indexknuckle_LittleLeft") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 10;
                                        }
                                        else if (XmlReader.Value == "IndexIndexRight") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 11;
                                        }
                                        else if (XmlReader.Value == "index_LittleRight") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 12;
                                        }
                                        else if (XmlReader.Value == "Indexknuckle_LittleRight") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 13;
                                        }
                                        else if (XmlReader.Value == "FinalRound") // 2
                                        {
                                            SetDeviceMode(2);
                                            ObjectToScan = 14;
                                        }
                                        else
                                        {
                                            // An unrecognised id sets ObjectToScan to 0 and does
                                            // not call SetDeviceMode, so the device mode stays as
                                            // it was.
                                            ObjectToScan = 0;
                                        }
                                        // Each id attribute blocks this call for one second and
                                        // then processes pending window messages on this thread.
                                        Thread.Sleep(1000);
                                        Application.DoEvents();
                                    }

                                    // Only the exact text True sets AutoCapture. Nothing here sets
                                    // it back to false, so an earlier true stays in place.
                                    if (XmlReader.Name.CompareTo("AutoCapture") == 0 && XmlReader.HasAttributes)
                                    {
                                        AutoCap = XmlReader.Value;
                                        if (AutoCap.CompareTo("True") == 0)
                                        {
                                            AutoCapture = true;
                                        }

                                    }

                                }
                            }


                        }

                        if (XmlReader.Name.CompareTo("CaptureResponse") == 0)
                        {
                            ;
                        }

                        if (XmlReader.Name.CompareTo("MissingObject") == 0)
                        {
                            // The bounds check keeps writes inside MissingObject. Once the count
                            // reaches its length, later MissingObject elements write nothing.
                            if (XmlReader.HasAttributes && MissingObjectCount >= 0 && MissingObjectCount < MissingObject.Length)
                            {
                                for (int i = 0; i < XmlReader.AttributeCount; i++)
                                {
                                    XmlReader.MoveToAttribute(i);
                                    // An id not in the list leaves the slot at MissingObjectCount
                                    // as it was.
                                    if (XmlReader.Name.CompareTo("id") == 0)
                                    {
                                        if (XmlReader.Value == "EyeLeft")
                                        {
                                            MissingObject[MissingObjectCount] = 1;
                                        }
                                        else if (XmlReader.Value == "EyeRight")
                                        {
                                            MissingObject[MissingObjectCount] = 2;
                                        }
                                        else if (XmlReader.Value == "FacePortrait")
                                        {
                                            MissingObject[MissingObjectCount] = 3;
                                        }
                                        else if (XmlReader.Value == "FourFingersRight")
                                        {
                                            MissingObject[MissingObjectCount] = 4;
                                        }
                                        else if (XmlReader.Value == "FourFingersLeft")
                                        {
                                            MissingObject[MissingObjectCount] = 5;
                                        }
                                        else if (XmlReader.Value == "LeftThumb")
                                        {
                                            MissingObject[MissingObjectCount] = 6;
                                        }
                                        else if (XmlReader.Value == "RightThumb")
                                        {
                                            MissingObject[MissingObjectCount] = 7;
                                        }
                                        else if (XmlReader.Value == "IndexIndexLeft")
                                        {
                                            MissingObject[MissingObjectCount] = 8;
                                        }
                                        else if (XmlReader.Value == "index_LittleLeft")
                                        {
                                            MissingObject[MissingObjectCount] = 9;
                                        }
                                        else if (XmlReader.Value == "Indexknuckle_LittleLeft")
                                        {
                                            MissingObject[MissingObjectCount] = 10;
                                        }
                                        else if (XmlReader.Value == "IndexIndexRight")
                                        {
                                            MissingObject[MissingObjectCount] = 11;
                                        }
                                        else if (XmlReader.Value == "index_LittleRight")
                                        {
                                            MissingObject[MissingObjectCount] = 12;
                                        }
                                        else if (XmlReader.Value == "Indexknuckle_LittleRight")
                                        {
                                            MissingObject[MissingObjectCount] = 13;
                                        }
                                        else if (XmlReader.Value == "FinalRound")
                                        {
                                            MissingObject[MissingObjectCount] = 14;
                                        }
                                    }
                                }
                            }
                            // The count goes up for every MissingObject element, even one with no
                            // attributes or an unknown id. For example, after a CaptureRequest,
                            // elements with id EyeRight and FinalRound give MissingObject[0]=2,
                            // MissingObject[1]=14 and a count of 2.
                            MissingObjectCount++;
                        }

                        // The flags are set before Force_Capture, so anything polling them sees the
                        // stop before the device is stopped.
                        if (XmlReader.Name.CompareTo("StopRequest") == 0)
                        {
                            SendVideo = false;
                            SendSample = true;
                            IsStopped = true;
                            StopRequest = true;
                            Force_Capture();
                            // The reply uses SvrRequestId, the last FaceCaptureRequest ID stored
                            // by any call, which may have come from an earlier message.
                            objXmlOpr.CreateDeviceResponse(SvrRequestId, "StopResponse");
                            SendToDMForVDM(true, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "StopResponse.xml"));
                            Application.DoEvents();
                            // There is a one-second pause after the stop reply and before the
                            // optional ExtMessages event, which is sent only when
                            // m_advancedContrast is true.
                            Thread.Sleep(1000);
                            if (m_advancedContrast == true)
                            {
                                objXmlOpr.CreateDeviceEventRequest(SvrRequestId, "ExtMessages", true);
                                SendToDMForVDM(true, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "ExtMessages.xml"));
                                Console.WriteLine("");
                            }
                        }

                        // A StopResponse element stops the capture through StopAcquisationProcess
                        // instead of Force_Capture. It leaves SendVideo and SendSample untouched
                        // and still sends a StopResponse reply.
                        if (XmlReader.Name.CompareTo("StopResponse") == 0)
                        {
                            IsStopped = true;
                            StopRequest = true;
                            StopAcquisationProcess();
                            objXmlOpr.CreateDeviceResponse(SvrRequestId, "StopResponse");
                            SendToDMForVDM(true, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "StopResponse.xml"));
                            IsStartCapture = false;
                        }

                        if (XmlReader.Name.CompareTo("ExtQualityRequest") == 0)
                        {
                            // Streaming is set to 0 and capture start is cleared. If several id
                            // attributes are present, the last one stays in responceid. No reply
                            // is sent in this branch.
                            isstreamingon = 0;
                            if (XmlReader.HasAttributes)
                            {
                                for (CurrentIndex = 0; CurrentIndex < XmlReader.AttributeCount; CurrentIndex++)
                                {
                                    XmlReader.MoveToAttribute(CurrentIndex);
                                    if (XmlReader.Name.CompareTo("id") == 0)
                                    {
                                        IsStartCapture = false;
                                        responceid = XmlReader.Value;
                                    }
                                }
                            }
                        }

                    }
                }
                // This close runs on the success path. The catch closes the reader when parsing
                // fails.
                XmlReader.Close();

                // These checks look for files without an extension in the base directory and do
                // not depend on what this message held. A StopRequest element alone does not
                // trigger the second send; only the file's presence does.
                if (File.Exists(String.Concat(AppDomain.CurrentDomain.BaseDirectory, "ExtQualityRequest")))
                {
                    SendToDMForVDM(false, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "ExtQualityResponse"));
                }
                if (File.Exists(String.Concat(AppDomain.CurrentDomain.BaseDirectory, "StopRequest")))
                {
                    SendToDMForVDM(false, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "StopResponse"));
                }

                if (acqreq)
                {
                    // Because of the break, the body runs at most once, and only when lstreqid has
                    // at least one entry. The entry itself is not used.
                    foreach (var lh in lstreqid)
                    {
                        IsAquesionInProcess = true;
                        // Start followed by Join runs ProcessCaptureRequest on its own thread
                        // while this call waits. The CaptureResponse check therefore runs only
                        // after it returns. An exception thrown on that thread does not reach this
                        // method's catch.
                        acqthr = new Thread(new ThreadStart(ProcessCaptureRequest));
                        acqthr.Start();
                        acqthr.Join();
                        if (File.Exists(String.Concat(AppDomain.CurrentDomain.BaseDirectory, "CaptureResponse")))
                        {
                            SendToDMForVDM(false, String.Concat(AppDomain.CurrentDomain.BaseDirectory, "CaptureResponse"));
                        }
                        break;
                    }

                    // The list is cleared whenever acqreq is true, even if it was empty. When
                    // acqreq is false, stored IDs wait for a later CaptureRequest.
                    lstreqid.Clear();
                }
                // This is reached only on success. After an exception, CurrentXMLData and lstreqid
                // keep their values.
                CurrentXMLData = null;
            }
            catch (Exception ex)
            {
                // If the exception came before the reader was made, there is none to close.
                if (XmlReader != null)
                {
                    XmlReader.Close();
                }
                // The error is logged both to the CSV log and to Logs before the shared state is
                // reset.
                logstocsv(DsrNumber, "Service1", "Listen_ReadXml", "ERROR", DateTime.Now.ToString(), ex.Message);
                Logs.AddLog("Error " + ex.Message);
                ResetAfterError();
            }
        }


        /// <summary>
        /// Reads from the server stream until a read returns 0 bytes or fails. Each chunk is handed
        /// to AddMsg on its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReceiveMsg()
        {
            // The outer try covers decoding, logging and AddMsg. An exception there ends the loop
            // without reaching client.Close and is only logged.
            try
            {
                // Each Read returns at most 4096 bytes. A message split across reads, or several
                // messages in one read, reach AddMsg as separate pieces or as one piece.
                byte[] buffer = new byte[4096];
                do
                {
                    int bytesRead = 0;
                    try
                    {
                        // Read blocks until data arrives, the stream ends or it fails. A failed
                        // read is swallowed and leaves bytesRead at 0, so it ends the loop just as
                        // a closed connection does.
                        bytesRead = clientStream.Read(buffer, 0, buffer.Length);
                        // CurrentXMLData is cleared after a read only when no debugger is
                        // attached. It is cleared again below once the chunk has been handed on.
                        if (!Debugger.IsAttached)
                        {
                            CurrentXMLData = null;
                        }
                    }
                    catch
                    {
                    }

                    // A return of 0 means the peer closed the stream, so the loop stops and the
                    // connection is closed after it.
                    if (bytesRead == 0)
                    {
                        break;
                    }
                    //message has successfully been received

                    msgrcvd = encoder.GetString(buffer, 0, bytesRead);
                    // The whole decoded text is written to the log before it is passed on.
                    Logs.AddLog(msgrcvd);
                    AddMsg(false, msgrcvd);
                    // Each chunk is followed by a 100 ms pause, so at most ten reads are handled
                    // per second.
                    Thread.Sleep(100);

                    CurrentXMLData = null;

                } while (true);
                // The DM has gone: closing the connection lets ConnectWithDM open a new one.
                client.Close();
            }
            catch (Exception ex)
            {
                // The read loop has already ended here, and no reconnect is made in this method.
                logstocsv(DsrNumber, "Service1", "Listen_ReadMsg", "ERROR", DateTime.Now.ToString(), ex.Message);
                Logs.AddLog("Error " + ex.Message);
            }
        }
    }
}
