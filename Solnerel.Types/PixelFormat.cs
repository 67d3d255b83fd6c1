/*
 * Enumerates pixel layouts by chroma sampling, bit depth and plane count, with fixed explicit
 * numeric values.
 */
namespace Solnerel.Types
{
	public enum PixelFormat
	{
		/// <summary>
		/// Negative, so it stays apart from the real formats, which run from 0 to 16.
		/// </summary>
		Unknown = -1,
		YUV420_8bits = 0,
		YUV422_8bits = 1,
		YUV444_8bits = 2,
		YUV420_10bits = 3,
		YUV422_10bits = 4,
		YUV444_10bits = 5,
		ARGB_8bits = 6,
		ARGB_10bits = 7,
		YUV400_8bits = 8,
		YUV400_10bits = 9,
		YUV444_8bits_2_Planes = 10,

		YUV444_10bits_2_Planes = 11,

		YUV422_8bits_1_Plane = 12,

		AYUV444_8bits_1_Plane = 13,

		RGB_8bits_3_Planes = 14,

		RGB_10bits_3_Planes = 15,

		ABGR_8bits = 16
    }
}
