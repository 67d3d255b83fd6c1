/*
 * Renders one or more lines of white-on-black text into a native drawing surface and sends it
 * through a video link into a compositor port. The text is placed inside a bounding region
 * according to location flags, alignment and screen pivot. The constructor only records settings.
 * Activate must be called with a compositor and region before anything is drawn, because it
 * creates the drawing surface, then the link, then lays out and shows the text. The setters for
 * text, location, alignment and visibility re-run PrepareText and ConformToVisibilityState, which
 * do nothing until the element is activated. Layout measures text with one static 1x1 drawing
 * shared by all instances, fits every line to one font height, and caches the result until the
 * text, the pivot or the activation state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppAndDevice;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using NLog;
using Utilities.Internal.Shared;

namespace Solnerel.Rx;

/// <summary>
/// Repeated Activate or Deactivate calls are ignored, and after Deactivate a new Activate builds a
/// fresh surface and link.
/// </summary>
public class TextOnDisplayElement
{
    private static readonly LoggerExt Log = new(LogManager.GetCurrentClassLogger());

    //1080: 3 (384), 720: 2 (360), 576: 2 (240)
    private static readonly uint PaddingScreenRatioDivider = 288;

    /// <summary>
    /// Kept as mutable statics rather than readonly because they are passed by ref to the native
    /// drawing calls; every instance draws with the same white foreground.
    /// </summary>
    private static NativeMethods.Xmsl_ArgbPixel textForeGroundColor = new()
    {
        Alpha = 255,
        Red = 255,
        Green = 255,
        Blue = 255
    };

    /// <summary>
    /// Fills the whole frame before each redraw, so it both erases the previous text and forms the
    /// box behind the lines.
    /// </summary>
    private static NativeMethods.Xmsl_ArgbPixel textBackgroundColor = new()
    {
        Alpha = 255,
        Red = 0,
        Green = 0,
        Blue = 0
    };

    /// <summary>
    /// Set by the first constructor whose Create call returns 0, then shared by all instances only
    /// for measuring text; if creation fails it stays null and the next constructor tries again,
    /// while ComputeTextLineLayout dereferences it without a check.
    /// </summary>
    private static XDrawing? textSizeUtilityDrawing = null;
    /// <summary>
    /// Input port of the compositor that the link feeds; compositorZOrder is written into the link
    /// as its z-order.
    /// </summary>
    private readonly uint compositorIndex;
    private readonly uint compositorZOrder;
    private readonly XSession session;
    /// <summary>
    /// Never holds an empty array: the setter turns empty or blank-only input into null, and
    /// ConformToVisibilityState treats null as nothing to show.
    /// </summary>
    private string[]? textLines;
    /// <summary>
    /// Layout cached by PrepareText so unchanged text is not measured again; cleared whenever the
    /// region or pivot changes so the next PrepareText recomputes it.
    /// </summary>
    private TextDrawingData? lastVisibleTextData;
    /// <summary>
    /// doShow is the caller's request; forceHidden overrides it and also stops PrepareText from
    /// redrawing.
    /// </summary>
    private bool doShow;
    private bool forceHidden;
    /// <summary>
    /// Per-axis sizing rules read by DefineDrawingSurface and SetOrientation; fixed at
    /// construction.
    /// </summary>
    private TextSizeConstraint widthConstraint;
    private TextSizeConstraint heightConstraint;
    private TextOnDisplayLocation location;
    private Types.Alignment alignment;
    /// <summary>
    /// Region the text is placed in; set by Activate and cleared by Deactivate, so the members that
    /// dereference it with ! rely on the element being activated.
    /// </summary>
    private Types.Rectangle? boundingRegion;

    /// <summary>
    ///  Size that the drawing must fit in, for the width and height.
    ///  The drawing MAY be greater than this size otherwise.
    /// </summary>
    private Types.Size? drawingConstraintSize;
    /// <summary>
    /// Null before activation, after deactivation, or after a failed Create; the drawing and
    /// visibility paths return early on null.
    /// </summary>
    private XDrawing? textDrawing;
    /// <summary>
    /// PrepareText disconnects and reconnects this link on every redraw so that new source and
    /// destination rectangles take effect.
    /// </summary>
    private XVideoLink? linkToCompositor;
    /// <summary>
    /// Written into the link as its pivot, and it decides which side of the region a fractional
    /// size constraint is taken from.
    /// </summary>
    private NativeMethods.Xmsl_Pivot orientation;
    private XCompositor? compositor;
    /// <summary>
    /// Its numeric value divides the region height to give the starting font budget in
    /// ComputeTextBoundaries; the constructor always overwrites this default.
    /// </summary>
    private TextOnDisplayScreenHeightFontRatio fontRatio = TextOnDisplayScreenHeightFontRatio.Small;

    /// <summary>
    /// Only stores settings and lazily creates the shared measuring drawing; no surface or link
    /// exists until Activate.
    /// </summary>
    public TextOnDisplayElement(XSession session, uint compositorIndex, uint compositorZOrder, string messageName,
        TextOnDisplayScreenHeightFontRatio fontRatio,
        TextSizeConstraint widthConstraint,
        TextSizeConstraint heightConstraint)
    {
        Name = messageName;
        this.session = session;
        this.compositorIndex = compositorIndex;
        this.compositorZOrder = compositorZOrder;
        this.fontRatio = fontRatio;
        this.widthConstraint = widthConstraint;
        this.heightConstraint = heightConstraint;

        // A 1x1 frame is enough because this drawing is only handed to Xmsl_GetTextSize and is
        // never linked or started here.
        if (textSizeUtilityDrawing == null)
        {
            var newTextSizeUtilityDrawing = new XDrawing(session)
            {
                Name = "TextSizeUtility",
            };
            newTextSizeUtilityDrawing.Parameters.m_oFrameSize = new NativeMethods.Xmsl_Size(1, 1);
            newTextSizeUtilityDrawing.Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate(1, 1);
            var createStatus = newTextSizeUtilityDrawing.Create();
            if (createStatus == 0)
            {
                textSizeUtilityDrawing = newTextSizeUtilityDrawing;
            }
        }
    }

    public virtual string[]? TextLines
    {
        get => textLines;
        set
        {
            // Blank and whitespace-only lines are dropped, so { "A", " ", "B" } is stored as {
            // "A", "B" }.
            var newLines = value?.Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
            if (newLines.IsNullOrEmpty())
            {
                newLines = null;
            }

            // Reference check first, then content check, so assigning an equal array with a new
            // identity neither logs nor redraws.
            if (textLines != newLines)
            {
                if (newLines is null || textLines is null ||
                    !textLines.SequenceEqual(newLines))
                {
                    // Reads the property before the assignment below, so this is the previous
                    // value.
                    var oldMsg = TextLines is not null ? string.Join("\", \"", TextLines) : "null";
                    var newMsg = newLines   is not null ? string.Join("\", \"", newLines) : "null";
                    Log.Debug($"{nameof(TextOnDisplayElement)}({Name}).{nameof(TextLines)} " +
                              $"changed from ({oldMsg}) to ({newMsg}).");
                    textLines = newLines;
                    // Redraw first, then show or hide, so the surface already holds the new text
                    // when it is started; with null text PrepareText returns early and
                    // ConformToVisibilityState stops the drawing.
                    PrepareText();

                    ConformToVisibilityState();
                }
            }
        }
    }

    /// <summary>
    /// Only toggles visibility: PrepareText has already drawn the text, so no redraw is needed.
    /// </summary>
    public virtual bool DoShow
    {
        get => doShow;
        set
        {
            if (doShow != value)
            {
                Log.Debug($"{nameof(TextOnDisplayElement)}({Name}).{nameof(DoShow)} changed from {doShow} to {value}.");
                doShow = value;

                ConformToVisibilityState();
            }
        }
    }

    /// <summary>
    /// True only while the drawing is started, which ConformToVisibilityState does only when
    /// activated, shown, not forced hidden and with text.
    /// </summary>
    public bool IsVisible => textDrawing?.IsStarted ?? false;

    /// <summary>
    /// A change re-runs PrepareText, which recomputes the destination rectangle and reconnects the
    /// link; before activation the value is only stored and takes effect in Activate.
    /// </summary>
    public virtual TextOnDisplayLocation Location
    {
        get => location;
        set
        {
            if (location != value)
            {
                Log.Debug($"{nameof(TextOnDisplayElement)}({Name}).{nameof(Location)} changed from {Location} to {value}.");
                location = value;
                PrepareText();
            }
        }
    }

    /// <summary>
    /// Affects only where each line sits inside the surface, not the cached sizes, so PrepareText
    /// can reuse a cached layout with a new alignment.
    /// </summary>
    public virtual Types.Alignment Alignment
    {
        get => alignment;
        set
        {
            if (alignment != value)
            {
                Log.Debug($"{nameof(TextOnDisplayElement)}({Name}).{nameof(Alignment)} changed from {Alignment} to {value}.");
                alignment = value;
                PrepareText();
            }
        }
    }

    public bool IsActivated { get; private set; }

    protected string Name { get; private set; }

    public virtual void Activate(XCompositor compositor, Types.Rectangle? region)
    {
        if (IsActivated)
        {
            return;
        }

        // drawingConstraintSize must exist before DefineDrawingSurface, which writes its Width and
        // Height for constrained axes.
        boundingRegion = region;
        this.compositor = compositor;
        drawingConstraintSize = new Types.Size();

        // Surface before link: the link takes textDrawing as its source at the moment it is built.
        DefineDrawingSurface();
        CreateMessageToCompositorLink();

        // Set before PrepareText, which returns immediately while not activated.
        IsActivated = true;

        // Force update.
        PrepareText();

        ConformToVisibilityState();
    }

    public virtual void Deactivate()
    {
        if (!IsActivated)
        {
            return;
        }

        // The cached layout depends on the region dropped here, so it is cleared as well.
        lastVisibleTextData = null;
        boundingRegion = null;
        drawingConstraintSize = null;

        // The link is released before its source drawing. When Disconnect or Destroy reports
        // failure, the object is marked as released anyway and the reference is dropped, so a
        // later Activate builds fresh ones.
        if (linkToCompositor is not null)
        {
            if (linkToCompositor.Disconnect() != Types.LowLevelReturnCode.Success)
            {
                linkToCompositor.MarkAsDisconnected();
            }
            linkToCompositor = null;
        }

        if (textDrawing is not null)
        {
            if (textDrawing.Destroy() != Types.LowLevelReturnCode.Success)
            {
                textDrawing.MarkAsDestroyed();
            }
            textDrawing = null;
        }

        IsActivated = false;
    }

    public virtual void SetOrientation(NativeMethods.Xmsl_Pivot orientation)
    {
        // Logs on every call but acts only on a real change; while not activated, the new pivot is
        // just stored for the next Activate.
        Log.Debug($"[STORY] {nameof(TextOnDisplayElement)}({Name}) Orientation changed from {this.orientation} to {orientation}");
        if (orientation != this.orientation)
        {
            this.orientation = orientation;
            if (IsActivated)
            {
                // The link carries the pivot, so it is always rebuilt.
                if (linkToCompositor is not null)
                {
                    if (linkToCompositor.Disconnect() != Types.LowLevelReturnCode.Success)
                    {
                        linkToCompositor.MarkAsDisconnected();
                    }
                    linkToCompositor = null;
                }

                // The surface is rebuilt only when at least one axis uses a fractional constraint,
                // because that fraction is taken from the region width or height depending on the
                // pivot; FitToText and SmallestEdge sizes do not depend on the pivot. && binds
                // tighter than ||, so each pair of lines tests one axis.
                if (widthConstraint != TextSizeConstraint.FitToText
                    && widthConstraint != TextSizeConstraint.SmallestEdge
                || heightConstraint != TextSizeConstraint.FitToText
                    && heightConstraint != TextSizeConstraint.SmallestEdge)
                {
                    // Text must be rendered on a canvas that has the dimensions reflecting the orientation.
                    Log.Debug($"[STORY] {nameof(TextOnDisplayElement)}({Name}) Text surface will be recreated to reflect orientation change.");
                    if (textDrawing is not null)
                    {
                        if (textDrawing.Destroy() != Types.LowLevelReturnCode.Success)
                        {
                            textDrawing.MarkAsDestroyed();
                        }
                        textDrawing = null;
                    }
                    DefineDrawingSurface();
                }

                // Reset for recomputing the message size and position.
                lastVisibleTextData = null;

                // Order matters: the link needs the new surface as its source, and PrepareText
                // connects the link only after setting its rectangles.
                CreateMessageToCompositorLink();
                PrepareText();
                ConformToVisibilityState();
            }
        }
    }

    /// <summary>
    /// No change check, so every call redraws and re-evaluates visibility. While hidden,
    /// PrepareText returns early, so text set in the meantime is drawn once hiding is lifted.
    /// </summary>
    public virtual void ForceHidden(bool hidden)
    {
        forceHidden = hidden;
        PrepareText();
        ConformToVisibilityState();
    }

    /// <summary>
    /// Reports where the compositor places the text, and only while the drawing is started;
    /// otherwise it returns false with a zeroed rectangle. A started drawing implies an activated
    /// element, whose link is non-null.
    /// </summary>
    public bool GetRegion(out NativeMethods.Xmsl_Rect destinationRect)
    {
        if (textDrawing?.IsStarted ?? false)
        {
            destinationRect = linkToCompositor!.Parameters.m_oDstRect;
            return true;
        }

        destinationRect = default;
        return false;
    }

    /// <summary>
    /// Start and Stop are called only on a state change, so repeated calls are cheap and log once
    /// per transition.
    /// </summary>
    private void ConformToVisibilityState()
    {
        if (!IsActivated || textDrawing is null)
        {
            return;
        }

        // A null TextLines covers both no text and all-blank text, because the setter stores null
        // in both cases.
        if (!forceHidden && doShow && TextLines is not null)
        {
            if (!textDrawing!.IsStarted)
            {
                textDrawing!.Start(false);
                Log.Info($"[STORY] {nameof(TextOnDisplayElement)}({Name}) shown with message \"{string.Join("(NL)", TextLines)}\"");
            }
        }
        else if (textDrawing!.IsStarted)
        {
            textDrawing.Stop();
            Log.Info($"[STORY] {nameof(TextOnDisplayElement)}({Name}) hidden");
        }
    }

    /// <summary>
    /// Creates textDrawing with a frame sized per axis by its constraint, records in
    /// drawingConstraintSize the space that PrepareText's offsets may use, and paints the frame
    /// with the background. Callers here ignore the returned status; a failed Create leaves
    /// textDrawing null, which the other paths check.
    /// </summary>
    private Types.LowLevelReturnCode DefineDrawingSurface()
    {
        NativeMethods.Xmsl_Size textSize = default;

        if (widthConstraint == TextSizeConstraint.FitToText && heightConstraint == TextSizeConstraint.FitToText)
        {
            // Text is rendered without constraints on surface dimension.
            textSize = GetTextSize();
            // Both axes fit the text: the frame is the padded text size measured against the
            // compositor frame width, and the offset limit is the whole region.
            drawingConstraintSize = boundingRegion!.GetSize(); // Skip clamping inside surface
        }
        else
        {
            if (widthConstraint == TextSizeConstraint.FitToText)
            {
                // Width only: the frame width is the measured text width, and the offset check
                // uses the full region width.
                textSize.m_uiWidth = GetTextSize().m_uiWidth;
                drawingConstraintSize!.Width = boundingRegion!.GetSize().Width; // Skip clamping first width inside surface
            }
            else if(widthConstraint == TextSizeConstraint.SmallestEdge)
            {
                // Square side: a 1920x1080 region gives 1080 for this axis, whatever the pivot.
                textSize.m_uiWidth = (uint)Math.Min(boundingRegion!.GetSize().Width, boundingRegion!.GetSize().Height);
                drawingConstraintSize!.Width = (int)textSize.m_uiWidth; // Skip clamping first width inside surface
            }
            else
            {
                // Coerce text width to a fraction of the available bounding region
                int wConstraint = orientation is NativeMethods.Xmsl_Pivot._0 or NativeMethods.Xmsl_Pivot._180
                    ? boundingRegion!.GetSize().Width
                    : boundingRegion!.GetSize().Height;

                // With pivot 90 or 270 the frame's width lies along the region's height, so the
                // fraction is taken from the height instead; a 1920x1080 region with HalfRegion at
                // pivot 90 gives 1080 / 2 = 540.
                textSize.m_uiWidth = (uint)ApplyTextContraint(wConstraint, widthConstraint);
                drawingConstraintSize!.Width = (int)textSize.m_uiWidth;
            }

            if (heightConstraint == TextSizeConstraint.FitToText)
            {
                textSize.m_uiHeight = GetTextSize().m_uiHeight;
                drawingConstraintSize!.Height = boundingRegion!.GetSize().Height; // Skip clamping height inside surface
            }
            else if(heightConstraint == TextSizeConstraint.SmallestEdge)
            {
                textSize.m_uiHeight = (uint)Math.Min(boundingRegion!.GetSize().Width, boundingRegion!.GetSize().Height);
                drawingConstraintSize!.Height = (int)textSize.m_uiHeight; // Skip clamping first width inside surface
            }
            else
            {
                // Coerce text height to a fraction of the available bounding region
                int hConstraint = orientation is NativeMethods.Xmsl_Pivot._0 or NativeMethods.Xmsl_Pivot._180
                    ? boundingRegion!.GetSize().Height
                    : boundingRegion!.GetSize().Width;

                // Mirrors the width case: at pivot 0 or 180, TwoThirdRegion on a 1080-high region
                // gives 720.
                textSize.m_uiHeight = (uint)ApplyTextContraint(hConstraint, heightConstraint);
                drawingConstraintSize!.Height = (int)textSize.m_uiHeight;
            }
        }

        var drawingName = $"TextOnDisplayElement({Name}).Drawing";

        textDrawing = new XDrawing(session)
        {
            Name = drawingName,
        };
        textDrawing.Parameters.m_oFrameSize = textSize;
        textDrawing.Parameters.m_oFrameRate = new NativeMethods.Xmsl_FrameRate(4, 1);

        // On failure the reference is dropped so that no member uses a drawing that was never
        // created.
        var status = textDrawing.Create();
        if (status != Types.LowLevelReturnCode.Success)
        {
            Log.Warn($"XDrawing module {textDrawing?.Name??"(non-existent)"} failed creation.");
            textDrawing = null;
            return status;
        }

        Log.Debug($"{Name} Size of {textDrawing.Name} {textDrawing.Parameters.m_oFrameSize}");
        // Default position with the frame's size, so the fill covers the entire frame.
        NativeMethods.Xmsl_Rect bgRect = new() { m_oSize = textDrawing.Parameters.m_oFrameSize };
        status = NativeMethods.Xmsl_DrawSolidRectangle(textDrawing.Handle, ref bgRect, ref textBackgroundColor);
        Log.Debug($"Xmsl_DrawSolidRectangle in {textDrawing.Name} returned {status}");
        if (status != Types.LowLevelReturnCode.Success)
        {
            return status;
        }

        // Flush commits the fill to the surface, and its status is what the method returns.
        status = NativeMethods.Xmsl_FlushDrawing(textDrawing.Handle);
        Log.Debug(
            $"Xmsl_FlushDrawing of {textDrawing.Name} returned {status}");
        return status;
    }

    /// <summary>
    /// Builds the link but does not connect it; PrepareText sets its rectangles and connects it.
    /// Parameters are enabled through m_uiActiveParams, and the pivot is written and enabled only
    /// for a non-zero orientation.
    /// </summary>
    private void CreateMessageToCompositorLink()
    {
        var linkName = $"TextOnDisplayElement({Name}).LinkToCompositor";
        linkToCompositor = new XVideoLink
        {
            Name = linkName,
            Source = textDrawing,
            Destination = compositor,
            DestinationPortIndex = compositorIndex
        };
        // Color Key | Transparency | Pivot | zOrder
        linkToCompositor.Parameters.m_uiActiveParams = NativeMethods.ModLinkVideoActiveParams.ColorKeyTransparency | NativeMethods.ModLinkVideoActiveParams.Zorder;
        linkToCompositor.Parameters.m_uiTransparency = 500;
        linkToCompositor.Parameters.m_uiZOrder = compositorZOrder;

        if (orientation != NativeMethods.Xmsl_Pivot._0)
        {
            linkToCompositor.Parameters.m_ePivot = orientation;
            linkToCompositor.Parameters.m_uiActiveParams |= NativeMethods.ModLinkVideoActiveParams.Pivot;
        }
    }

    /// <summary>
    /// Draws the lines into the surface, then computes where the compositor should place them and
    /// reconnects the link. It returns early while not activated, hidden, without text or without a
    /// surface; showing and hiding are left to ConformToVisibilityState.
    /// </summary>
    private void PrepareText()
    {
        var textLineList = TextLines?.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();

        if (!IsActivated || textLineList.IsNullOrEmpty() || forceHidden || textDrawing is null)
        {
            return;
        }

        var intervalWatch = new Utilities.Device.IntervalWatch();
        try
        {
            // Erases the previous text by filling the full frame with the background.
            NativeMethods.Xmsl_Rect backgroundRect = new() { m_oSize = textDrawing!.Parameters.m_oFrameSize };
            var status = NativeMethods.Xmsl_DrawSolidRectangle(textDrawing!.Handle, ref backgroundRect, ref textBackgroundColor);
            Log.Debug(Name ?? "");

            NativeMethods.Xmsl_Rect usedBoundsWithPadding;
            NativeMethods.Xmsl_Size textPadding;
            NativeMethods.Xmsl_Size[] lineSizes;
            NativeMethods.Xmsl_Pos[] lineOrigins;
            UInt32[] lineFontHeights;

            // Reuse requires the same lines in the same order. Alignment and location are applied
            // fresh below, so they can change without a new measurement.
            if (lastVisibleTextData?.IsSameText(textLineList) ?? false)
            {
                Log.Debug($"Can reuse data for {Name}, text is the same as previously shown.");
                (_, usedBoundsWithPadding, textPadding, lineSizes, lineOrigins, lineFontHeights) = lastVisibleTextData;
            }
            else
            {
                // drawingConstraintSize.Width bounds each line's width, so fractional and
                // SmallestEdge widths shrink the font rather than clip it.
                ComputeTextBoundaries((uint)drawingConstraintSize!.Width, textLineList!,
                    out usedBoundsWithPadding, out textPadding,
                    out lineSizes, out lineOrigins, out lineFontHeights);
                lastVisibleTextData = new TextDrawingData(textLineList!, usedBoundsWithPadding, textPadding, lineSizes, lineOrigins, lineFontHeights);
            }

            Log.Debug($"{Name} Size of text {usedBoundsWithPadding.m_oSize} to render in {textDrawing!.Name}");
            for (var index = 0; index < textLineList!.Count; index++)
            {
                int startX = 0;
                if (Alignment != Types.Alignment.LeftAlignment
                    && Alignment != Types.Alignment.RightAlignment
                    && Alignment != Types.Alignment.AbsoluteRightAlignment)
                {
                    startX = Math.Max((int)(usedBoundsWithPadding.m_oSize.m_uiWidth - lineSizes[index].m_uiWidth) / 2, 0);
                }
                else if (Alignment == Types.Alignment.LeftAlignment)
                {
                    // Each line starts at the left padding.
                    startX = (int)textPadding.m_uiWidth;
                }
                else if (Alignment == Types.Alignment.RightAlignment)
                {
                    // RightAlignment uses the widest line for every line, so the block sits
                    // against the right padding while the lines stay left-aligned inside it:
                    // bounds 500, widest 494 and padding 3 give 3 for all lines.
                    startX = Math.Max((int)((usedBoundsWithPadding.m_oSize.m_uiWidth
                                                - lineSizes.Max(t => t.m_uiWidth))
                                               - textPadding.m_uiWidth), 0);
                }
                else if (Alignment == Types.Alignment.AbsoluteRightAlignment)
                {
                    startX = Math.Max((int)(usedBoundsWithPadding.m_oSize.m_uiWidth
                                            - lineSizes[index].m_uiWidth
                                            - textPadding.m_uiWidth), 0);
                }

                NativeMethods.Xmsl_Rect destinationRect = new()
                {
                    m_oPos = new NativeMethods.Xmsl_Pos()
                    {
                        m_iX = startX,
                        m_iY = (int)(lineSizes.Where((t, i) => i < index)
                                        .Sum(t => (long)t.m_uiHeight)
                                    + ((index + 1) * (long)textPadding.m_uiHeight))
                    },
                    m_oSize = lineSizes[index]
                };
                NativeMethods.Xmsl_Pos pos = destinationRect.m_oPos;
                // Adds the origin offset reported when the line was measured, so the glyphs land
                // in the rectangle computed above.
                pos.m_iX += lineOrigins[index].m_iX;
                pos.m_iY += lineOrigins[index].m_iY;

                // Each line is drawn with its own chosen font height and the full-frame rectangle;
                // the status is only logged.
                status = NativeMethods.Xmsl_DrawText(textDrawing.Handle, textLineList[index],
                    lineFontHeights[index], ref pos, ref textForeGroundColor, ref backgroundRect, true);
                Log.Debug(
                    $"{Name}: " +
                    $"Xmsl_DrawText (line {index}) on MessageDrawing returned {status}");
            }

            status = NativeMethods.Xmsl_FlushDrawing(textDrawing.Handle);
            Log.Debug(
                $"Xmsl_FlushDrawing on MessageDrawing returned {status}");

            // ---------- Prepare and route message:
            linkToCompositor!.Disconnect();

            // The link was disconnected just above so that these rectangles take effect on the
            // Connect at the end; that Disconnect status is not checked.
            linkToCompositor.Parameters.m_uiActiveParams |=
                NativeMethods.ModLinkVideoActiveParams.SourceRectangle
                // Destination rect instead of final position
                // => we want to let compositor do its job
                | NativeMethods.ModLinkVideoActiveParams.DestinationRectangle;

            // Only the padded text area, starting at the frame origin, is sent, so the rest of a
            // larger frame is cut off.
            linkToCompositor.Parameters.m_oSrcRect = usedBoundsWithPadding;

            // Text Location:
            int xTmp = 0, yTmp = 0, offset = 0;

            // The offset is a fraction of the region's shorter side; on 1920x1080 the four sizes
            // give 45, 60, 90 and 180. If several offset flags are set, the first one tested wins.
            if ((Location & TextOnDisplayLocation.OffsetMask) != 0)
            {
                uint screenMinWidthHeight = (uint)Math.Min(boundingRegion!.GetSize().Height,
                    boundingRegion.GetSize().Width);

                if (Location.HasFlag(TextOnDisplayLocation.SmallOffset))
                {
                    offset = (int)screenMinWidthHeight / 24;
                }
                else if (Location.HasFlag(TextOnDisplayLocation.MediumOffset))
                {
                    offset = (int)screenMinWidthHeight / 18;
                }
                else if (Location.HasFlag(TextOnDisplayLocation.LargeOffset))
                {
                    offset = (int)screenMinWidthHeight / 12;
                }
                else if(Location.HasFlag(TextOnDisplayLocation.XLargeOffset))
                {
                    offset = (int)screenMinWidthHeight / 6;
                }
                Log.Debug($"Offset applied to {Name} is {offset}.");
            }

            // Message location for pivot 0.
            if (linkToCompositor.Parameters.m_ePivot == NativeMethods.Xmsl_Pivot._0)
            {
                // Pivot 0: Left, Center and Right set x, and Top, Middle and Bottom set y. The
                // offset applies only if text plus offset fits the constraint size, otherwise the
                // text goes flush to the edge; text 500 wide with offset 45 and constraint 1920
                // gives x = Left + 45.
                if (Location.HasFlag(TextOnDisplayLocation.Left))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        xTmp = boundingRegion!.Left + offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Left;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Center))
                {
                    // Centering ignores the offset: a region 1920 wide with text 500 wide gives
                    // Left + 710.
                    xTmp = boundingRegion!.Left +
                           ((boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiWidth) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Right))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiWidth - offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;
                    }
                }

                if (Location.HasFlag(TextOnDisplayLocation.Top))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Height)
                    {
                        yTmp = boundingRegion!.Top + offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Top;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Middle))
                {
                    yTmp = boundingRegion!.Top +
                           ((boundingRegion.GetSize().Height - (int)usedBoundsWithPadding.m_oSize.m_uiHeight) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Bottom))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Height)
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiHeight - offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;
                    }
                }
            }

            // Message location for pivot 270.
            else if (linkToCompositor.Parameters.m_ePivot == NativeMethods.Xmsl_Pivot._270)
            {
                // Under pivot 270, Top, Middle and Bottom choose x with Top at the region's left,
                // and Left, Center and Right choose y with Left at the region's bottom; the padded
                // height therefore spans x and the width spans y.
                if (Location.HasFlag(TextOnDisplayLocation.Top))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Height)
                    {
                        xTmp = boundingRegion!.Left + offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Left;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Middle))
                {
                    xTmp = boundingRegion!.Left + ((boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiHeight) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Bottom))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Height)
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiHeight - offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;
                    }
                }

                if (Location.HasFlag(TextOnDisplayLocation.Left))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiWidth - offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Center))
                {
                    yTmp = (int)boundingRegion!.Top + (((int)boundingRegion.GetSize().Height - (int)usedBoundsWithPadding.m_oSize.m_uiWidth) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Right))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        yTmp = boundingRegion!.Top + offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Top;
                    }
                }
            }

            // Message location for pivot 90.
            else if (linkToCompositor.Parameters.m_ePivot == NativeMethods.Xmsl_Pivot._90)
            {
                // Pivot 90 mirrors 270: Top sits at the region's right and Left at the region's
                // top.
                if (Location.HasFlag(TextOnDisplayLocation.Top))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Height)
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiHeight - offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Middle))
                {
                    xTmp = boundingRegion!.Left + ((boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiHeight) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Bottom))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Height)
                    {
                        xTmp = boundingRegion!.Left + offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Left;
                    }
                }

                if (Location.HasFlag(TextOnDisplayLocation.Left))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        yTmp = boundingRegion!.Top + offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Top;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Center))
                {
                    yTmp = (int)boundingRegion!.Top + (((int)boundingRegion.GetSize().Height - (int)usedBoundsWithPadding.m_oSize.m_uiWidth) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Right))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiWidth - offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;
                    }
                }
            }

            // Message location for pivot 180.
            else if (linkToCompositor.Parameters.m_ePivot == NativeMethods.Xmsl_Pivot._180)
            {
                // Pivot 180 keeps the axes but flips both: Left is placed at the region's right
                // and Top at its bottom.
                if (Location.HasFlag(TextOnDisplayLocation.Left))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiWidth - offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Right - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Center))
                {
                    xTmp = boundingRegion!.Left + ((boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiWidth) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Right))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiWidth + offset) <= drawingConstraintSize!.Width)
                    {
                        xTmp = boundingRegion!.Left + offset;
                    }
                    else
                    {
                        xTmp = boundingRegion!.Left;
                    }
                }

                if (Location.HasFlag(TextOnDisplayLocation.Top))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Width)
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiHeight - offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;
                    }
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Middle))
                {
                    yTmp = (int)boundingRegion!.Top + (((int)boundingRegion.GetSize().Height - (int)usedBoundsWithPadding.m_oSize.m_uiHeight) / 2);
                }
                else if (Location.HasFlag(TextOnDisplayLocation.Bottom))
                {
                    if ((usedBoundsWithPadding.m_oSize.m_uiHeight + offset) <= drawingConstraintSize!.Width)
                    {
                        yTmp = boundingRegion!.Top + offset;
                    }
                    else
                    {
                        yTmp = boundingRegion!.Top;
                    }
                }
            }

            // The size is the padded text size as laid out, not swapped for any pivot; a
            // coordinate whose flags matched no branch stays 0.
            linkToCompositor.Parameters.m_oDstRect = new NativeMethods.Xmsl_Rect
            {
                m_oPos = new NativeMethods.Xmsl_Pos
                {
                    m_iX = xTmp,
                    m_iY = yTmp
                },
                m_oSize = usedBoundsWithPadding.m_oSize
            };

            Log.Info($"Message source rectangle {linkToCompositor.Parameters.m_oSrcRect} destination {linkToCompositor.Parameters.m_oDstRect}");
            // Connecting applies the source rectangle, the destination rectangle and any pivot
            // together.
            linkToCompositor.Connect();
        }
        finally
        {
            intervalWatch?.Dispose();
        }
    }

    /// <summary>
    /// Integer fractions of size, truncated: 1080 gives 1080, 810, 720, 540, 360 or 270.
    /// DefineDrawingSurface never passes FitToText or SmallestEdge here, and any value not listed
    /// yields 0.
    /// </summary>
    private int ApplyTextContraint(int size, TextSizeConstraint textSizeContraint)
    {
        switch (textSizeContraint)
        {
            case TextSizeConstraint.CompleteRegion:
                return size;

            case TextSizeConstraint.ThreeQuarterRegion:
                return (size * 3) / 4;

            case TextSizeConstraint.TwoThirdRegion:
                return (size *2) / 3;

            case TextSizeConstraint.HalfRegion:
                return size / 2;

            case TextSizeConstraint.OneThirdRegion:
                return size / 3;

            case TextSizeConstraint.QuarterRegion:
                return size / 4;

            default:
                return 0;
        }
    }

    /// <summary>
    /// Padded size of the current text when the full compositor frame width is allowed; used to
    /// size a FitToText surface and needs the compositor set by Activate. With no text it returns
    /// 0x0, and DefineDrawingSurface then requests a frame of that size.
    /// </summary>
    private NativeMethods.Xmsl_Size GetTextSize()
    {
        var textLineList = TextLines?.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();

        if (!textLineList.IsNullOrEmpty())
        {
            ComputeTextBoundaries(compositor!.Parameters.m_oFrameSize.m_uiWidth, textLineList!,
                out var usedBoundsWithPadding, out _, out _, out _, out _);
            return usedBoundsWithPadding.m_oSize;
        }

        return new NativeMethods.Xmsl_Size(0, 0);
    }

    /// <summary>
    /// Finds one font height for all lines and the padded box they occupy. Padding is region height
    /// / PaddingScreenRatioDivider. The starting font height is region height / fontRatio minus top
    /// and bottom padding, and maxTextWidth loses left and right padding. For a height of 1080 the
    /// padding is 3, and a ratio value of 12 gives 90 - 6 = 84.
    /// </summary>
    private void ComputeTextBoundaries(uint maxTextWidth, List<string> textLines, out NativeMethods.Xmsl_Rect usedBoundsWithPadding,
        out NativeMethods.Xmsl_Size textPadding, out NativeMethods.Xmsl_Size[] lineSizes, out NativeMethods.Xmsl_Pos[] lineOrigins,
        out uint[] lineFontHeights)
    {
        NativeMethods.Xmsl_Size padding = new();

        var screenHeight = (uint)boundingRegion!.GetSize().Height;
        padding.m_uiWidth = padding.m_uiHeight = screenHeight / PaddingScreenRatioDivider;

        // Available screen area for the text.
        var availableWorkingHeight = screenHeight / (uint)fontRatio;
        var initialFontHeight = availableWorkingHeight - (2 * padding.m_uiHeight);

        textPadding = padding;
        maxTextWidth -= (2 * padding.m_uiWidth);

        lineSizes = new NativeMethods.Xmsl_Size[textLines.Count];
        lineOrigins = new NativeMethods.Xmsl_Pos[textLines.Count];
        lineFontHeights = new UInt32[textLines.Count];

        for (var i = 0; i < textLines.Count; i++)
        {
            lineFontHeights[i] = ComputeTextLineLayout(textLines[i] ?? string.Empty, maxTextWidth,
                initialFontHeight,
                out lineSizes[i], out lineOrigins[i]);
        }

        // Each line was first fitted alone. The smallest height found is taken, and lines that got
        // a larger one are laid out again starting from it, so all lines share one size. Seeding
        // with UInt32.MaxValue lets a single line keep its own height.
        var minFontToShowAllLines = lineFontHeights.Aggregate(UInt32.MaxValue, (minFont, currentFont) => (minFont < currentFont) ? minFont : currentFont);
        for (var i = 0; i < textLines.Count; i++)
        {
            if (minFontToShowAllLines != lineFontHeights[i])
            {
                lineFontHeights[i] = ComputeTextLineLayout(textLines[i] ?? string.Empty, maxSingleLineWidth: maxTextWidth,
                    initialFontHeight: minFontToShowAllLines,
                    out lineSizes[i], out lineOrigins[i]);
            }
        }

        usedBoundsWithPadding = new NativeMethods.Xmsl_Rect()
        {
            m_oSize = new NativeMethods.Xmsl_Size()
            {
                m_uiWidth = lineSizes.Max(t => t.m_uiWidth) + (2 * padding.m_uiWidth),
                m_uiHeight = (uint)(lineSizes.Sum(t => (long)(t.m_uiHeight + padding.m_uiHeight)) + padding.m_uiHeight)
            }
        };
    }

    /// <summary>
    /// Searches downward for a font height at which the line fits maxSingleLineWidth, measuring
    /// with the shared utility drawing, and returns it along with the size and origin from the last
    /// measurement. If the candidate drops below 4 first, it returns 0 and lineSize keeps the last,
    /// too-wide measurement.
    /// </summary>
    private UInt32 ComputeTextLineLayout(string lineText, uint maxSingleLineWidth, uint initialFontHeight,
        out NativeMethods.Xmsl_Size lineSize, out NativeMethods.Xmsl_Pos lineOrigin)
    {
        using var intervalWatch = new Utilities.Device.IntervalWatch();
        UInt32 fontHeightThatFits = 0;

        do
        {
            NativeMethods.Xmsl_GetTextSize(textSizeUtilityDrawing!.Handle,
                lineText,
                initialFontHeight,
                out lineSize,
                out lineOrigin,
                out _);

            if (lineSize.m_uiWidth <= maxSingleLineWidth)
            {
                fontHeightThatFits = initialFontHeight;
            }
            else
            {
                // Scales the height by the overflow ratio plus one: 102 high and 1500 wide against
                // a limit of 1000 gives 102 * 1000 / 1500 + 1 = 69. When the result is within 2 of
                // the current height the scaling has stalled, so the height steps down by one: 69
                // measured 1010 wide yields 69 again, so 68 is tried next.
                var idealOtherUnitFontHeight = (int)((initialFontHeight * maxSingleLineWidth) / lineSize.m_uiWidth) + 1;
                if (Math.Abs((int)initialFontHeight - idealOtherUnitFontHeight) <= 2)
                {
                    // Fonts with ideal target height are a bit smaller than requested (because font height seems
                    // to be quantized by unit of 2, perhaps because we need to align on dma lines?). We may obtain
                    // better results by testing with the next height down.
                    initialFontHeight -= 1;
                }
                else
                {
                    initialFontHeight = (uint)idealOtherUnitFontHeight;
                }
            }
        } while (fontHeightThatFits == 0 && initialFontHeight >= 4);

        return fontHeightThatFits;
    }

    /// <summary>
    /// Cached layout keyed by the exact line list; the positional order must match the
    /// deconstruction in PrepareText.
    /// </summary>
    private record TextDrawingData(
        List<string> TextLines,
        NativeMethods.Xmsl_Rect UsedBoundsWithPadding,
        NativeMethods.Xmsl_Size TextPadding,
        NativeMethods.Xmsl_Size[] LineSizes,
        NativeMethods.Xmsl_Pos[] LineOrigins, UInt32[] LineFontHeights)
    {
        /// <summary>
        /// Two nulls count as the same text; otherwise the lines must be equal one by one, in
        /// order, under ordinal string equality.
        /// </summary>
        public bool IsSameText(List<string>? textLines)
        {
            if (TextLines is null && textLines is null)
            {
                return true;
            }

            if (TextLines is null || textLines is null)
            {
                return false;
            }

            return TextLines.SequenceEqual(textLines);
        }
    }
}
