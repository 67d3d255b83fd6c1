namespace Solnerel.Types
{
	/// <summary>
	/// Represents an image base64 file content plus its attributes.
	/// </summary>
	public class ImageFileContent
	{

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileContent">Content of the image as base64</param>
		/// <param name="width">Width of the image.</param>
		/// <param name="height">Height of the image.</param>
		/// <param name="pixelFormat">Pixel format of the content after decoding the image.</param>
		/// <param name="fileFormat">File format of the image.</param>
		public ImageFileContent(byte[] fileContent, int width, int height, PixelFormat pixelFormat, ImageFileFormat fileFormat)
			: this(fileContent, new Size(width, height), pixelFormat, fileFormat)
		{

		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileContent">Content of the image as base64</param>
		/// <param name="size">Size of the image.</param>
		/// <param name="pixelFormat">Pixel format of the content after decoding the image.</param>
		/// <param name="fileFormat">File format of the image.</param>
		public ImageFileContent(byte[] fileContent, Size size, PixelFormat pixelFormat, ImageFileFormat fileFormat)
		{
			// The array is stored as given, not copied; the caller and this object share the same
			// bytes.
			Content = fileContent;
			Size = size;
			PixelFormat = pixelFormat;
			FileFormat = fileFormat;
		}

		#region Properties

		/// <summary>
		/// Gets the content of the queried image as base64
		/// </summary>
		public byte[] Content { get; private set; }

		/// <summary>
		/// Gets the size of the queried image.
		/// </summary>
		public Size Size { get; private set; }

		/// <summary>
		/// Gets the pixel format of the queried image.
		/// </summary>
		public PixelFormat PixelFormat { get; private set; }

		/// <summary>
		/// Gets the file format of the queried image.
		/// </summary>
		public ImageFileFormat FileFormat { get; private set; }
		#endregion

	}
}
