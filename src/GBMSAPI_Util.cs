/*
 * Converts device names to device IDs and back, converts scannable-object names to IDs and back,
 * turns API error codes into display text, and cuts a rectangular region out of a
 * one-byte-per-pixel frame buffer. Every method is static and the class has no fields, so no state
 * is shared and the methods can be called in any order. Each name/ID pair is matched in both
 * directions, so a name that matches converts to an ID that converts back to an equal name. Input
 * that matches nothing gives 0, null or an empty string, depending on the method. CutImage does
 * not use the lookups: it reads a row-major frame and returns a new buffer whose width is rounded
 * down to a multiple of four.
 */
using System;

namespace RENNEZO
{
    /// <summary>
    /// Holds only static methods, so callers use it without creating an instance.
    /// </summary>
    internal class GBMSAPI_Util
    {

        //CONVERT A DEVICE NAME TO AN ID
        public static byte GBMSAPI_GetDevIDFromDevName(object DevName)
        {
            // The try turns a DevName that is not a string into a 0 result, because the cast in
            // each comparison throws InvalidCastException for any other type. Without it, that
            // exception would reach the caller.
            try
            {
                // Starts at 0, the same value the final else and the catch return, so callers see
                // one value for "no device found" whatever the cause.
                byte DevID = 0;

                // String == compares by value, not by reference, and the first equal name in this
                // chain decides the result. A null DevName casts to null without throwing and is
                // unequal to any non-null name string, so it falls through to 0.
                if ((string)DevName == (string)GBMSAPI_DevNameStrings.DS84_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_DS84; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.DS40_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_DS40; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.DS40I_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_DS40I; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.DS26_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_DS26; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.MSC500_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_MSC500; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.MS500_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_MS500; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.MC500_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_MC500; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.MS1000_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_MS1000; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.VS3_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_VS3; }
                else if ((string)DevName == (string)GBMSAPI_DevNameStrings.PS2_NameStr) { DevID = (byte)GBMSAPI_GIO.GIO_PS2; }
                else { DevID = 0; }

                // Each of the ten names in this chain pairs with the same ID that
                // GBMSAPI_GetDevNameFromDevID maps back to that name, so the two methods undo each
                // other for these devices.
                return DevID;

            }
            catch (Exception)
            {
                // Reached only when a cast fails. It returns the same 0 as an unmatched name, so
                // the caller cannot tell a wrong argument type from an unknown name.
                return 0;
            }
        }//GBMSAPI_GetDevIDFromDevName


        //GET THE DEVICE NAME FROM ITS ID
        public static string GBMSAPI_GetDevNameFromDevID(byte DevID)
        {
            try
            {
                // Starts as null, which the default case keeps for an ID that is not listed.
                string DevName = null;

                // Case labels must be distinct constants, or the code does not compile, so each ID
                // selects exactly one name. The cases list the same ten devices as the name
                // lookup, in a different order, and order does not matter in a switch.
                switch (DevID)
                {
                    case (byte)GBMSAPI_GIO.GIO_DS84:
                        DevName = (string)GBMSAPI_DevNameStrings.DS84_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_DS40:
                        DevName = (string)GBMSAPI_DevNameStrings.DS40_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_DS40I:
                        DevName = (string)GBMSAPI_DevNameStrings.DS40I_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_PS2:
                        DevName = (string)GBMSAPI_DevNameStrings.PS2_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_DS26:
                        DevName = (string)GBMSAPI_DevNameStrings.DS26_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_MC500:
                        DevName = (string)GBMSAPI_DevNameStrings.MC500_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_MS500:
                        DevName = (string)GBMSAPI_DevNameStrings.MS500_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_MSC500:
                        DevName = (string)GBMSAPI_DevNameStrings.MSC500_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_MS1000:
                        DevName = (string)GBMSAPI_DevNameStrings.MS1000_NameStr;
                        break;
                    case (byte)GBMSAPI_GIO.GIO_VS3:
                        DevName = (string)GBMSAPI_DevNameStrings.VS3_NameStr;
                        break;
                    default:
                        // An unlisted ID gives null, not an empty string, so callers must check
                        // for null before using the name. For example, the 0 that
                        // GBMSAPI_GetDevIDFromDevName returns for no match gives null here, unless
                        // 0 is one of the listed IDs.
                        DevName = null;
                        break;
                }

                return DevName;

            }
            catch (Exception)
            {
                // Returns the same null as an unlisted ID, so both failures look alike to the
                // caller.
                return null;
            }

        }//GBMSAPI_GetDevNameFromDevID        


        //GET AN ERROR STRING FOR AN ERROR CODE
        public static string GBMSAPI_GetErrorStringFromCode(int ErrorCode)
        {
            string ErrorString;

            // The codes are matched against the GBMSAPI constants as case labels, so those
            // constants must be compile-time values that convert to int. The text for each code is
            // fixed here and is independent of any device state.
            switch (ErrorCode)
            {
                case GBMSAPI.GBMSAPI_ERROR_SUCCESS:
                    ErrorString = "SUCCESS";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_UNINITIALIZED:
                    ErrorString = "GBMSAPI HAS NOT BEEN INITIALIZED";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_PARAM:
                    ErrorString = "MISSING CALLING PARAMETER";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_INVALID_DEVICE:
                    ErrorString = "REQUESTED DEVICE IS AN INVALID DEVICE ID";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NO_DEV_OPEN:
                    ErrorString = "NO DEVICE APPEARS TO BE OPEN";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_MEMORY:
                    ErrorString = "MEMORY PROBLEM OCCURRED";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NOT_SUPPORTED:
                    ErrorString = "REQUESTED FUNCTION IS NOT SUPPORTED";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_UNKNOWN:
                    ErrorString = "UNKNOWN DEVICE ERROR";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_HARDWARE:
                    ErrorString = "DEVICE HARDWARE PROBLEM";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_BAD_RESP:
                    ErrorString = "BAD DEVICE RESPONSE";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NO_RESP:
                    ErrorString = "NO DEVICE RESPONSE";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_DEVICE_FAILURE:
                    ErrorString = "DEVICE FAILURE";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_COMMUNICATIONS:
                    ErrorString = "DEVICE COMMUNICATION PROBLEM";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NO_IMAGE:
                    ErrorString = "DEVICE DID NOT RETURN AN IMAGE";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NOT_IMPLEMENTED:
                    ErrorString = "FUNCTION NOT IMPLEMENTED/SUPPORTED";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NOT_COMPLETE:
                    ErrorString = "OPERATION NOT COMPLETE";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NOT_ACTIVE:
                    ErrorString = "OPERATION IS NOT CURRENTLY ACTIVE";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_DLL_LOAD_FAIL:
                    ErrorString = "UNABLE TO LOAD REQUIRED DLL";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NOT_CALIBRATED:
                    ErrorString = "OPERATION FAILED DUE TO NON-CALIBRATED SCANNER";
                    break;
                case GBMSAPI.GBMSAPI_ERROR_NO_ROLLER_INSTALLED:
                    ErrorString = "OPERATION FAILED DUE TO NON-INSTALLED ROLLER";
                    break;
                default:
                    // An unknown code gives an empty string, not null, so the result can be shown
                    // or joined directly. This differs from the name lookups in this class, which
                    // return null.
                    ErrorString = "";
                    break;
            }


            return ErrorString;

        }//GBMSAPI_GetErrorStringFromCode


        //GET AN OBJECT TO SCAN NAME FROM AN ID
        public static string GetObjectToScanNameFromID(uint ObjToScan)
        {
            string ObjToScanName;

            // Maps each object-to-scan ID to its display string. The cases cover slaps, rolled
            // fingers, flat fingers, half palms, writer's palms and the photo, matching the
            // branches in GetObjectToScanIDFromName one for one.
            switch (ObjToScan)
            {
                case (uint)GBMSAPI_OBJECT_TO_SCAN.S2_ALL_FINGER:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.Slap2Indexes_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.S4_RH_FINGER:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.Slap4Right_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.S4_LH_FINGER:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.Slap4Left_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.S2_RH_FINGER:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.Slap2Right_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.S2_LH_FINGER:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.Slap2Left_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.S2_THUMBS:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.Slap2Thumbs_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_THUMB:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollRightThumb_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_INDEX:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollRightIndex_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_MIDDLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollRightMiddle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_RING:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollRightRing_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_LITTLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollRightLittle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_THUMB:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollLeftThumb_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_INDEX:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollLeftIndex_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_MIDDLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollLeftMiddle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_RING:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollLeftRing_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_LITTLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.RollLeftLittle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_THUMB:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatRightThumb_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_INDEX:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatRightIndex_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_MIDDLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatRightMiddle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_RING:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatRightRing_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_LITTLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatRightLittle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_THUMB:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatLeftThumb_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_INDEX:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatLeftIndex_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_MIDDLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatLeftMiddle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_RING:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatLeftRing_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_LITTLE:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.FlatLeftLittle_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.UPPER_HALF_PALM_RIGHT:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.UpperHalfPalmRight_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.UPPER_HALF_PALM_LEFT:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.UpperHalfPalmLeft_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.LOWER_HALF_PALM_RIGHT:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.LowerHalfPalmRight_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.LOWER_HALF_PALM_LEFT:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.LowerHalfPalmLeft_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.WRITERS_PALM_RIGHT:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.WriterPalmRight_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.WRITERS_PALM_LEFT:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.WriterPalmLeft_Str;
                    break;
                case (uint)GBMSAPI_OBJECT_TO_SCAN.PHOTO:
                    ObjToScanName = (string)GBMSAPI_ScannableObjectStrings.Photo_Str;
                    break;
                default:
                    // An unlisted ID gives null, so a caller filling a list of names must skip or
                    // check null entries.
                    ObjToScanName = null;
                    break;
            }

            return ObjToScanName;

        }//GetObjectToScanNameFromID


        //GET AN OBJECT TO SCAN ID FROM AN OBJECT NAME
        public static uint GetObjectToScanIDFromName(object ObjToScanName)
        {
            uint ObjToScan;

            // This method has no try, unlike GBMSAPI_GetDevIDFromDevName. An argument that is not
            // a string makes the cast throw InvalidCastException out to the caller. A null
            // argument only compares unequal to each non-null name. The first equal name in the
            // chain wins.
            if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.Slap2Indexes_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.S2_ALL_FINGER;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.Slap4Right_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.S4_RH_FINGER;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.Slap4Left_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.S4_LH_FINGER;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.Slap2Right_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.S2_RH_FINGER;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.Slap2Left_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.S2_LH_FINGER;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.Slap2Thumbs_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.S2_THUMBS;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollRightThumb_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_THUMB;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollRightIndex_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_INDEX;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollRightMiddle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_MIDDLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollRightRing_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_RING;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollRightLittle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_RH_LITTLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollLeftThumb_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_THUMB;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollLeftIndex_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_INDEX;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollLeftMiddle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_MIDDLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollLeftRing_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_RING;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.RollLeftLittle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.ROLL_LH_LITTLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatRightThumb_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_THUMB;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatRightIndex_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_INDEX;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatRightMiddle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_MIDDLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatRightRing_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_RING;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatRightLittle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_RH_LITTLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatLeftThumb_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_THUMB;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatLeftIndex_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_INDEX;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatLeftMiddle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_MIDDLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatLeftRing_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_RING;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.FlatLeftLittle_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.FLAT_LH_LITTLE;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.UpperHalfPalmRight_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.UPPER_HALF_PALM_RIGHT;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.UpperHalfPalmLeft_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.UPPER_HALF_PALM_LEFT;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.LowerHalfPalmRight_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.LOWER_HALF_PALM_RIGHT;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.LowerHalfPalmLeft_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.LOWER_HALF_PALM_LEFT;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.WriterPalmRight_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.WRITERS_PALM_RIGHT;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.WriterPalmLeft_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.WRITERS_PALM_LEFT;
            }
            else if ((string)ObjToScanName == (string)GBMSAPI_ScannableObjectStrings.Photo_Str)
            {
                ObjToScan = (uint)GBMSAPI_OBJECT_TO_SCAN.PHOTO;
            }
            else
            {
                // An unmatched name gives 0, which is the value returned for "no object". It is
                // not itself mapped by GetObjectToScanNameFromID unless one of the listed IDs
                // equals 0.
                ObjToScan = 0;
            }

            return ObjToScan;

        }//GetObjectToScanIDFromName        


        //CUT THE SELECTED AREA OUT OF AN IMAGE AND 
        //RETURN IT IN A SEPARATE MEMORY AREA
        public static byte[] CutImage(object FramePtr, int OrigSizeX, int OrigSizeY, 
                                        int ClPosX, int ClPosY, int ClSizeX, int ClSizeY)
        {            
            // Receives the cut region, one byte per pixel, rows packed at the rounded width with
            // no padding.
            byte[] locPtr;
            int i;
            int j;
            int k;
            int SrcIdx;
            int SrcIdxPlusRightX;
            int SrcIdxPlusBottomY;

            // The right and bottom limits are inclusive indices, hence the minus one. For example,
            // ClPosX 96 with ClSizeX 10 gives a last column of 105. The right limit is computed
            // again for each row from the rounded width.
            SrcIdxPlusRightX = ClPosX + ClSizeX - 1;
            SrcIdxPlusBottomY = ClPosY + ClSizeY - 1;
            i = 0;

            //we need to constrain the image width to a multiple of 4
            ClSizeX -= ClSizeX % 4;

            // The width has just been rounded down to a multiple of four: 10 becomes 8, 8 stays 8,
            // and 3 becomes 0. The new array starts as all zeros, so pixels that fall outside the
            // frame stay 0 in the result. If the rounded width or ClSizeY is 0, the array is empty
            // and nothing is copied.
            locPtr = new Byte[ClSizeX * ClSizeY];

            // The bottom limit does not depend on the width rounding, so it keeps the same value
            // as before. For example, ClPosY 48 with ClSizeY 5 covers rows 48 to 52.
            SrcIdxPlusBottomY = ClPosY + ClSizeY - 1;
            // The loop walks the source rows from the top of the region down. The output row index
            // is j minus ClPosY, so the first region row always lands at the start of the buffer.
            for (j = ClPosY; j <= SrcIdxPlusBottomY; j++)
            {
                // Rows only grow, so once one row is past the bottom of the frame every later row
                // is too. The loop can stop, and the remaining output rows keep their zeros. For
                // example, with OrigSizeY 50 and rows 48 to 52, only rows 48 and 49 are copied.
                if (j >= OrigSizeY)
                {
                    break;
                }

                // This uses the rounded width, so the copy never runs past the output row. With
                // ClPosX 96 and a width of 10 rounded to 8, columns 96 to 103 are copied, not 96
                // to 105. A rounded width of 0 makes this ClPosX minus one, so the inner loop does
                // not run.
                SrcIdxPlusRightX = ClPosX + ClSizeX - 1;
                // Each row starts at its own place in the output, so a row cut short at the frame
                // edge leaves its missing columns zero and the rows stay aligned.
                i = (j - ClPosY) * ClSizeX;
                // Only the upper bounds are checked, so ClPosX and ClPosY must be non-negative for
                // the source index to stay inside the frame.
                for (k = ClPosX; k <= SrcIdxPlusRightX; k++)
                {
                    // The remaining columns of this row lie past the right edge of the frame, so
                    // copying stops here. For example, with OrigSizeX 100 and columns 96 to 103,
                    // only 96 to 99 are copied, and output bytes 4 to 7 of that row stay 0.
                    if (k >= OrigSizeX)
                    {
                        break;
                    }

                    // The frame is read as row-major with OrigSizeX bytes per row and no padding,
                    // so FramePtr must hold at least OrigSizeX times OrigSizeY bytes. For example,
                    // row 48, column 96 of a 100-wide frame is at index 48 * 100 + 96 = 4896.
                    SrcIdx = j * OrigSizeX + k;
                    // FramePtr is cast for each pixel, so it must be a byte array, or
                    // InvalidCastException is thrown. Nothing catches it here. The source frame is
                    // only read and is never changed.
                    locPtr[i] = ((Byte[])FramePtr)[SrcIdx];
                    i++;
                }
            }

            // The result is always a new array of rounded width times ClSizeY bytes, whether or
            // not the region was cut short by the frame edges. Callers must use the rounded width,
            // not the width they passed, as the row stride. For example, a 10 by 5 request returns
            // 40 bytes laid out as 8 by 5.
            return locPtr;

        }//CutImage
    }
}
