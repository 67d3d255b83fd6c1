/*
 * Translates MonitorsLayout values into a grid shape, a monitor count and "CxR" text, and parses
 * that text back. IsHorizontal, IsVertical and IsSquare all take their answer from
 * GetColumnsAndRowsCount. Values not named in a switch give zero columns and zero rows, a count of
 * 0 and empty text. Text that is not recognised parses to MonitorsLayout.Unknown.
 */
namespace Solnerel.Types
{
    public static class MonitorsLayoutExtensions
    {
        /// <summary>
        /// Wider than tall: L3x1 gives 3 &gt; 1, which is true, while L1x2 gives 1 &gt; 2, which is
        /// false.
        /// </summary>
        public static bool IsHorizontal(this MonitorsLayout monitorsLayout)
        {
            monitorsLayout.GetColumnsAndRowsCount(out uint nColumns, out uint nRows);
            return nColumns > nRows;
        }

        public static bool IsVertical(this MonitorsLayout monitorsLayout)
        {
            monitorsLayout.GetColumnsAndRowsCount(out uint nColumns, out uint nRows);
            return nColumns < nRows;
        }

        public static bool IsSquare(this MonitorsLayout monitorsLayout)
        {
            monitorsLayout.GetColumnsAndRowsCount(out uint nColumns, out uint nRows);
            return nColumns == nRows;
        }

        /// <summary>
        /// The first number in each value name is the column count, so L3x1 means three columns and
        /// one row.
        /// </summary>
        public static void GetColumnsAndRowsCount(this MonitorsLayout monitorsLayout,
            out uint nColumns, out uint nRows)
        {
            switch(monitorsLayout)
            {
                case MonitorsLayout.L1x1:
                    nColumns = 1;
                    nRows = 1;
                    break;
                case MonitorsLayout.L1x2:
                    nColumns = 1;
                    nRows = 2;
                    break;
                case MonitorsLayout.L2x1:
                    nColumns = 2;
                    nRows = 1;
                    break;
                case MonitorsLayout.L3x1:
                    nColumns = 3;
                    nRows = 1;
                    break;
                case MonitorsLayout.L2x2:
                    nColumns = 2;
                    nRows = 2;
                    break;
                case MonitorsLayout.L4x1:
                    nColumns = 4;
                    nRows = 1;
                    break;
                default:
                    nColumns = 0;
                    nRows = 0;
                    break;
            }
        }

        /// <summary>
        /// For every listed value the count equals columns times rows; L2x2, for example, gives 2 ×
        /// 2 = 4.
        /// </summary>
        public static int GetMonitorCount(this MonitorsLayout monitorsLayout)
        {
            switch(monitorsLayout)
            {
                case MonitorsLayout.L2x2:
                case MonitorsLayout.L4x1:
                    return 4;

                case MonitorsLayout.L3x1:
                    return 3;

                case MonitorsLayout.L1x2:
                case MonitorsLayout.L2x1:
                    return 2;

                case MonitorsLayout.L1x1:
                    return 1;
            }

            return 0;
        }

        public static string GetLayoutText(this MonitorsLayout monitorsLayout)
        {
            switch(monitorsLayout)
            {
                case MonitorsLayout.L1x1:
                case MonitorsLayout.L1x2:
                case MonitorsLayout.L2x1:
                case MonitorsLayout.L3x1:
                case MonitorsLayout.L2x2:
                case MonitorsLayout.L4x1:
                    // Removes the "L" from the enum name, so L3x1 becomes "3x1", the same text
                    // GetLayoutValue accepts.
                    return monitorsLayout.ToString().Replace("L", string.Empty);
            }

            return string.Empty;
        }

        /// <summary>
        /// The match is exact and case-sensitive, so "3x1" gives L3x1 while "3X1", " 3x1" or a null
        /// string give MonitorsLayout.Unknown.
        /// </summary>
        public static MonitorsLayout GetLayoutValue(this string text)
        {
            switch (text)
            {
                case "1x1":
                    return MonitorsLayout.L1x1;
                case "1x2":
                    return MonitorsLayout.L1x2;
                case "2x1":
                    return MonitorsLayout.L2x1;
                case "3x1":
                    return MonitorsLayout.L3x1;
                case "2x2":
                    return MonitorsLayout.L2x2;
                case "4x1":
                    return MonitorsLayout.L4x1;
                default:
                    return MonitorsLayout.Unknown;
            }
        }
    }
}
