namespace Solnerel.Rx
{
    using System;
    using AppAndDevice;
    using Solnerel.Device;
    using Gtk;
    using NLog;
    using static LogHelper;

    /// <summary>
    /// Extensions for GTKSharp Windows.
    /// </summary>
    internal static class LanguageUpdateExtensions
    {
        /// <summary>
        /// The logger of the class.
        /// </summary>
        private static readonly LoggerExt Log = new (LogManager.GetCurrentClassLogger());

        /// <summary>
        /// Reloads all strings from the general window.
        /// </summary>
        /// <param name="window">The window.</param>
        internal static void ReloadAllStrings(this Window window)
        {
            ReloadAllChildren(window);
        }

        /// <summary>
        /// Reloads all children for language.
        /// </summary>
        /// <param name="container">The container with children.</param>
        private static void ReloadAllChildren(Container container)
        {
            if (container == null)
            {
                return;
            }

            foreach (var widget in container.AllChildren)
            {
                if (widget == null)
                {
                    continue;
                }

                ReloadStrings(widget as Widget);

                ReloadAllChildren(widget as Container);
            }
        }

        /// <summary>
        /// Reloads the text for the child from string.
        /// </summary>
        /// <param name="child">The child to reload the string for.</param>
        private static void ReloadStrings(Widget child)
        {
            if (child == null)
            {
                return;
            }

            // The widget id doubles as the string resource key; widgets with no matching resource
            // keep their current text.
            var newString = StringHelper.LoadString(child.GetId());

            if (!string.IsNullOrEmpty(newString))
            {
                if (child is Label l)
                {
                    // If Label marking exists within the UI element name, use it.
                    if (l.GetId().EndsWith("_MU"))
                    {
                        l.Markup = newString;
                    }
                    else
                    {
                        l.LabelProp = newString;
                    }
                }
                else if (child is Button button)
                {
                    // An id containing "Tooltip" means the resource text is a tooltip, not the
                    // button label.
                    if (button.GetId().Contains("Tooltip"))
                    {
                        button.TooltipText = newString;
                    }
                    else
                    {
                        button.Label = newString;
                    }
                }
                else if (child is CheckButton check)
                {
                    var checkLabel = GtkHelper.FindFirstChild<Label>(check);

                    if (checkLabel != null)
                    {
                        checkLabel.Text = newString;
                    }
                }
                else if (child is TextView text)
                {
                    text.Buffer.Text = newString;
                }
                else if (child is Image image)
                {
                    // Images have no text, so only ids marked as tooltips take the loaded string.
                    if (image.GetId().Contains("Tooltip"))
                    {
                        image.TooltipText = newString;
                    }
                }
            }
        }
    }
}
