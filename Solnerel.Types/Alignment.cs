namespace Solnerel.Types
{
    /// <summary>
    /// Alignment within a range of values on target.
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        /// Indicates to crop or stretch from the left border, aligned like Center in the vertial axis.
        /// </summary>
        Left,

        /// <summary>
        /// Indicates to crop or stretch from the center border.
        /// </summary>
        Center,

        /// <summary>
        /// Indicates to crop or stretch from the right border, aligned like Center in the vertial axis.
        /// </summary>
        Right,

        // The names the receiver's on-screen messages use.
        Middle,
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
    }
}
