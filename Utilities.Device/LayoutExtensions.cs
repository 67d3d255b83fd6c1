using System;

namespace Utilities.Device
{
    /// <summary>
    /// Layout Extention class
    /// </summary>
    public static class LayoutExtensions
    {
        /// <summary>
        /// Extension to identify if  columns are greater than rows
        /// </summary>
        /// <param name="layout">Layout value</param>
        /// <returns>Return true if columns are greater than rows</returns>
        public static bool IsHorizontal(this Layout layout)
        {
            // Get the columns and rows for a layout.
            (var columns, var rows) = GetColumnsAndRowsCount(layout);

            // The default (0, 0) for unknown layouts makes IsHorizontal and IsVertical false and
            // IsSquare true.
            return columns > rows;
        }

        /// <summary>
        /// Extension method to identify if columns are lower than rows
        /// </summary>
        /// <param name="layout">Layout value</param>
        /// <returns>Return true if columns are lower than rows</returns>
        public static bool IsVertical(this Layout layout)
        {
            // Get the columns and rows for a layout.
            (var columns, var rows) = GetColumnsAndRowsCount(layout);

            return columns < rows;
        }

        /// <summary>
        /// Extension method to identify if columns are same as rows
        /// </summary>
        /// <param name="layout">Layout value</param>
        /// <returns>Return true if columns are same as rows</returns>
        public static bool IsSquare(this Layout layout)
        {
            // Get the columns and rows for a layout.
            (var columns, var rows) = GetColumnsAndRowsCount(layout);

            return columns == rows;
        }

        /// <summary>
        /// Get the layout columns count and rows count as tupple
        /// </summary>
        /// <param name="layout">Layout value</param>
        /// <returns>returns the layout columns count and rows count as tupple</returns>
        public static (uint Columns, uint Rows) GetColumnsAndRowsCount(this Layout layout)
        {
            // Any layout not listed, including Unknown, returns (0, 0); callers must not divide by
            // these counts.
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
                default:
                    return (0, 0);
            }
        }

        /// <summary>
        /// Extension method to get the layout text in following format:
        ///     4x1: 4x1, 
        ///     3x1: 3x1,
        ///     2x2: 2x2,
        ///     1x2: 1x2,  
        ///     2x1: 2x1
        /// </summary>
        /// <param name="layout">Layout Value</param>
        /// <returns>returns the text associated to the layout</returns>
        public static string GetLayoutText(this Layout layout)
        {
            switch (layout)
            {
                case Layout.L1x2:
                case Layout.L2x1:
                case Layout.L3x1:
                case Layout.L2x2:
                case Layout.L4x1:
                    {
                        // This relies on enum names of the form "L<cols>x<rows>"; removing the "L"
                        // turns L4x1 into "4x1". The names contain no other "L".
                        return layout.ToString().Replace("L", string.Empty);
                    }

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Extension method to get the layout enum value for a given text
        /// </summary>
        /// <param name="text">value associated to layout enum</param>
        /// <returns>returns the layout enum value</returns>
        public static Layout GetLayoutValue(this string text)
        {
            // This is the inverse of GetLayoutText. Matching is exact and case-sensitive, so "4X1"
            // or " 4x1" give Unknown. A null text also falls to Unknown.
            return text switch
            {
                "4x1" => Layout.L4x1,
                "3x1" => Layout.L3x1,
                "2x2" => Layout.L2x2,
                "1x2" => Layout.L1x2,
                "2x1" => Layout.L2x1,
                _ => Layout.Unknown,
            };
        }
    }
}
