/*
 * Builds small XML message files in the application's base directory: arrival, connect, removal
 * and user-feedback events, device and device-manager responses, and UIDR Response documents for
 * capture, error and detach results. Every public method returns without writing when
 * Program.check_License is false, then opens an XmlTextWriter on a fixed or caller-named file,
 * which replaces any earlier file of that name, writes one root element with nested children and
 * attributes, and closes it. Nesting depends only on the order of WriteStartElement and
 * WriteEndElement calls. No method returns a status; exceptions are logged through Program.Logs
 * and the writer is closed.
 */
using System;
using System.ServiceProcess;
using System.Xml;
using System.Text;
namespace RENNEZO
{
    /// <summary>
    /// Holds no fields, so the methods are independent of each other and share nothing but the
    /// files they write.
    /// </summary>
    public class xmlClintOpr
    {
        /// <summary>
        /// Value type grouping a device's identity strings, capability flags and detect-area size;
        /// assigning it copies every field.
        /// </summary>
        public struct DeviceFeatures
        {
            public string DevName;          //Device Name
            public string DevHWVer;          //Hardware Version
            public string DevFWVer;         //Firmware version       
            public string DevSrNo;        //Serial Number         
            public bool CapDetect;          //Detect capability    
            public bool CapVideo;             //internal video overlay & video frame capture capaility
            public bool CapAutoCap;             //automatic capture capability
            public bool DisAutoCap;        //Disable there own Capture for,  LM530 and others 
            public bool CapUsrFB;             //User xml feedback event capability
            public bool CapGrapicFB;         //Image User feedback event capability
            public int XSize;                    //X-size of the detect image area pixels
            public int YSize;                    //Y-size of the detect image area pixels
            public string PixResol;        //pixel resolution, e.g. "500x500 dpi"
        };       
        /// <summary>
        /// Writes arrival.xml as an ArrivalEvent root holding the request ID and serial number,
        /// with DeviceFeatures and NetworkSettings children.
        /// </summary>
        public void CreateArrivalRequest(string RequestID, string IpAdd, string Port, string DeviceSerialno)
        {
            if (Program.check_License == false) return;
            // Starts as null so the catch block closes the writer only if the file was actually
            // opened.
            XmlTextWriter xmlWrite = null;
            try
            {
                //creation  
                xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + @"arrival.xml", Encoding.UTF8);
                // No WriteStartDocument call precedes this, so the file has no XML declaration and
                // begins with the root element.
                xmlWrite.WriteStartElement("ArrivalEvent");
                xmlWrite.WriteAttributeString("RequestID", RequestID);
                xmlWrite.WriteAttributeString("DeviceSerialNo", DeviceSerialno);
                xmlWrite.WriteStartElement("DeviceFeatures");
                // Every capability attribute is the literal "True", whatever device the serial
                // number names.
                xmlWrite.WriteAttributeString("CapAutoCapture", "True");
                xmlWrite.WriteAttributeString("CapFeedback", "True");
                xmlWrite.WriteAttributeString("CapGraphicFeedback", "True");
                xmlWrite.WriteAttributeString("CapDetect", "True");
                xmlWrite.WriteAttributeString("CapVideoCapture", "True");
                xmlWrite.WriteEndElement();
                xmlWrite.WriteStartElement("NetworkSettings");
                // DHCP is always reported as "False", so IpAdd and Port are written as fixed
                // settings exactly as passed.
                xmlWrite.WriteAttributeString("DHCP", "False");
                xmlWrite.WriteAttributeString("IPAddress", IpAdd);
                xmlWrite.WriteAttributeString("Port", Port);
                xmlWrite.WriteEndElement();
                // Closes ArrivalEvent; each WriteEndElement closes the most recently opened
                // element, and an element with no content is written self-closed.
                xmlWrite.WriteEndElement();

                // Close flushes buffered output to disk and releases the file; skipping it can
                // leave the file empty or cut short.
                xmlWrite.Close();
            }
            catch (Exception ex)
            {
                // Only the message is logged; elements written before the failure may remain in a
                // partial file.
                Program.Logs.AddErrorLog("Exception in Xml CreateArrivalRequest:" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
    
/// <summary>
/// Writes connect.xml as a ConnectRequest with a ClientVersion child carrying the API and VDM
/// versions as given.
/// </summary>
public void CreateConnectRequest(string RequestID, string apiVer, string vdmVer)
        {
            if (Program.check_License == false) return;
            XmlTextWriter xmlWrite = null;
            try
            {
                xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "connect.xml", Encoding.UTF8);
                xmlWrite.WriteStartElement("ConnectRequest");
                xmlWrite.WriteAttributeString("RequestID", RequestID);
                xmlWrite.WriteStartElement("ClientVersion");
                xmlWrite.WriteAttributeString("API", apiVer);
                xmlWrite.WriteAttributeString("VDM", vdmVer);
                xmlWrite.WriteEndElement();
                xmlWrite.WriteEndElement();
                xmlWrite.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Exception in Xml CreateConnectRequest:" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
        /// <summary>
        /// The file name is ResponeseName plus ".xml", so a name like "Reset" gives Reset.xml
        /// holding an empty DeviceManagerCommandResult with only RequestID.
        /// </summary>
        public void CreateDeviceManagerCommandResponse(string RequestID, string ResponeseName)
        {
            if (Program.check_License == false) return;
            XmlTextWriter xmlWrite = null;
            try
            {
                xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + ResponeseName + ".xml", null);
                //creation  
                xmlWrite.WriteStartElement("DeviceManagerCommandResult");
                xmlWrite.WriteAttributeString("RequestID", RequestID);
                xmlWrite.WriteEndElement();
                xmlWrite.Close();
            }
            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Exception in Xml CreateDeviceManagerCommandResponse:" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
        /// <summary>
        /// Writes a UIDR Response naming the request, with Return fixed at Failed="False" and
        /// FailureCode="0", and a Data element for every name but one.
        /// </summary>
        public void CreateDeviceResponse(string RequestId, string ResponeseName)
        {
            string path;
            XmlTextWriter xmlWrite = null;
            bool failed;

            if (Program.check_License == false) return;
            try
            {
                // A failure reading or casting the IN_FP setting also lands in the catch below,
                // with xmlWrite still null, so nothing is written.
                path = (string)IniRW.ReadSettingFromINI("FILEPATH", "IN_FP");
                if (path == "resp.xml")
                {
                    xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + ResponeseName + ".xml", null);
                }
                else
                {
                    xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + ResponeseName + ".xml", null);
                }

                //creation  
                xmlWrite.WriteStartElement("UIDR");
                // The empty namespace argument writes Response with no prefix or xmlns attribute.
                xmlWrite.WriteStartElement("Response", ""); ;
                xmlWrite.WriteAttributeString("RequestID", RequestId);
                xmlWrite.WriteAttributeString("Name", ResponeseName);
                xmlWrite.WriteStartElement("Return");
                xmlWrite.WriteAttributeString("Failed", "False");
                xmlWrite.WriteAttributeString("FailureCode", "0");
                xmlWrite.WriteEndElement();

                // string.Compare is case-sensitive here: "GetStatus" omits Data, while "getstatus"
                // or "Capture" gets an empty Data element.
                failed = string.Compare(ResponeseName, "GetStatus") == 0;   //Don't add if failed GetStatus

                if (!failed)
                {
                    xmlWrite.WriteStartElement("Data");
                    xmlWrite.WriteEndElement();
                }
                // Closes Response, then the next line closes the UIDR root.
                xmlWrite.WriteEndElement();
                xmlWrite.WriteEndElement();

                xmlWrite.Close();
            }

            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Exception in CreateDeviceResponse:" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
        /// <summary>
        /// Writes RequestName.xml as a UIDR DeviceEventRequest; unlike CreateDeviceResponse, the
        /// caller's failed flag decides whether an empty Data element is added.
        /// </summary>
        public void CreateDeviceEventRequest(string RequestId, string RequestName, bool failed)
        {
            string path;
            XmlTextWriter xmlWrite = null;

            if (Program.check_License == false) return;
            try
            {
                path = (string)IniRW.ReadSettingFromINI("FILEPATH", "IN_FP");
                if (path == "resp.xml")
                {
                    xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + RequestName + ".xml", Encoding.UTF8);
                }
                else
                {
                    xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + RequestName + ".xml", Encoding.UTF8);
                }
                //creation  
                xmlWrite.WriteStartElement("UIDR");
                xmlWrite.WriteStartElement("DeviceEventRequest", "");
                xmlWrite.WriteAttributeString("RequestID", RequestId);
                xmlWrite.WriteAttributeString("Name", RequestName);
                // With failed true, the request carries only RequestID and Name attributes.
                if (!failed)
                {
                    xmlWrite.WriteStartElement("Data");
                    xmlWrite.WriteEndElement();
                }
                xmlWrite.WriteEndElement();
                xmlWrite.WriteEndElement();

                xmlWrite.Close();
            }

            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Exception in DeviceEventRequest:" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
        /// <summary>
        /// Writes removal.xml holding an empty RemovalEvent with just the request ID.
        /// </summary>
        public void CreateRemovalRequest(string RequestId)
        {
            string path;
            XmlTextWriter xmlWrite = null;

            if (Program.check_License == false) return;
            try
            {
                path = (string)IniRW.ReadSettingFromINI("FILEPATH", "IN_FP");
                if (path == "resp.xml")
                {
                    xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "removal.xml", Encoding.UTF8);
                }
                else
                {
                    xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "removal.xml", Encoding.UTF8);
                }

                xmlWrite.WriteStartElement("RemovalEvent");
                xmlWrite.WriteAttributeString("RequestID", RequestId);
                xmlWrite.WriteEndElement();
                xmlWrite.Close();
            }

            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Exception in CreateRemovalRequest:" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
        /// <summary>
        /// Writes userfb.xml as a UserFeedbackEvent whose content is entirely literal except
        /// RequestID.
        /// </summary>
        public void DeviceUserFeedbackEventRequest(string RequestID)
        {
            if (Program.check_License == false) return;
            XmlTextWriter xmlWrite = null;
            try
            {
                xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + "userfb.xml", Encoding.UTF8);
                //creation  
                xmlWrite.WriteStartElement("UserFeedbackEvent");
                xmlWrite.WriteAttributeString("RequestID", RequestID);
                // Advertises device, LED and audio feedback but not graphical rendering.
                xmlWrite.WriteStartElement("Features");
                xmlWrite.WriteAttributeString("DeviceFeedback", "True");
                xmlWrite.WriteAttributeString("LEDFeedback", "True");
                xmlWrite.WriteAttributeString("AudioFeedback", "True");
                xmlWrite.WriteAttributeString("GraphicalRendering", "False");
                xmlWrite.WriteEndElement();
                xmlWrite.WriteStartElement("UserFeedback");
                // The feedback entry always uses ID "INVALID", with beep, vibration and all three
                // LEDs off.
                xmlWrite.WriteAttributeString("ID", "INVALID");
                xmlWrite.WriteStartElement("DeviceFeedback");
                xmlWrite.WriteAttributeString("Overwrite", "False");
                // TimeOut is written as the literal "5000"; this code does not interpret its unit.
                xmlWrite.WriteAttributeString("TimeOut", "5000");
                xmlWrite.WriteAttributeString("Beep", "Off");
                xmlWrite.WriteAttributeString("Vibration", "Off");
                xmlWrite.WriteEndElement();
                xmlWrite.WriteStartElement("LEDFeedback");
                xmlWrite.WriteAttributeString("RedLED", "Off");
                xmlWrite.WriteAttributeString("GreenLED", "Off");
                xmlWrite.WriteAttributeString("BlueLED", "Off");
                xmlWrite.WriteEndElement();
                // Closes UserFeedback, then the next line closes the UserFeedbackEvent root.
                xmlWrite.WriteEndElement();
                xmlWrite.WriteEndElement();

                xmlWrite.Close();
            }

            catch (Exception ex)
            {
                Program.Logs.AddErrorLog("Exception in xml CreateDeviceUserFeedbackEventRequest:" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
        /// <summary>
        /// Writes the capture's answer to CaptureResponse (no extension), which ReadXmlFromServer
        /// sends once the capture is over.
        /// </summary>
        public void UpdateResponse(string RequestId, string ResponeseName, bool failed)
        {
            if (Program.check_License == false) return;
            // FailureCode is always "0" here; for example UpdateResponse("7", "Capture", true)
            // gives Failed="True", FailureCode="0" and no Data.
            WriteUidrResponse("CaptureResponse", RequestId, ResponeseName, failed, "0");
        }

        /// <summary>
        /// Writes ErrorResponse.xml named "ErrorResponse", passing the caller's ErrorCode through
        /// as FailureCode.
        /// </summary>
        public void WriteErrorResponse(string RequestId, string ErrorCode, bool failed)
        {
            if (Program.check_License == false) return;
            WriteUidrResponse("ErrorResponse.xml", RequestId, "ErrorResponse", failed, ErrorCode);
        }

        public void WriteDeviceDetachedResponse(string RequestId)
        {
            if (Program.check_License == false) return;
            // Always failed, so DeviceStatus.xml carries Failed="True" and no Data element.
            WriteUidrResponse("DeviceStatus.xml", RequestId, "DEVICE_DETACHED", true, "0");
        }

        /// <summary>
        /// Writes a UIDR Response as CreateDeviceResponse does, with Failed and FailureCode as
        /// given; a Data element follows Return only when not failed.
        /// </summary>
        private void WriteUidrResponse(string FileName, string RequestId, string ResponeseName, bool failed, string FailureCode)
        {
            XmlTextWriter xmlWrite = null;
            try
            {
                // FileName is used as given, so callers must include any extension they want.
                xmlWrite = new XmlTextWriter(AppDomain.CurrentDomain.BaseDirectory + FileName, null);
                xmlWrite.WriteStartElement("UIDR");
                xmlWrite.WriteStartElement("Response", "");
                xmlWrite.WriteAttributeString("RequestID", RequestId);
                xmlWrite.WriteAttributeString("Name", ResponeseName);
                xmlWrite.WriteStartElement("Return");
                // Maps the flag to "True"/"False", the same casing the other writers use for
                // literal attributes.
                xmlWrite.WriteAttributeString("Failed", failed ? "True" : "False");
                xmlWrite.WriteAttributeString("FailureCode", FailureCode);
                xmlWrite.WriteEndElement();
                if (!failed)
                {
                    xmlWrite.WriteStartElement("Data");
                    xmlWrite.WriteEndElement();
                }
                xmlWrite.WriteEndElement();
                xmlWrite.WriteEndElement();
                xmlWrite.Close();
            }
            catch (Exception ex)
            {
                // The log line names the target file, which tells apart failures from the three
                // callers.
                Program.Logs.AddErrorLog("Exception in Xml " + FileName + ":" + ex.Message);
                if (xmlWrite != null)
                {
                    xmlWrite.Close();
                }
            }
        }
    }
}
