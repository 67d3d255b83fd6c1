/*
 * Classifies a Location from a three-by-three alignment grid by its row (top, middle or bottom)
 * and by its column (left, center or right). Each method returns true for the three values named
 * in its switch and false for anything else. Each of the nine named values therefore belongs to
 * exactly one row and exactly one column. For example, TopRight gives true only from IsTop and
 * IsRight.
 */
namespace Solnerel.Types
{
    public static class LocationExtensions
    {
        public static bool IsTop(this Location alignment)
        {
            switch(alignment)
            {
                case Location.TopLeft:
                case Location.TopCenter:
                case Location.TopRight:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Together with IsCenter, this is true only for MiddleCenter.
        /// </summary>
        public static bool IsMiddle(this Location alignment)
        {
            switch(alignment)
            {
                case Location.MiddleLeft:
                case Location.MiddleCenter:
                case Location.MiddleRight:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsBottom(this Location alignment)
        {
            switch (alignment)
            {
                case Location.BottomLeft:
                case Location.BottomCenter:
                case Location.BottomRight:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Any value outside the nine named cases falls to default, so all six checks return false
        /// for it.
        /// </summary>
        public static bool IsLeft(this Location alignment)
        {
            switch (alignment)
            {
                case Location.TopLeft:
                case Location.MiddleLeft:
                case Location.BottomLeft:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsCenter(this Location alignment)
        {
            switch (alignment)
            {
                case Location.TopCenter:
                case Location.MiddleCenter:
                case Location.BottomCenter:
                    return true;

                default:
                    return false;
            }
        }

        public static bool IsRight(this Location alignment)
        {
            switch (alignment)
            {
                case Location.TopRight:
                case Location.MiddleRight:
                case Location.BottomRight:
                    return true;

                default:
                    return false;
            }
        }
    }
}
