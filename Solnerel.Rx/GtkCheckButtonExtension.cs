/*
 * Gives a check button the main window's colours. The public SetColors hands four static
 * state-to-colour maps to a private overload. That overload loops over GtkHelper.ModifiableStates
 * and, for each state and each part (box fill, checkmark, border, label), either applies the map's
 * colour or clears the override. The maps are built from MainWindow colours in static
 * initializers, so they are computed once, when the class is first used. Only the first Label
 * found inside the check button receives the label colour.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;

namespace Solnerel.Rx
{
    public static class GtkCheckButtonExtension
    {
        /// <summary>
        /// Only Normal has an entry; every other state falls back to the theme because the loop
        /// resets it.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> BackgroundColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.BackgroundColor.IncreaseLuminance(0.1) }
        };

        /// <summary>
        /// The checkmark has a colour for Normal only; in every other state its override is cleared
        /// and the theme colour shows.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> CheckmarkColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor }
        };

        /// <summary>
        /// The border uses the window background unchanged while the box fill is 0.1 lighter, so
        /// the box stands out against its frame.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> BorderColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.BackgroundColor }
        };

        /// <summary>
        /// Insensitive has no entry, so a disabled check button's label goes back to the theme
        /// colour.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> LabelColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor },
            { StateType.Prelight, MainWindow.TextOnBackgroundColor },
            { StateType.Active, MainWindow.TextOnBackgroundColor }
        };

        /// <summary>
        /// Base colours the check box fill, Text colours the checkmark, and Bg colours the border
        /// around it.
        /// </summary>
        public static void SetColors(this CheckButton checkButton)
        {
            // The maps are positional and all of the same type: they must be passed as fill,
            // checkmark, border, label, because swapping two would colour the wrong parts without
            // any error.
            SetColors(checkButton, BackgroundColorByState, CheckmarkColorByState, BorderColorByState, LabelColorByState);
        }

        private static void SetColors(this CheckButton checkButton,
            Dictionary<StateType, Gdk.Color> checkButtonBackgroundColors,
            Dictionary<StateType, Gdk.Color> checkButtonCheckmarkColors,
            Dictionary<StateType, Gdk.Color> checkButtonBorderColors,
            Dictionary<StateType, Gdk.Color> checkButtonLabelColors)
        {
            // A null check button is ignored rather than throwing.
            if (checkButton == null)
            {
                return;
            }

            // Normal relief is needed for the Bg colour to be drawn at all.
            checkButton.Relief = ReliefStyle.Normal;

            // The label is looked up once, before the loop, and includes internal children at any
            // depth; when there is none, the label step is skipped for every state.
            var label = GtkHelper.FindFirstChild<Label>(checkButton);

            // States missing from a map are reset, not left as they were, so a second call undoes
            // overrides set elsewhere.
            foreach (StateType state in GtkHelper.ModifiableStates)
            {
                // A null map is treated like an empty one: every state of that part is reset to
                // the theme.
                if (checkButtonBackgroundColors != null && checkButtonBackgroundColors.TryGetValue(state, out Gdk.Color bgColor))
                {
                    checkButton.ModifyBase(state, bgColor);
                }
                else
                {
                    checkButton.ModifyBase(state);
                }

                if (checkButtonCheckmarkColors != null && checkButtonCheckmarkColors.TryGetValue(state, out Gdk.Color checkmarkColor))
                {
                    checkButton.ModifyText(state, checkmarkColor);
                }
                else
                {
                    checkButton.ModifyText(state);
                }

                if (checkButtonBorderColors != null && checkButtonBorderColors.TryGetValue(state, out Gdk.Color borderColor))
                {
                    checkButton.ModifyBg(state, borderColor);
                }
                else
                {
                    checkButton.ModifyBg(state);
                }

                if (label != null)
                {
                    if (checkButtonLabelColors != null && checkButtonLabelColors.TryGetValue(state, out Gdk.Color labelColor))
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
