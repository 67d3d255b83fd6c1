using System;

namespace Solnerel.Rx
{
    /// <summary>
    /// GTK 3.20 and later put an internal "GtkIcon" widget inside some widgets, which
    /// Container.AllChildren hands on. GtkSharp 3.1.2 maps that type name to its own Gtk.Icon (the
    /// icon-size helper, no widget), which it cannot build from a handle; this maps it to a plain
    /// widget instead. The type exists only once GTK made a first GtkIcon, so it is mapped then.
    /// </summary>
    internal class GtkInternalIcon : Gtk.Widget
    {
        private static bool isRegistered;

        public GtkInternalIcon(IntPtr raw) : base(raw)
        {
        }

        internal static void EnsureRegistered()
        {
            if (isRegistered)
                return;

            var gtype = GLib.GType.FromName("GtkIcon");
            if (gtype != GLib.GType.Invalid)
            {
                GLib.GType.Register(gtype, typeof(GtkInternalIcon));
                isRegistered = true;
            }
        }
    }
}
