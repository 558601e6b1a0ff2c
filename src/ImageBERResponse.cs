namespace RENNEZO
{
    /// <summary>
    /// Only fields of this type exist; nothing reads or builds it.
    /// </summary>
    public class ImageBERResponse
    {
    }
}
