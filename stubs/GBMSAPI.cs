// Stand-in for another vendor's device SDK constants, as GBMSAPI_Util uses them: error codes,
// device ids and names, scannable object ids and names. The values are this stand-in's own; each
// set is distinct.
public static class GBMSAPI
{
    public const int GBMSAPI_ERROR_SUCCESS = 0;
    public const int GBMSAPI_ERROR_UNINITIALIZED = 1;
    public const int GBMSAPI_ERROR_PARAM = 2;
    public const int GBMSAPI_ERROR_INVALID_DEVICE = 3;
    public const int GBMSAPI_ERROR_NO_DEV_OPEN = 4;
    public const int GBMSAPI_ERROR_MEMORY = 5;
    public const int GBMSAPI_ERROR_NOT_SUPPORTED = 6;
    public const int GBMSAPI_ERROR_UNKNOWN = 7;
    public const int GBMSAPI_ERROR_HARDWARE = 8;
    public const int GBMSAPI_ERROR_BAD_RESP = 9;
    public const int GBMSAPI_ERROR_NO_RESP = 10;
    public const int GBMSAPI_ERROR_DEVICE_FAILURE = 11;
    public const int GBMSAPI_ERROR_COMMUNICATIONS = 12;
    public const int GBMSAPI_ERROR_NO_IMAGE = 13;
    public const int GBMSAPI_ERROR_NOT_IMPLEMENTED = 14;
    public const int GBMSAPI_ERROR_NOT_COMPLETE = 15;
    public const int GBMSAPI_ERROR_NOT_ACTIVE = 16;
    public const int GBMSAPI_ERROR_DLL_LOAD_FAIL = 17;
    public const int GBMSAPI_ERROR_NOT_CALIBRATED = 18;
    public const int GBMSAPI_ERROR_NO_ROLLER_INSTALLED = 19;
}

public enum GBMSAPI_GIO : byte
{
    GIO_DS84 = 1, GIO_DS40, GIO_DS40I, GIO_DS26, GIO_MSC500, GIO_MS500, GIO_MC500, GIO_MS1000, GIO_VS3, GIO_PS2
}

public static class GBMSAPI_DevNameStrings
{
    public const string DS84_NameStr = "DS84";
    public const string DS40_NameStr = "DS40";
    public const string DS40I_NameStr = "DS40i";
    public const string DS26_NameStr = "DS26";
    public const string MSC500_NameStr = "MSC500";
    public const string MS500_NameStr = "MS500";
    public const string MC500_NameStr = "MC500";
    public const string MS1000_NameStr = "MS1000";
    public const string VS3_NameStr = "VS3";
    public const string PS2_NameStr = "PS2";
}

public enum GBMSAPI_OBJECT_TO_SCAN : uint
{
    S2_ALL_FINGER = 1, S4_RH_FINGER, S4_LH_FINGER, S2_RH_FINGER, S2_LH_FINGER, S2_THUMBS,
    ROLL_RH_THUMB, ROLL_RH_INDEX, ROLL_RH_MIDDLE, ROLL_RH_RING, ROLL_RH_LITTLE,
    ROLL_LH_THUMB, ROLL_LH_INDEX, ROLL_LH_MIDDLE, ROLL_LH_RING, ROLL_LH_LITTLE,
    FLAT_RH_THUMB, FLAT_RH_INDEX, FLAT_RH_MIDDLE, FLAT_RH_RING, FLAT_RH_LITTLE,
    FLAT_LH_THUMB, FLAT_LH_INDEX, FLAT_LH_MIDDLE, FLAT_LH_RING, FLAT_LH_LITTLE,
    UPPER_HALF_PALM_RIGHT, UPPER_HALF_PALM_LEFT, LOWER_HALF_PALM_RIGHT, LOWER_HALF_PALM_LEFT,
    WRITERS_PALM_RIGHT, WRITERS_PALM_LEFT, PHOTO
}

public static class GBMSAPI_ScannableObjectStrings
{
    public const string Slap2Indexes_Str = "Slap 2 Indexes";
    public const string Slap4Right_Str = "Slap 4 Right";
    public const string Slap4Left_Str = "Slap 4 Left";
    public const string Slap2Right_Str = "Slap 2 Right";
    public const string Slap2Left_Str = "Slap 2 Left";
    public const string Slap2Thumbs_Str = "Slap 2 Thumbs";
    public const string RollRightThumb_Str = "Roll Right Thumb";
    public const string RollRightIndex_Str = "Roll Right Index";
    public const string RollRightMiddle_Str = "Roll Right Middle";
    public const string RollRightRing_Str = "Roll Right Ring";
    public const string RollRightLittle_Str = "Roll Right Little";
    public const string RollLeftThumb_Str = "Roll Left Thumb";
    public const string RollLeftIndex_Str = "Roll Left Index";
    public const string RollLeftMiddle_Str = "Roll Left Middle";
    public const string RollLeftRing_Str = "Roll Left Ring";
    public const string RollLeftLittle_Str = "Roll Left Little";
    public const string FlatRightThumb_Str = "Flat Right Thumb";
    public const string FlatRightIndex_Str = "Flat Right Index";
    public const string FlatRightMiddle_Str = "Flat Right Middle";
    public const string FlatRightRing_Str = "Flat Right Ring";
    public const string FlatRightLittle_Str = "Flat Right Little";
    public const string FlatLeftThumb_Str = "Flat Left Thumb";
    public const string FlatLeftIndex_Str = "Flat Left Index";
    public const string FlatLeftMiddle_Str = "Flat Left Middle";
    public const string FlatLeftRing_Str = "Flat Left Ring";
    public const string FlatLeftLittle_Str = "Flat Left Little";
    public const string UpperHalfPalmRight_Str = "Upper Half Palm Right";
    public const string UpperHalfPalmLeft_Str = "Upper Half Palm Left";
    public const string LowerHalfPalmRight_Str = "Lower Half Palm Right";
    public const string LowerHalfPalmLeft_Str = "Lower Half Palm Left";
    public const string WriterPalmRight_Str = "Writer Palm Right";
    public const string WriterPalmLeft_Str = "Writer Palm Left";
    public const string Photo_Str = "Photo";
}
