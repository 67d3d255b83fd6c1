namespace Solnerel.Rx
{
    ///  <summary>
    ///  Describes the impact of size constraints of rectangle to be drawn on to used font size that
    ///  during the rendering of the font.
    ///  </summary>
    public enum TextSizeContraint
    {
        ///  <summary>
        ///  Font size requests text to fit within the probable bounds of text when rendering start
        ///  to fit within the bouding box. It uses height and width of the bounding box.
        ///  </summary>
        CompleteRegion, 
        ///  <summary>
        ///  Font size requests text to fit within the probable bounds of text when rendering start
        ///  to fit within ninety percent of the bounding box. It uses height and width of the bounding box.
        ///  </summary>
        ThreeQuarterRegion,
        ///  <summary>
        ///  Font size requests text to fit within the probable bounds of text when rendering start
        ///  to fit within eighty percent of the bounding box. It uses height and width of the bounding box.
        ///  </summary>
        TwoThirdRegion,
        ///  <summary>
        ///  Font size requests text to fit within the probable bounds of text when rendering start
        ///  to fit within seventy percent of the bounding box. It uses height and width of the bounding box.
        ///  </summary>
        HalfRegion,
        ///  <summary>
        ///  Font size requests text to fit within the probable bounds of text when rendering start
        ///  to fit within sixty percent of the bounding box. It uses height and width of the bounding box.
        ///  </summary>
        OneThirdRegion,
        ///  <summary>
        ///  Font size requests text to fit within the probable bounds of text when rendering start
        ///  to fit within half of the bounding box. It uses height and width of the bounding box.
        ///  </summary>
        QuarterRegion,
        ///  <summary>
        ///  The font size is determined by smallest edge of the bounding rectangle
        ///  </summary>
        SmallestEdge,
        ///  <summary>
        ///  The font size will be computed independently of bounding box size. All font
        ///  text will fit into the bouding box
        ///  </summary>
        FitToText
    }
}
