using System;
using Gdk;
using Solnerel.Device;

namespace Solnerel.Rx
{
    public static class GdkPixbufExtension
    {
        /// <summary>
        /// Loaded once per process and shared by every call; its size sets where the icon lands in
        /// each preview.
        /// </summary>
        private static readonly Pixbuf NoEncryptionPreview = new Pixbuf(SharedResources.Images.NoEncryptionWarning.AsSharedStream);

        /// <summary>
        /// Returns a new Pixbuf of the same size; the original is only read, and alpha in it is
        /// flattened onto white.
        /// </summary>
        public static Pixbuf AddDashedRedAndBlackBorderWithNoEncryptionIcon(this Pixbuf original)
        {
            var width = original.Width;
            var height = original.Height;
            // GTK 3 has no pixmaps or GCs: the picture is composed with pixbuf operations.
            var result = new Pixbuf(Colorspace.Rgb, true, 8, width, height);

            // Draw white background:
            result.Fill(0xFFFFFFFF);

            // Draw original Pixbuf onto the white background:
            original.Composite(result, 0, 0, width, height, 0, 0, 1, 1, InterpType.Nearest, 255);

            // Draw thick dashed, red-on-black rectangle along the border: 3 pixels wide, 1 pixel in,
            // dashes of 4 pixels. Red dashes on black gaps stay visible on both light and dark
            // previews.
            const int lineWidth = 3, inset = 1, dash = 4;
            for (int x = inset; x < width - inset; x += dash)
            {
                uint color = ((x - inset) / dash) % 2 == 0 ? 0xFF0000FF : 0x000000FF;
                int dashLength = Math.Min(dash, width - inset - x);
                FillRectangle(result, x, inset, dashLength, lineWidth, color);
                FillRectangle(result, x, height - inset - lineWidth, dashLength, lineWidth, color);
            }
            for (int y = inset; y < height - inset; y += dash)
            {
                uint color = ((y - inset) / dash) % 2 == 0 ? 0xFF0000FF : 0x000000FF;
                int dashLength = Math.Min(dash, height - inset - y);
                FillRectangle(result, inset, y, lineWidth, dashLength, color);
                FillRectangle(result, width - inset - lineWidth, y, lineWidth, dashLength, color);
            }

            // Draw our NoEncryptionPreview in the bottom right corner:
            NoEncryptionPreview.Composite(result, width - NoEncryptionPreview.Width - 1, height - NoEncryptionPreview.Height - 1, NoEncryptionPreview.Width, NoEncryptionPreview.Height,
                width - NoEncryptionPreview.Width - 1, height - NoEncryptionPreview.Height - 1, 1, 1, InterpType.Nearest, 255);
            return result;
        }

        private static void FillRectangle(Pixbuf pixbuf, int x, int y, int width, int height, uint rgba)
        {
            if (width <= 0 || height <= 0 || x < 0 || y < 0 || x + width > pixbuf.Width || y + height > pixbuf.Height)
            {
                return;
            }
            using (var area = new Pixbuf(pixbuf, x, y, width, height))
            {
                area.Fill(rgba);
            }
        }
    }
}
