/*
 * Classifies a Location by row (top, middle, bottom) and by column (left, center, right). Each
 * predicate is true for exactly three of the nine named positions, and every predicate returns
 * false for any value not listed.
 */
namespace Solnerel.Types
{
    public static class LocationExtensions
    {
        public static bool IsTop(this Location alignment)
        {
            switch (alignment)
            {
                case Location.TopLeft:
                case Location.TopCenter:
                case Location.TopRight:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each named position satisfies one row test and one column test: MiddleRight makes
        /// IsMiddle and IsRight true and the other four false.
        /// </summary>
        public static bool IsMiddle(this Location alignment)
        {
            switch (alignment)
            {
                case Location.MiddleLeft:
                case Location.MiddleCenter:
                case Location.MiddleRight:
                    return true;
            }

            return false;
        }

        public static bool IsBottom(this Location alignment)
        {
            switch (alignment)
            {
                case Location.BottomLeft:
                case Location.BottomCenter:
                case Location.BottomRight:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The column tests split the same nine values as the row tests, so one test of each kind
        /// picks out a single position. For example, IsBottom and IsCenter are both true only for
        /// BottomCenter.
        /// </summary>
        public static bool IsLeft(this Location alignment)
        {
            switch (alignment)
            {
                case Location.TopLeft:
                case Location.MiddleLeft:
                case Location.BottomLeft:
                    return true;
            }

            return false;
        }

        public static bool IsCenter(this Location alignment)
        {
            switch (alignment)
            {
                case Location.TopCenter:
                case Location.MiddleCenter:
                case Location.BottomCenter:
                    return true;
            }

            return false;
        }

        public static bool IsRight(this Location alignment)
        {
            switch (alignment)
            {
                case Location.TopRight:
                case Location.MiddleRight:
                case Location.BottomRight:
                    return true;
            }

            return false;
        }
    }
}
