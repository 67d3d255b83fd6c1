/*
 * Bundles the raw bytes of an encoded image with its pixel size, its pixel format and its file
 * format. The width/height constructor wraps the two values in a Size and chains to the main
 * constructor. The byte array is kept as given rather than copied, so later changes the caller
 * makes to it show through Content.
 */
namespace Solnerel.Types
{
    public class ImageFileContent
    {
        public ImageFileContent(byte[] fileContent, int width, int height, PixelFormat pixelFormat, ImageFileFormat fileFormat) :
                this(fileContent, new Size(width, height), pixelFormat, fileFormat)
        {}

        public ImageFileContent(byte[] fileContent, Size size, PixelFormat pixelFormat, ImageFileFormat fileFormat)
        {
            Content = fileContent;
            Size = size;
            PixelFormat = pixelFormat;
            FileFormat = fileFormat;
        }

        public byte[] Content { get; private set; }
        public Size Size { get; private set; }
        public PixelFormat PixelFormat { get; private set; }
        public ImageFileFormat FileFormat { get; private set; }
    }
}
