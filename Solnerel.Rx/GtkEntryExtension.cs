/*
 * Colours an Entry from the main window's colours. The public SetColors passes three static maps
 * to a private overload. That overload loops over GtkHelper.ModifiableStates and, for each state
 * and each of text, field and frame, sets the mapped colour or clears the override. Each map holds
 * only a Normal entry, built once from MainWindow colours when the class is first used.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;

namespace Solnerel.Rx
{
    /// <summary>
    /// For an Entry, Text is the typed text, Base is the field background, and Bg is the frame
    /// around it.
    /// </summary>
    public static class GtkEntryExtension
    {
        private static Dictionary<StateType, Gdk.Color> TextColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.TextOnBackgroundColor }
        };

        /// <summary>
        /// The field is 0.1 lighter in HSL lightness than the window background, which the frame
        /// keeps unchanged, so the field stands out from its frame.
        /// </summary>
        private static Dictionary<StateType, Gdk.Color> BackgroundColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.BackgroundColor.IncreaseLuminance(0.1) }
        };

        private static Dictionary<StateType, Gdk.Color> BorderColorByState { get; } = new Dictionary<StateType, Gdk.Color>
        {
            { StateType.Normal, MainWindow.BackgroundColor }
        };


        /// <summary>
        /// Only Normal is themed; focus, selection and insensitive states use the theme defaults.
        /// </summary>
        public static void SetColors(this Entry entry)
        {
            // The three maps share one type and are matched by position: text, then field, then
            // frame.
            SetColors(entry, TextColorByState, BackgroundColorByState, BorderColorByState);
        }

        private static void SetColors(this Entry entry,
            Dictionary<StateType, Gdk.Color> entryTextColors,
            Dictionary<StateType, Gdk.Color> entryBackgroundColors,
            Dictionary<StateType, Gdk.Color> entryBorderColors)
        {
            // A null entry is ignored rather than throwing.
            if (entry == null)
            {
                return;
            }

            foreach (StateType state in GtkHelper.ModifiableStates)
            {
                // A null map counts as empty, so every state's text override is cleared.
                if (entryTextColors != null && entryTextColors.TryGetValue(state, out Gdk.Color entryTextColor))
                {
                    entry.ModifyText(state, entryTextColor);
                    // GTK 3 draws the typed text in the foreground colour.
                    entry.ModifyFg(state, entryTextColor);
                }
                else
                {
                    entry.ModifyText(state);
                }

                // With only Normal mapped, the field takes the theme background whenever the entry
                // is insensitive or in any other state.
                if (entryBackgroundColors != null && entryBackgroundColors.TryGetValue(state, out Gdk.Color entryBackgroundColor))
                {
                    entry.ModifyBase(state, entryBackgroundColor);
                }
                else
                {
                    entry.ModifyBase(state);
                }

                if (entryBorderColors != null && entryBorderColors.TryGetValue(state, out Gdk.Color entryBorderColor))
                {
                    entry.ModifyBg(state, entryBorderColor);
                }
                else
                {
                    entry.ModifyBg(state);
                }
            }
        }
    }
}
