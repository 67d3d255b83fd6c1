// Support classes that the Stetic (MonoDevelop GUI designer) generated Build() methods call; the
// designer's generated support file is not in the tree.
namespace Stetic
{
	internal class Gui
	{
		private static bool initialized;

		internal static void Initialize(Gtk.Widget iconRenderer)
		{
			if (Stetic.Gui.initialized == false) {
				Stetic.Gui.initialized = true;
			}
		}
	}

	internal class IconLoader
	{
		/// <summary>
		/// Renders a stock icon for the widget; falls back to the icon theme, then to a blank
		/// pixbuf of the requested size.
		/// </summary>
		public static Gdk.Pixbuf LoadIcon(Gtk.Widget widget, string name, Gtk.IconSize size)
		{
			Gdk.Pixbuf res = widget.RenderIconPixbuf(name, size);
			if (res != null) {
				return res;
			}
			int sz, sy;
			Gtk.Icon.SizeLookup(size, out sz, out sy);
			try {
				return Gtk.IconTheme.Default.LoadIcon(name, sz, 0);
			} catch (System.Exception) {
				Gdk.Pixbuf blank = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, sz, sz);
				blank.Fill(0);
				return blank;
			}
		}
	}
}
