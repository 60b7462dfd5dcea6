namespace Interfaces
{
    /// <summary>
    /// Image work done by the platform. ResizeImage scales the image to Size wide ("1" large,
    /// "0" small) and hands back the new width and height.
    /// </summary>
    public interface IMedia
    {
        byte[] ResizeImage(ref double Width, ref double Height, string Path, byte[] ImageData, double Size, int Quality, string LargeF);
    }
}
