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
            using (var pixmap = new Pixmap(null, width, height, Visual.BestDepth))
            using (var gc = new Gdk.GC(pixmap))
            using (var colormap = new Colormap(Visual.GetBestWithDepth(Visual.BestDepth), false))
            {
                // The GC and pixmap have to share one colormap so that the RgbFgColor and
                // RgbBgColor values resolve to the same pixels.
                pixmap.Colormap = gc.Colormap = colormap;

                // Draw white background:
                gc.RgbFgColor = new Color(255, 255, 255);
                pixmap.DrawRectangle(gc, true, 0, 0, width, height);    // Will use the Gpk.GC.RgbFgColor as color to draw thef rectangle in pixmap

                // Draw original Pixbuf onto pixmap:
                pixmap.DrawPixbuf(gc, original, 0, 0, 0, 0, width, height, RgbDither.None, 0, 0);

                // Draw thick dashed, red-on-black rectangle along the border inside pixmap:
                gc.SetLineAttributes(3, LineStyle.DoubleDash, CapStyle.NotLast, JoinStyle.Miter);

                // Red dashes on black gaps stay visible on both light and dark previews.
                gc.RgbFgColor = new Color(255, 0, 0);
                gc.RgbBgColor = new Color(0, 0, 0);

                // This will use the Gpk.GC.RgbBgColor for the gaps between the dashes
                // in the rectangle drawn in color defined by Gpk.GC.RgbFgColor:
                pixmap.DrawRectangle(gc, false, 1, 1, width - 3, height - 3);

                // Draw our NoEncryptionPreview onto pixmap:
                pixmap.DrawPixbuf(gc, NoEncryptionPreview, 0, 0, width - NoEncryptionPreview.Width - 1, height - NoEncryptionPreview.Height - 1, NoEncryptionPreview.Width, NoEncryptionPreview.Height, RgbDither.None, 0, 0);

                // Get a Pixbuf of the same dimensions and grab its
                // pixels from our prepared pixmap:
                return Pixbuf.FromDrawable(pixmap, pixmap.Colormap, 0, 0, 0, 0, width, height);
            }
        }
    }
}
