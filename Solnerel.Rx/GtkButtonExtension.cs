/*
 * Styles a Gtk.Button with colours taken from the main window palette. The static maps give a
 * background and a label colour for each widget state. SetColors applies them to the button and to
 * the first Label found inside it, and resets any state the maps leave out. The maps are built
 * once, on first use of the class, from MainWindow's static colours.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;

namespace Solnerel.Rx
{
    public static class GtkButtonExtension
    {
        private static Dictionary<StateType, Gdk.Color> LabelColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor },
            { StateType.Prelight, MainWindow.TextOnBackgroundColor },
            { StateType.Active, MainWindow.TextOnBackgroundColor }
        };

        /// <summary>
        /// Hover is lighter than normal and pressed is darker, both relative to the window
        /// background. The insensitive state keeps the hue and lightness but lowers saturation by
        /// 0.5.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> BackgroundColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.BackgroundColor.IncreaseLuminance(0.1) },
            { StateType.Prelight, MainWindow.BackgroundColor.IncreaseLuminance(0.25) },
            { StateType.Active, MainWindow.BackgroundColor.DecreaseLuminance(0.1) },
            { StateType.Insensitive, MainWindow.BackgroundColor.DecreaseSaturation(0.5) }
        };

        public static void SetColors(this Button button)
        {
            SetColors(button, LabelColorByState, BackgroundColorByState);
        }

        private static void SetColors(this Button button,
            Dictionary<StateType, Gdk.Color> buttonLabelColors,
            Dictionary<StateType, Gdk.Color> buttonBackgroundColors)
        {
            if (button == null)
            {
                return;
            }

            // Searches depth-first for the first widget whose exact type is Label. A button
            // without a label gives null and gets only its background colours.
            var label = GtkHelper.FindFirstChild<Label>(button);
            button.Relief = ReliefStyle.Normal;
            // GTK 3's theme paints a background image over the ModifyBg colour.
            var noThemeImage = new CssProvider();
            noThemeImage.LoadFromData("* { background-image: none; }");
            button.StyleContext.AddProvider(noThemeImage, 600); // GTK_STYLE_PROVIDER_PRIORITY_APPLICATION

            // The one-argument Modify call resets any state missing from a map to the theme
            // default. The label map has no Insensitive entry, so a disabled button's label uses
            // the theme colour.
            foreach (StateType state in GtkHelper.ModifiableStates)
            {
                if (buttonBackgroundColors != null && buttonBackgroundColors.TryGetValue(state, out Gdk.Color bgColor))
                {
                    button.ModifyBg(state, bgColor);
                }
                else
                {
                    button.ModifyBg(state);
                }

                if (label != null)
                {
                    if (buttonLabelColors != null && buttonLabelColors.TryGetValue(state, out Gdk.Color labelColor))
                    {
                        label.ModifyFg(state, labelColor);
                    }
                    else
                    {
                        label.ModifyFg(state);
                    }
                }
            }
        }
    }
}
