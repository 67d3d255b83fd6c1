/*
 * Colours the internal parts of a Gtk.ComboBox: the toggle button background, the vertical
 * separator, the drop-down arrow and the cell view that shows the active item. Each part is found
 * by an exact-type depth-first search. For every modifiable state, SetColors applies the mapped
 * colour or resets that state to the theme default. A part that is absent stays null and is
 * skipped by the null-conditional calls, so the other parts are still coloured.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;

namespace Solnerel.Rx
{
    public static class GtkComboBoxExtension
    {
        private static Dictionary<StateType, Gdk.Color> BackgroundColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.BackgroundColor.IncreaseLuminance(0.1) },
            { StateType.Prelight, MainWindow.BackgroundColor.IncreaseLuminance(0.25) },
            { StateType.Insensitive, MainWindow.BackgroundColor.DecreaseSaturation(0.5) }
        };

        /// <summary>
        /// Only Normal has an entry here, so every other separator state is reset to the theme
        /// background.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> VSeparatorColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor }
        };

        /// <summary>
        /// Insensitive arrows and text use the normal text colour with lightness lowered by 0.5.
        /// White text (lightness 1, saturation 0) becomes a mid gray of about half of 65535 in
        /// every channel.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> ArrowsColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor },
            { StateType.Prelight, MainWindow.TextOnBackgroundColor },
            { StateType.Insensitive, MainWindow.TextOnBackgroundColor.DecreaseLuminance(0.5) }
        };

        private static Dictionary<StateType, Gdk.Color> ActiveTextColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor },
            { StateType.Prelight, MainWindow.TextOnBackgroundColor },
            { StateType.Insensitive, MainWindow.TextOnBackgroundColor.DecreaseLuminance(0.5) }
        };

        public static void SetColors(this ComboBox comboBox)
        {
            SetColors(comboBox, BackgroundColorByState, VSeparatorColorByState, ArrowsColorByState, ActiveTextColorByState);
        }

        private static void SetColors(this ComboBox comboBox,
            Dictionary<StateType, Gdk.Color> comboBoxBackgroundColors,
            Dictionary<StateType, Gdk.Color> comboBoxVSeparatorColors,
            Dictionary<StateType, Gdk.Color> comboBoxArrowsColors,
            Dictionary<StateType, Gdk.Color> comboBoxActiveTextColors)
        {
            if (comboBox == null)
            {
                return;
            }

            // FindFirstChild compares exact runtime types, so a subclass of ToggleButton,
            // VSeparator, Arrow or CellView inside the combo box would not be found.
            var toggleButton = GtkHelper.FindFirstChild<ToggleButton>(comboBox);
            var vSeparator = GtkHelper.FindFirstChild<VSeparator>(comboBox);
            var arrow = GtkHelper.FindFirstChild<Arrow>(comboBox);
            var cellView = GtkHelper.FindFirstChild<CellView>(comboBox);

            if (toggleButton != null)
            {
                toggleButton.Relief = ReliefStyle.Normal;
            }
            if (arrow != null)
            {
                arrow.ShadowType = ShadowType.None;
            }

            // None of the four maps has an Active entry, so the pressed state of every part falls
            // back to the theme.
            foreach (StateType state in GtkHelper.ModifiableStates)
            {
                if (comboBoxBackgroundColors != null && comboBoxBackgroundColors.TryGetValue(state, out Gdk.Color bgColor))
                {
                    toggleButton?.ModifyBg(state, bgColor);
                }
                else
                {
                    toggleButton?.ModifyBg(state);
                }

                if (comboBoxVSeparatorColors != null && comboBoxVSeparatorColors.TryGetValue(state, out Gdk.Color vSeparatorColor))
                {
                    vSeparator?.ModifyBg(state, vSeparatorColor);
                }
                else
                {
                    vSeparator?.ModifyBg(state);
                }

                if (comboBoxArrowsColors != null && comboBoxArrowsColors.TryGetValue(state, out Gdk.Color arrowsColor))
                {
                    arrow?.ModifyFg(state, arrowsColor);
                }
                else
                {
                    arrow?.ModifyFg(state);
                }

                if (comboBoxActiveTextColors != null && comboBoxActiveTextColors.TryGetValue(state, out Gdk.Color activeTextColor))
                {
                    cellView?.ModifyText(state, activeTextColor);
                }
                else
                {
                    cellView?.ModifyText(state);
                }
            }
        }
    }
}
