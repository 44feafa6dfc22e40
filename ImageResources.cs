using System.Drawing;

internal static class ImageResources
{
    /// <summary>
    /// The splash logo. The art is missing, so this is a blank placeholder image.
    /// </summary>
    public static Image GetLogo()
    {
        return new Bitmap(200, 200);
    }
}
