/*
 * Colours a Gtk.TextView. It uses a background lighter than the window for the text area, a black
 * one-pixel frame and the window's text colour. These are applied per modifiable state, and theme
 * defaults are restored for states the maps omit. GTK 3 draws the text area in the Bg colour, so
 * the Normal background is also written into a CSS rule at user priority. This lets the frame and
 * the text area differ.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;

namespace Solnerel.Rx
{
    /// <summary>
    /// Gdk.Color.Zero as the border colour gives black, since every channel is 0.
    /// </summary>
    public static class GtkTextViewExtension
    {
        private static Dictionary<StateType, Gdk.Color> BackgroundColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.BackgroundColor.IncreaseLuminance(0.1) }
        };

        private static Dictionary<StateType, Gdk.Color> BorderColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, Gdk.Color.Zero }
        };

        private static Dictionary<StateType, Gdk.Color> BufferTextColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor }
        };

        public static void SetColors(this TextView textView)
        {
            SetColors(textView, BackgroundColorByState, BorderColorByState, BufferTextColorByState);
        }

        private static void SetColors(this TextView textView,
            Dictionary<StateType, Gdk.Color> textViewBackgroundColors,
            Dictionary<StateType, Gdk.Color> textViewBorderColors,
            Dictionary<StateType, Gdk.Color> textViewBufferTextColors)
        {
            if (textView == null)
            {
                return;
            }

            // This one-pixel border is the frame that the Bg colour, black here, shows around the
            // text.
            textView.BorderWidth = 1;

            foreach (StateType state in GtkHelper.ModifiableStates)
            {
                if (textViewBackgroundColors != null && textViewBackgroundColors.TryGetValue(state, out Gdk.Color bgColor))
                {
                    textView.ModifyBase(state, bgColor);
                }
                else
                {
                    textView.ModifyBase(state);
                }

                if (textViewBorderColors != null && textViewBorderColors.TryGetValue(state, out Gdk.Color borderColor))
                {
                    textView.ModifyBg(state, borderColor);
                }
                else
                {
                    textView.ModifyBg(state);
                }

                // A mapped text colour goes to both Text and Fg; otherwise only the Text colour is
                // reset for that state.
                if (textViewBorderColors != null && textViewBufferTextColors.TryGetValue(state, out Gdk.Color bufferTextColor))
                {
                    textView.ModifyText(state, bufferTextColor);
                    // GTK 3 draws the buffer text in the foreground colour.
                    textView.ModifyFg(state, bufferTextColor);
                }
                else
                {
                    textView.ModifyText(state);
                }
            }

            // GTK 3 paints the text area in the Bg colour too: the text area takes the Base colour
            // here, above the Bg colour, which stays the frame.
            if (textViewBackgroundColors != null && textViewBackgroundColors.TryGetValue(StateType.Normal, out Gdk.Color textAreaColor))
            {
                var textArea = new CssProvider();
                // Gdk channels are 16-bit and CSS rgb() takes 0..255, so each channel is shifted
                // right by 8: 65535 becomes 255 and 13107 becomes 51.
                textArea.LoadFromData($"text {{ background-color: rgb({textAreaColor.Red >> 8}, {textAreaColor.Green >> 8}, {textAreaColor.Blue >> 8}); }}");
                textView.StyleContext.AddProvider(textArea, 800); // GTK_STYLE_PROVIDER_PRIORITY_USER, above the Bg colour
            }
        }
    }
}
