/*
 * Limits on text size relative to a region or fitted to the text; the implicit values run from 0
 * (CompleteRegion) to 7.
 */
using Solnerel.Rx;

namespace Solnerel.Rx
{
    public enum TextSizeConstraint
    {
        CompleteRegion,
        ThreeQuarterRegion,
        TwoThirdRegion,
        HalfRegion,
        OneThirdRegion,
        QuarterRegion,
        SmallestEdge,
        FitToText,
    }
}
