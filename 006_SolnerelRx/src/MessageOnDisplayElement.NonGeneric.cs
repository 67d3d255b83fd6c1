/*
 * Draws a block of white text lines on a black drawing module and feeds it to one compositor input
 * through a video link, placed by location and display rotation. Activate builds the drawing,
 * sized to the compositor frame and swapped for quarter turns, then the link, then calls Refresh.
 * Each property setter logs the change and calls Refresh, which stops the drawing, optionally lays
 * the text out again, and restarts the drawing when the message is shown and has text. Refresh
 * does nothing until Activate has run, and Deactivate releases the link before the drawing.
 */
using System;
using System.Linq;
using System.Reflection;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using static Solnerel.Device.NativeMethods;
using Solnerel.Types;
using log4net;
using Utilities.Device;
using Xmsl_Pivot = Solnerel.Device.NativeMethods.Xmsl_Pivot;
using Xmsl_VideoTransitEffect = Solnerel.Device.NativeMethods.Xmsl_VideoTransitEffect;
using Xmsl_ModLinkVideoParam = Solnerel.Device.NativeMethods.Xmsl_ModLinkVideoParam;
using ModLinkVideoActiveParams = Solnerel.Device.NativeMethods.ModLinkVideoActiveParams;

namespace Solnerel.Rx {
  public class MessageOnDisplayElement {

    private static readonly Log4NetExt Log = new Log4NetExt(LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType));

    /// <summary>
    /// Padding in pixels is the shorter compositor side divided by this, using integer division: a
    /// 1080-pixel side gives 1080 / 288 = 3.
    /// </summary>
    private static readonly uint MessagePaddingScreenRatioDivider = 288;

    /// <summary>
    /// Opaque white text and, below, opaque black background; both are passed by ref to native
    /// drawing calls, which C# does not allow for readonly fields.
    /// </summary>
    private static Xmsl_ArgbPixel messageTextColor = new Xmsl_ArgbPixel { Alpha = 255, Red = 255, Green = 255, Blue = 255 };

    private static Xmsl_ArgbPixel messageBackColor = new Xmsl_ArgbPixel { Alpha = 255, Red = 0, Green = 0, Blue = 0 };

    private readonly string messageName;

    /// <summary>
    /// Used as the destination port index of the link into the compositor.
    /// </summary>
    private readonly uint compositorIndex;

    private readonly uint compositorZOrder;

    private readonly XSession session;
   
    private string[] textLines;

    private bool doShowMessage;

    private MessageOnDisplayScreenHeightFontRatio fontRatio = MessageOnDisplayScreenHeightFontRatio.Small;

    private Location location;

    private Alignment alignment;

    /// <summary>
    /// Captured in Activate from the compositor, in unrotated compositor coordinates; it drives
    /// both padding and the message's final placement.
    /// </summary>
    private Xmsl_Size compositorFrameSize;

    /// <summary>
    /// The drawing and link below are null while inactive: Activate creates them and Deactivate
    /// releases and clears them.
    /// </summary>
    private XDrawing drawing;

    private XVideoLink linkToCompositor;

    /// <summary>
    /// Only stores settings; nothing is created or drawn until Activate.
    /// </summary>
    public MessageOnDisplayElement(XSession session, uint compositorIndex, uint compositorZOrder, string messageName, string[] textLines = null, bool doShowMessage = false, MessageOnDisplayScreenHeightFontRatio fontRatio = MessageOnDisplayScreenHeightFontRatio.Small, Location location = Location.TopLeft, Alignment alignment = Alignment.Left) {
      this.messageName = messageName;
      this.session = session;
      this.compositorIndex = compositorIndex;
      this.compositorZOrder = compositorZOrder;
      this.fontRatio = fontRatio;
      this.location = location;
      this.alignment = alignment;
      this.textLines = textLines;
      this.doShowMessage = doShowMessage;
    }

    public string[] TextLines {
      get {
        return textLines;
      }
      // Blank and whitespace lines are dropped, and an all-blank array becomes null, so "no text"
      // is always stored as null; this makes the reference check and SequenceEqual below skip
      // refreshes when the text has not really changed.
      set {
        var filteredArg = value?.Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
        if (filteredArg != null && filteredArg.Length == 0) {
          filteredArg = null;
        }

        if (textLines != filteredArg) {
          if (filteredArg == null || textLines == null || !textLines.SequenceEqual(filteredArg)) {
            var currTxt = TextLines == null ? "null" : string.Join("\", \"", TextLines);
            var newTxt = filteredArg == null ? "null" : string.Join("\", \"", filteredArg);
            Log.Debug($"MessageOnDisplayElement({messageName}).TextLines changed from ({currTxt}) to ({newTxt}).");
            textLines = filteredArg;
            Refresh(DoShowMessage, true, TextLines, FontRatio, Location, Alignment);
          }
        }
      }
    }

    public bool DoShowMessage {
      get {
        return doShowMessage;
      }

      // Showing or hiding only stops or starts the drawing, so Refresh is asked not to redraw the
      // text.
      set {
        if (doShowMessage != value) {
          Log.Debug($"{nameof(MessageOnDisplayElement)}({messageName}).{nameof(DoShowMessage)} changed from {DoShowMessage} to {value}.");
          doShowMessage = value;
          Refresh(DoShowMessage, false, TextLines, FontRatio, Location, Alignment);
        }
      }
    }

    public MessageOnDisplayScreenHeightFontRatio FontRatio {
      get {
        return fontRatio;
      }

      // This setter and the Location and Alignment setters below redraw, since font size,
      // placement and alignment all feed PrepareMessageText.
      set {
        if (fontRatio != value) {
          Log.Debug($"{nameof(MessageOnDisplayElement)}({messageName}).{nameof(FontRatio)} changed from {FontRatio} to {value}.");
          fontRatio = value;
          Refresh(DoShowMessage, true, TextLines, FontRatio, Location, Alignment);
        }
      }
    }

    public Location Location {
      get {
        return location;
      }

      set {
        if (location != value) {
          Log.Debug($"{nameof(MessageOnDisplayElement)}({messageName}).{nameof(Location)} changed from {Location} to {value}.");
          location = value;
          Refresh(DoShowMessage, true, TextLines, FontRatio, Location, Alignment);
        }
      }
    }

    public Alignment Alignment {
      get {
        return alignment;
      }

      set {
        if (alignment != value) {
          Log.Debug($"{nameof(MessageOnDisplayElement)}({messageName}).{nameof(Alignment)} changed from {Alignment} to {value}.");
          alignment = value;
          Refresh(DoShowMessage, true, TextLines, FontRatio, Location, Alignment);
        }
      }
    }

    /// <summary>
    /// Gates Refresh: values set before Activate are only stored and are applied by the Refresh
    /// that Activate makes.
    /// </summary>
    public bool IsActivated { get; private set; }

    /// <summary>
    /// A second call while active returns at once. The drawing must be created before the link,
    /// because the link takes it as its source.
    /// </summary>
    public void Activate(ref XCompositor compositor, Xmsl_Pivot orientation) {
      if (IsActivated) {
        return;
      }

      string newDrawingName = "MessageOnDisplayElement(" + messageName + ").Drawing";
      string newMessageVlName = "MessageOnDisplayElement(" + messageName + ").LinkToCompositor";

      // Create Messages Drawing
      compositorFrameSize = compositor.Parameters.m_oFrameSize;

      var frameRate = compositor.Parameters.m_oFrameRate;
      CreateMessageDrawing(session, newDrawingName, ref drawing, ref compositorFrameSize, ref frameRate, orientation);
      CreateMessageToCompositorLink(ref compositor, newMessageVlName, out linkToCompositor, drawing, compositorIndex, compositorZOrder, orientation);

      // Set before Refresh, which returns early while this is false.
      IsActivated = true;
      Refresh(DoShowMessage, true, TextLines, FontRatio, Location, Alignment);
    }

    /// <summary>
    /// If a native disconnect or destroy call fails, the wrapper is marked as disconnected or
    /// destroyed anyway, and both fields are cleared, so a later Activate builds new modules.
    /// </summary>
    public void Deactivate() {
      if (!IsActivated) {
        return;
      }

      if (linkToCompositor != null) {
        var ret = linkToCompositor.Disconnect();
        if (ret != LowLevelReturnCode.Xmsl_OK) {
          linkToCompositor.MarkAsDisconnected();
        }

        linkToCompositor = null;
      }

      if (drawing != null) {
        var ret = drawing.Destroy();
        if (ret != LowLevelReturnCode.Xmsl_OK) {
          drawing.MarkAsDestroyed();
        }

        drawing = null;
      }

      IsActivated = false;
    }

    /// <summary>
    /// Requires Activate to have created the drawing. It always stops the drawing first, so with
    /// doShow false or null text the drawing stays stopped and the message disappears.
    /// </summary>
    private void Refresh(bool doShow, bool doRedraw, string[] textLines, MessageOnDisplayScreenHeightFontRatio fontRatio, Location location, Alignment alignment) {
      if (!IsActivated) {
        return;
      }

      if (drawing.IsStarted) {
        drawing.Stop();
      }

      if (textLines != null) {
        if (doRedraw) {
          PrepareMessageText(drawing, linkToCompositor, textLines, fontRatio, location, alignment);
        }

        if (doShow) {
          drawing.Start(false, default(System.Threading.CancellationToken));
        }
      }
    }

    /// <summary>
    /// For no rotation or a half turn the drawing keeps the compositor size; otherwise width and
    /// height swap, e.g. a 1920×1080 frame with a quarter turn gives a 1080×1920 drawing. The new
    /// drawing is then filled with the background color and flushed.
    /// </summary>
    private LowLevelReturnCode CreateMessageDrawing(XSession xSession, string moduleName, ref XDrawing drawing, ref Xmsl_Size drawingSize, ref Xmsl_FrameRate drawingFrameRate, Xmsl_Pivot orientation) {
      drawing = new XDrawing(xSession) { Name = moduleName };

      if (orientation == Xmsl_Pivot.Xmsl_Pivot_NONE || orientation == Xmsl_Pivot.Xmsl_Pivot_ROT_180) {
        drawing.Parameters.m_oFrameSize = new Xmsl_Size(drawingSize.m_uiWidth, drawingSize.m_uiHeight);
      }
      else {
        drawing.Parameters.m_oFrameSize = new Xmsl_Size(drawingSize.m_uiHeight, drawingSize.m_uiWidth);
      }

      drawing.Parameters.m_oFrameRate = drawingFrameRate;
      var ret = drawing.Create();
      if (ret != LowLevelReturnCode.Xmsl_OK) {
        return ret;
      }

      if (drawing == null || !drawing.Exists) {
        Log.Warn($"XDrawing module {drawing?.Name ?? "(non-existent)"} is null or does not exists");
        return LowLevelReturnCode.Xmsl_ALREADY_EXISTS;
      }

      // The rectangle's position stays at the origin, so it covers the whole drawing.
      Xmsl_Rect tempRect = new Xmsl_Rect { m_oSize = drawing.Parameters.m_oFrameSize };
      ret = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref tempRect, ref messageBackColor);
      Log.Debug($"Xmsl_DrawSolidRectangle in {drawing.Name} returned {ret}");
      if (ret != LowLevelReturnCode.Xmsl_OK) {
        return ret;
      }
      ret = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);
      Log.Debug($"Xmsl_FlushDrawing of {drawing.Name} returned {ret}");
      return ret;
    }

    /// <summary>
    /// Builds the link but does not connect it; PrepareMessageText connects it once text has been
    /// laid out.
    /// </summary>
    private void CreateMessageToCompositorLink(ref XCompositor xCompositor, string linkName, out XVideoLink messageVideoLink, XDrawing drawing, uint destPort, uint zOrder, Xmsl_Pivot orientation) {
      messageVideoLink = new XVideoLink {
        Name = linkName,
        Source = drawing,
        Destination = xCompositor,
        DestinationPortIndex = destPort
      };
      messageVideoLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.Xmsl_VC_TRANSPARENCY | ModLinkVideoActiveParams.Xmsl_VC_ZORDER;
      messageVideoLink.Parameters.m_uiTransparency = 500;
      messageVideoLink.Parameters.m_uiZOrder = zOrder;

      // Pivot is marked as active only for rotated output; without it the link keeps only the
      // transparency and z-order flags.
      if (orientation != Xmsl_Pivot.Xmsl_Pivot_NONE) {
        messageVideoLink.Parameters.m_ePivot = orientation;
        messageVideoLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.Xmsl_VC_PIVOT;
      }

      // The message enters with a curtain effect lasting 150 ms.
      messageVideoLink.Transition.m_eStartVte = Xmsl_VideoTransitEffect.Xmsl_VTE_CURTAIN;
      messageVideoLink.Transition.m_uiVteDurationMsec = 150;
    }

    /// <summary>
    /// Clears the drawing, fits each line's font to the width, draws the lines in a padded box at
    /// the drawing origin, then disconnects the link, crops the source to that box, places it in
    /// the compositor by location and pivot, and reconnects.
    /// </summary>
    private void PrepareMessageText(XDrawing drawing, XVideoLink videoLink, string[] linesText, MessageOnDisplayScreenHeightFontRatio fontRatio, Location messagePos, Alignment lineBoxAlignment) {
      var filteredLinesTxt = linesText?.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();
      // With nothing to draw it returns before touching the drawing or the link, so the link keeps
      // its previous state.
      if (drawing == null || videoLink == null || filteredLinesTxt == null || filteredLinesTxt.Count == 0) {
        return;
      }

      using (var intervalWatch = new IntervalWatch("")) {
        LowLevelReturnCode ret;

        // The whole drawing is cleared first so text from an earlier layout cannot remain outside
        // the new box.
        var tempRect = new Xmsl_Rect { m_oSize = drawing.Parameters.m_oFrameSize };
        ret = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref tempRect, ref messageBackColor);

        var textPadding = new Xmsl_Size();

        // The shorter side is used so the layout is the same in any orientation. For 1920×1080
        // with Small (24): padding 3, maximum width 1080 − 6 = 1074, maximum line height 1080 / 24
        // − 6 = 39.
        uint shorterFrameSide = Math.Min(compositorFrameSize.m_uiHeight, compositorFrameSize.m_uiWidth);
        textPadding.m_uiWidth = textPadding.m_uiHeight = shorterFrameSide / MessagePaddingScreenRatioDivider;

        Xmsl_Size maxSingleLineSize = new Xmsl_Size();
        maxSingleLineSize.m_uiWidth = shorterFrameSide - 2 * textPadding.m_uiWidth;
        maxSingleLineSize.m_uiHeight = shorterFrameSide / (uint)fontRatio - 2 * textPadding.m_uiHeight;

        // Parallel arrays indexed by line: measured size, origin offset and chosen font height.
        var linesSize = new Xmsl_Size[filteredLinesTxt.Count];
        var linesPos = new Xmsl_Pos[filteredLinesTxt.Count];
        var linesFontSize = new uint[filteredLinesTxt.Count];
        for (int index = 0; index < filteredLinesTxt.Count; index++) {
          linesFontSize[index] = ComputeTextLineLayout(drawing.Handle, filteredLinesTxt[index] ?? string.Empty, maxSingleLineSize, maxSingleLineSize.m_uiHeight,
            out linesSize[index], out linesPos[index]);
        }

        // Width is the widest line plus padding on both sides. Height puts padding above each line
        // and below the last: two 39-pixel lines with padding 3 give 39 + 3 + 39 + 3 + 3 = 87.
        var messageBoxSize = new Xmsl_Rect { m_oSize = new Xmsl_Size {
          m_uiWidth = linesSize.Max(t => t.m_uiWidth) + 2 * textPadding.m_uiWidth,
          m_uiHeight = (uint)linesSize.Sum(t => t.m_uiHeight + textPadding.m_uiHeight) + textPadding.m_uiHeight
        } };

        for (int index = 0; index < filteredLinesTxt.Count; index++) {
          int lineBoxOriginX = 0;
          if (lineBoxAlignment == Alignment.Center) {
            lineBoxOriginX = (int)(messageBoxSize.m_oSize.m_uiWidth - linesSize[index].m_uiWidth) / 2;
          }
          else if (lineBoxAlignment == Alignment.Left) {
            // Since the box width is the widest line plus twice the padding, this is always the
            // padding, so every line starts at the same left edge.
            lineBoxOriginX = (int)(messageBoxSize.m_oSize.m_uiWidth - linesSize.Max(t => t.m_uiWidth) - textPadding.m_uiWidth);
          }
          else if (lineBoxAlignment == Alignment.Right) {
            lineBoxOriginX = (int)(messageBoxSize.m_oSize.m_uiWidth - linesSize[index].m_uiWidth - textPadding.m_uiWidth);
          }

          var lineRect = new Xmsl_Rect {
            m_oPos = new Xmsl_Pos {
              m_iX = lineBoxOriginX,
              m_iY = (int)(linesSize.Where((t, i) => i < index).Sum(t => t.m_uiHeight) + (index + 1) * textPadding.m_uiHeight)
            },
            m_oSize = linesSize[index]
          };
          var textLineLocation = lineRect.m_oPos;
          textLineLocation.m_iX += (int)linesPos[index].m_iX; // Adjust for letters that can go out of display (e.g. the 'J')
          textLineLocation.m_iY += (int)linesPos[index].m_iY; // Adjust for letters that can go out of display (e.g. the 'J')
          ret = NativeMethods.Xmsl_DrawText(drawing.Handle, filteredLinesTxt[index], linesFontSize[index], ref textLineLocation, ref messageTextColor,
            ref tempRect, true);
          Log.Debug($"{messageName}: Xmsl_DrawText (line {index}) on MessageDrawing returned {ret}");
        }

        ret = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);
        Log.Debug($"Xmsl_FlushDrawing on MessageDrawing returned {ret}");

        // The link is taken down while its crop and destination are changed and is brought back up
        // by Connect at the end.
        videoLink.Disconnect();

        videoLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.Xmsl_VC_SRC_CROP_RECT | ModLinkVideoActiveParams.Xmsl_VC_DST_RECT;
        videoLink.Parameters.m_oSrcRect = messageBoxSize;

        var x = 0;
        int y = 0;
        // Chooses the destination corner in compositor coordinates. With no pivot, a 1920×1080
        // frame and an 87-pixel-high, 506-pixel-wide box at center and middle gives x = 707, y =
        // 496. For quarter turns the box's height spans x and its width spans y, and the location
        // sides map to rotated edges, e.g. with ROT_270 Right is y = 0 and Left is the bottom. A
        // location side that matches no branch leaves that coordinate at 0.
        if (videoLink.Parameters.m_ePivot == Xmsl_Pivot.Xmsl_Pivot_NONE) {
          if (messagePos.IsLeft()) {
            x = 0;
          }
          else if (messagePos.IsCenter()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiWidth) / 2;
          }
          else if (messagePos.IsRight()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiWidth);
          }

          if (messagePos.IsTop()) {
            y = 0;
          }
          else if (messagePos.IsMiddle()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiHeight) / 2;
          }
          else if (messagePos.IsBottom()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiHeight);
          }
        }
        if (videoLink.Parameters.m_ePivot == Xmsl_Pivot.Xmsl_Pivot_ROT_270) {
          if (messagePos.IsTop()) {
            x = 0;
          }
          else if (messagePos.IsMiddle()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiHeight) / 2;
          }
          else if (messagePos.IsBottom()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiHeight);
          }

          if (messagePos.IsLeft()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiWidth);
          }
          else if (messagePos.IsCenter()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiWidth) / 2;
          }
          else if (messagePos.IsRight()) {
            y = 0;
          }
        }
        if (videoLink.Parameters.m_ePivot == Xmsl_Pivot.Xmsl_Pivot_ROT_90) {
          if (messagePos.IsTop()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiHeight);
          }
          else if (messagePos.IsMiddle()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiHeight) / 2;
          }
          else if (messagePos.IsBottom()) {
            x = 0;
          }

          if (messagePos.IsLeft()) {
            y = 0;
          }
          else if (messagePos.IsCenter()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiWidth) / 2;
          }
          else if (messagePos.IsRight()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiWidth);
          }
        }
        if (videoLink.Parameters.m_ePivot == Xmsl_Pivot.Xmsl_Pivot_ROT_180) {
          if (messagePos.IsLeft()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiWidth);
          }
          else if (messagePos.IsCenter()) {
            x = (int)(compositorFrameSize.m_uiWidth - messageBoxSize.m_oSize.m_uiWidth) / 2;
          }
          else if (messagePos.IsRight()) {
            x = 0;
          }

          if (messagePos.IsTop()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiHeight);
          }
          else if (messagePos.IsMiddle()) {
            y = (int)(compositorFrameSize.m_uiHeight - messageBoxSize.m_oSize.m_uiHeight) / 2;
          }
          else if (messagePos.IsBottom()) {
            y = 0;
          }
        }

        // For quarter turns the destination rectangle swaps width and height, e.g. a 506×87 box
        // lands as 87×506.
        var isQuarterTurn = videoLink.Parameters.m_ePivot == Xmsl_Pivot.Xmsl_Pivot_ROT_90 || videoLink.Parameters.m_ePivot == Xmsl_Pivot.Xmsl_Pivot_ROT_270;
        var dstSize = isQuarterTurn ? new Xmsl_Size(messageBoxSize.m_oSize.m_uiHeight, messageBoxSize.m_oSize.m_uiWidth) : messageBoxSize.m_oSize;
        videoLink.Parameters.m_oDstRect = new Xmsl_Rect { m_oPos = new Xmsl_Pos { m_iX = x, m_iY = y }, m_oSize = dstSize };
        videoLink.Connect();
      }
    }

    /// <summary>
    /// Measures the line at initialFontHeight and then one pixel smaller each pass, returning the
    /// first height whose width fits. Only width is checked. Heights down to 11 are tried, and a
    /// single attempt is still made when the start is 10 or less. If nothing fits it returns 0, and
    /// lineSize and lineOrigin hold the last measurement.
    /// </summary>
    private uint ComputeTextLineLayout(ulong handle, string lineText, Xmsl_Size maxSingleLineSize, uint initialFontHeight, out Xmsl_Size lineSize, out Xmsl_Pos lineOrigin) {
      using (var intervalWatch = new IntervalWatch("")) {
        uint fontHeight = 0;
        do {
          Xmsl_Pos offset;
          NativeMethods.Xmsl_GetTextSize(handle, lineText, initialFontHeight, out lineSize, out lineOrigin, out offset);
          if (lineSize.m_uiWidth <= maxSingleLineSize.m_uiWidth) {
            fontHeight = initialFontHeight;
          }

          if (fontHeight != 0) {
            break;
          }
        } while (--initialFontHeight > 10);
        return fontHeight;
      }
    }
  }

}
