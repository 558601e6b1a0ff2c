/*
 * Names ENCODE_SERVICE_EXCEPTION, the one code here, with the value 34.
 */
namespace RENNEZO
{
    public enum ErrorCode
    {
        ENCODE_SERVICE_EXCEPTION = 34
    }
}
