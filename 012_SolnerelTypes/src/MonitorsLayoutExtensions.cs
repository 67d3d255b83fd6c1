/*
 * Translates a MonitorsLayout into its grid shape, its monitor count and a short text, and parses
 * that text back. The three orientation tests all derive from GetColumnsAndRowsCount.
 * GetMonitorCount and GetLayoutText keep their own switches, so a new layout must be added to each
 * switch and to GetLayoutValue.
 */
namespace Solnerel.Types
{
    public static class MonitorsLayoutExtensions
    {
        /// <summary>
        /// Wider than tall: L4x1 gives 4 columns and 1 row, so true; L2x2 gives false.
        /// </summary>
        public static bool IsHorizontal(this MonitorsLayout monitorsLayout)
        {
            uint nColumns;
            uint nRows;
            monitorsLayout.GetColumnsAndRowsCount(out nColumns, out nRows);
            return nColumns > nRows;
        }

        /// <summary>
        /// Taller than wide; among the listed layouts only L1x2 (1 column, 2 rows) qualifies.
        /// </summary>
        public static bool IsVertical(this MonitorsLayout monitorsLayout)
        {
            uint nColumns;
            uint nRows;
            monitorsLayout.GetColumnsAndRowsCount(out nColumns, out nRows);
            return nColumns < nRows;
        }

        /// <summary>
        /// True for L2x2 and L1x1, and also for any unlisted layout, because both counts then come
        /// back as zero.
        /// </summary>
        public static bool IsSquare(this MonitorsLayout monitorsLayout)
        {
            uint nColumns;
            uint nRows;
            monitorsLayout.GetColumnsAndRowsCount(out nColumns, out nRows);
            return nColumns == nRows;
        }

        /// <summary>
        /// Layout names give columns first, so L1x2 is one column over two rows. Any value not
        /// listed, Unknown included, sets both outputs to zero.
        /// </summary>
        public static void GetColumnsAndRowsCount(this MonitorsLayout monitorsLayout, out uint nColumns, out uint nRows)
        {
            switch (monitorsLayout)
            {
                case MonitorsLayout.L4x1:
                    nColumns = 4;
                    nRows = 1;
                    return;
                case MonitorsLayout.L3x1:
                    nColumns = 3;
                    nRows = 1;
                    return;
                case MonitorsLayout.L2x2:
                    nColumns = 2;
                    nRows = 2;
                    return;
                case MonitorsLayout.L1x2:
                    nColumns = 1;
                    nRows = 2;
                    return;
                case MonitorsLayout.L2x1:
                    nColumns = 2;
                    nRows = 1;
                    return;
                case MonitorsLayout.L1x1:
                    nColumns = 1;
                    nRows = 1;
                    return;
            }

            nColumns = 0;
            nRows = 0;
            return;
        }

        /// <summary>
        /// Each count equals columns times rows from GetColumnsAndRowsCount; for example, L2x2
        /// gives 2 * 2 = 4. Unlisted values give 0.
        /// </summary>
        public static int GetMonitorCount(this MonitorsLayout monitorsLayout)
        {
            switch (monitorsLayout)
            {
                case MonitorsLayout.L4x1:
                case MonitorsLayout.L2x2:
                    return 4;

                case MonitorsLayout.L3x1:
                    return 3;

                case MonitorsLayout.L2x1:
                case MonitorsLayout.L1x2:
                    return 2;

                case MonitorsLayout.L1x1:
                    return 1;
            }

            return 0;
        }

        public static string GetLayoutText(this MonitorsLayout monitorsLayout)
        {
            switch (monitorsLayout)
            {
                case MonitorsLayout.L1x1:
                case MonitorsLayout.L1x2:
                case MonitorsLayout.L2x1:
                case MonitorsLayout.L3x1:
                case MonitorsLayout.L2x2:
                case MonitorsLayout.L4x1:
                    // Strips every "L" from the enum name, so L3x1 becomes "3x1", the same text
                    // that GetLayoutValue accepts.
                    return monitorsLayout.ToString().Replace("L", string.Empty);
            }

            return string.Empty;
        }

        /// <summary>
        /// Matching is exact and case-sensitive, so "2X2" or " 2x2" give Unknown. A null string
        /// also falls through to Unknown without throwing.
        /// </summary>
        public static MonitorsLayout GetLayoutValue(this string text)
        {
            switch (text)
            {
                case "4x1":
                    return MonitorsLayout.L4x1;
                case "3x1":
                    return MonitorsLayout.L3x1;
                case "2x2":
                    return MonitorsLayout.L2x2;
                case "1x2":
                    return MonitorsLayout.L1x2;
                case "2x1":
                    return MonitorsLayout.L2x1;
                case "1x1":
                    return MonitorsLayout.L1x1;
            }

            return MonitorsLayout.Unknown;
        }
    }
}
