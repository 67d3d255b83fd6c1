/*
 * Re-applies localised strings to every widget in a window. The whole tree is walked through
 * AllChildren, and each widget's Name is the key passed to StringHelper.LoadString. A string that
 * is found is written to the property that fits the widget type. Widgets whose name yields a null
 * or empty string keep their current text.
 */
using Solnerel.Device;
using Gtk;
using NLog;
using Container = Gtk.Container;

namespace Solnerel.Rx
{
    internal static class LanguageUpdateExtensions
    {
        private static readonly AppAndDevice.LoggerExt Log = new AppAndDevice.LoggerExt(NLog.LogManager.GetCurrentClassLogger());

        internal static void ReloadAllStrings(this Window window)
        {
            ReloadAllChildren(window);
        }

        private static void ReloadAllChildren(Container container)
        {
            if (container == null)
            {
                return;
            }
            GtkInternalIcon.EnsureRegistered();
            foreach (var child in container.AllChildren)
            {
                // Each widget is updated before its subtree is walked, so a button's inner label
                // is also looked up, by its own name.
                ReloadStrings(child as Widget);
                ReloadAllChildren(child as Container);
            }
        }

        private static void ReloadStrings(Widget child)
        {
            var str = StringHelper.LoadString(child.Name);
            if (string.IsNullOrEmpty(str))
            {
                return;
            }

            if (child is Label label)
            {
                // A name ending in _MU means the string is applied as Pango markup; any other name
                // sets plain label text.
                if (label.Name.EndsWith("_MU"))
                {
                    label.Markup = str;
                }
                else
                {
                    label.LabelProp = str;
                }
            }
            else if (child is Button button)
            {
                // A Button whose name contains Tooltip gets the string as its tooltip instead of
                // its label.
                if (button.Name.Contains("Tooltip"))
                {
                    button.TooltipText = str;
                }
                else
                {
                    button.Label = str;
                }
            }
            else if (child is CheckButton checkButton)
            {
                var label2 = GtkHelper.FindFirstChild<Label>(checkButton);
                if (label2 != null)
                {
                    label2.Text = str;
                }
            }
            else if (child is Image image && image.Name.Contains("Tooltip"))
            {
                image.TooltipText = str;
            }
        }
    }
}
