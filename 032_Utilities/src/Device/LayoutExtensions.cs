/*
 * Converts between Layout values, their column and row counts, and text such as "2x2". The three
 * shape tests all read GetColumnsAndRowsCount, and GetLayoutValue reverses GetLayoutText for the
 * five grid shapes.
 */
using System;

namespace Utilities.Device
{
    public static class LayoutExtensions
    {
        public static bool IsHorizontal(this Layout layout)
        {
            (uint columns, uint rows) = layout.GetColumnsAndRowsCount();
            return columns > rows;
        }

        public static bool IsVertical(this Layout layout)
        {
            (uint columns, uint rows) = layout.GetColumnsAndRowsCount();
            return columns < rows;
        }

        public static bool IsSquare(this Layout layout)
        {
            (uint columns, uint rows) = layout.GetColumnsAndRowsCount();
            return columns == rows;
        }

        /// <summary>
        /// The first number in the name is the column count, so L1x2 gives one column and two rows
        /// and is vertical. Unknown, the masks and any other value give (0, 0), which makes
        /// IsSquare true and the other two tests false for them.
        /// </summary>
        public static (uint columns, uint rows) GetColumnsAndRowsCount(this Layout layout)
        {
            switch (layout)
            {
                case Layout.L4x1:
                    return (4, 1);

                case Layout.L3x1:
                    return (3, 1);

                case Layout.L2x2:
                    return (2, 2);

                case Layout.L1x2:
                    return (1, 2);

                case Layout.L2x1:
                    return (2, 1);

                case Layout.Unknown:
                default:
                    return (0, 0);
            }
        }

        public static string GetLayoutText(this Layout layout)
        {
            switch (layout)
            {
                case Layout.L1x2:
                case Layout.L2x1:
                case Layout.L3x1:
                case Layout.L2x2:
                case Layout.L4x1:
                    // Drops the letter from the enum name, so L2x2 becomes "2x2"; the masks and
                    // Unknown give an empty string.
                    return layout.ToString().Replace("L", string.Empty);

                case Layout.Unknown:
                default:
                    return string.Empty;
            }
        }

        public static Layout GetLayoutValue(this string text)
        {
            // Matches exactly and case-sensitively; null, empty or any other text, including the
            // masks' names, gives Unknown.
            switch (text)
            {
                case "4x1":
                    return Layout.L4x1;

                case "3x1":
                    return Layout.L3x1;

                case "2x2":
                    return Layout.L2x2;

                case "1x2":
                    return Layout.L1x2;

                case "2x1":
                    return Layout.L2x1;

                default:
                    return Layout.Unknown;
            }
        }
    }
}
