namespace RENNEZO
{
    public delegate void RSRawAdvPreviewCallback(int errorCode, object imageData, int imageWidth, int imageHeight, int quality, int status);
}
