/*
 * Renders one or more text lines into an offscreen drawing and feeds it through a video link into
 * a compositor port, so the text appears as a banner over the video. Text size is found by
 * measuring each line on a shared 1x1 utility drawing, lowering the font height until the line
 * fits. The caller constructs the element, then calls Activate with a compositor and a bounding
 * region; only then are the drawing and link built and text rendered. Setting TextLines, Location,
 * Alignment or orientation redraws and repositions the banner, while DoShow, ForceHidden and the
 * text decide whether the drawing is started or stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solnerel.Device;
using Solnerel.Device.XDirect;
using NLog;
using Utilities.Device;
using AppAndDevice;
using static Solnerel.Device.NativeMethods;
using Solnerel.Types;
using Rectangle = Solnerel.Types.Rectangle;

namespace Solnerel.Rx
{
    /// <summary>
    /// Holds one banner's text, placement and visibility flags, and while activated owns its
    /// drawing and its link into the compositor.
    /// </summary>
    public class TextOnDisplayElement
    {
        /// <summary>
        /// Stores the settings only; no banner drawing or link exists until Activate. The first
        /// construction whose utility drawing is created successfully fills the static measuring
        /// surface, which every later instance then shares.
        /// </summary>
        public TextOnDisplayElement(XSession session, uint compositorIndex, uint compositorZOrder, string messageName, TextOnDisplayScreenHeightFontRatio fontRatio)
        {
            Name = messageName;

            this.session = session;
            this.compositorIndex = compositorIndex;
            this.compositorZOrder = compositorZOrder;
            this.fontRatio = fontRatio;


            // TextSizeUtility: A minimally sized drawing surface where to render text
            // to get font size and layout information. The intent is that we draw the
            // same text in different font sizes until we get a width of the text lines
            // that is valid to be displayed.

            if (textSizeUtilityDrawing == null)
            {
                // A 1x1 frame is enough because this drawing is only passed to Xmsl_GetTextSize
                // for measuring and is never shown.
                var sizeUtilityDrawing = new XDrawing(this.session)
                {
                    Name = "TextSizeUtility",
                };
                sizeUtilityDrawing.Parameters.m_oFrameSize = new Xmsl_Size(1, 1);
                sizeUtilityDrawing.Parameters.m_oFrameRate = new Xmsl_FrameRate(1, 1);

                var sizeResult = sizeUtilityDrawing.Create();
                // On failure the static field stays null, so the next constructed instance tries
                // again.
                if (sizeResult == LowLevelReturnCode.Success) // Create() will log failure.
                {
                    textSizeUtilityDrawing = sizeUtilityDrawing;
                }
            }
        }



        /// <summary>
        /// Returns null rather than an empty array when there is no visible text, and
        /// ConformToVisibilityState treats null as a reason to hide.
        /// </summary>
        public virtual string[] TextLines
        {
            get => textLines;
            set
            {
                // Whitespace-only lines are dropped, so { "A", " ", "B" } is stored as { "A", "B"
                // } and { " " } becomes null.
                var lines = value?.Where(line => !string.IsNullOrWhiteSpace(line)).ToArray();
                if (lines == null || lines.Length == 0)
                {
                    lines = null;
                }

                // Covers both values being null and the same array instance being set again.
                if (textLines == lines)
                {
                    return;
                }

                // A new array with the same lines in the same order skips the redraw and logging.
                if (lines != null && textLines != null && textLines.SequenceEqual(lines))
                {
                    return;
                }

                var oldText = TextLines != null ? string.Join("\", \"", TextLines) : "null";
                var newText = lines != null ? string.Join("\", \"", lines) : "null";
                Log.Debug($"TextOnDisplayElement({Name}).{nameof(TextLines)} changed from ({oldText}) to ({newText}).");
                textLines = lines;

                // Redraw first so the content is current before ConformToVisibilityState may start
                // the drawing; both calls return at once while not activated.
                PrepareText();
                ConformToVisibilityState();
            }
        }


        /// <summary>
        /// Showing still needs the element to be activated, not forced hidden, and to have text.
        /// </summary>
        public virtual bool DoShow
        {
            get => doShow;
            set
            {
                if (doShow == value)
                {
                    return;
                }

                Log.Debug($"{nameof(TextOnDisplayElement)}({Name}).{nameof(DoShow)} changed from {doShow} to {value}.");
                doShow = value;
                ConformToVisibilityState();
            }
        }

        /// <summary>
        /// True only while the banner drawing exists and has been started, which
        /// ConformToVisibilityState decides.
        /// </summary>
        public bool IsVisible
        {
            get => textDrawing?.IsStarted ?? false;
        }


        /// <summary>
        /// Only moves the banner; visibility is left as it is.
        /// </summary>
        public virtual Location Location
        {
            get => location;
            set
            {
                if (location == value)
                {
                    return;
                }

                Log.Debug($"{nameof(TextOnDisplayElement)}({Name}).{nameof(Location)} changed from {Location} to {value}.");
                location = value;

                // PrepareText recomputes the link's destination rectangle from the new location,
                // or does nothing if not activated.
                PrepareText();
            }
        }


        public virtual Alignment Alignment
        {
            get => alignment;
            set
            {
                if (alignment == value)
                {
                    return;
                }

                Log.Debug($"{nameof(TextOnDisplayElement)}({Name}).{nameof(Alignment)} changed from {Alignment} to {value}.");
                alignment = value;

                // Alignment changes the indent of each line inside the drawing, so the text is
                // redrawn.
                PrepareText();
            }
        }

        /// <summary>
        /// Set only once the drawing and link exist, and cleared by Deactivate; PrepareText and
        /// ConformToVisibilityState do nothing while it is false.
        /// </summary>
        public bool IsActivated { get; private set; }
        protected string Name { get; private set; }
        private readonly uint compositorIndex;
        private readonly uint compositorZOrder;
        private readonly XSession session;
        /// <summary>
        /// Its numeric value divides the smaller region edge to give the starting font height in
        /// ComputeTextBoundaries.
        /// </summary>
        private TextOnDisplayScreenHeightFontRatio fontRatio = TextOnDisplayScreenHeightFontRatio.Small;
        private string[] textLines;
        private bool doShow;

        /// <summary>
        /// Overrides DoShow: while true the banner stays stopped whatever the text and DoShow say.
        /// </summary>
        private bool forceHidden;
        private Location location;
        private Alignment alignment;
        /// <summary>
        /// Set by Activate and cleared by Deactivate; layout and placement code reads it, so they
        /// are only reached while activated.
        /// </summary>
        private Rectangle boundingRegion;
        private XDrawing textDrawing;
        /// <summary>
        /// Its source is textDrawing and its destination is a port on the compositor; its source
        /// and destination rectangles are rewritten on each PrepareText.
        /// </summary>
        private XVideoLink linkToCompositor;
        /// <summary>
        /// Applied as the link's pivot when the link is created, and PrepareText picks the
        /// placement rules from that pivot.
        /// </summary>
        private Xmsl_Pivot orientation;

        private XCompositor compositor;


        /// <summary>
        /// Keep the text presentation on hold until activated and ready to show.
        /// Must be called exactly once following construction.
        /// </summary>
        /// <param name="compositor"></param>
        /// <param name="region"></param>
        /// <param name="widthConstraint"></param>
        /// <param name="heightConstraint"></param>
        public virtual void Activate(XCompositor compositor, Rectangle region, TextSizeContraint widthConstraint, TextSizeContraint heightConstraint)
        {
            // A second call while activated is ignored, so a new region or compositor only takes
            // effect after Deactivate.
            if (IsActivated)
            {
                return;
            }

            // Both must be set first: DefineDrawingSurface reads the region and the compositor's
            // frame rate.
            this.boundingRegion = region;
            this.compositor = compositor;

            // The drawing must exist before the link is built, because the link uses it as its
            // source. Only a missing drawing stops activation; a fill or flush error returned from
            // here is not checked.
            DefineDrawingSurface(widthConstraint, heightConstraint);
            if (textDrawing == null)
            {
                return;
            }

            CreateMessageToCompositorLink();

            // Set before PrepareText and ConformToVisibilityState, which both return early while
            // not activated.
            IsActivated = true;

            PrepareText();
            ConformToVisibilityState();
        }


        /// <summary>
        /// Tear down and deactivate this instance.
        /// After deactivation, Activate() can be called to re-activate this instance with new parameters.
        /// </summary>
        public virtual void Deactivate()
        {
            // Text, DoShow, ForceHidden, Location, Alignment and orientation are kept, so a later
            // Activate shows the same content.
            if (!IsActivated) return;

            boundingRegion = null;

            // The link is torn down before its source drawing is destroyed; when Disconnect
            // reports failure the wrapper is still marked disconnected so its state matches.
            if (linkToCompositor != null)
            {
                if (linkToCompositor.Disconnect() != LowLevelReturnCode.Success)
                {
                    linkToCompositor.MarkAsDisconnected();
                }
                linkToCompositor = null;
            }

            // A failed Destroy is handled the same way, and the field is cleared so IsVisible
            // reads false.
            if (textDrawing != null)
            {
                if (textDrawing.Destroy() != LowLevelReturnCode.Success)
                {
                    textDrawing.MarkAsDestroyed();
                }
                textDrawing = null;
            }

            IsActivated = false;
        }

       


        /// <summary>
        /// Logs even when the value does not change.
        /// </summary>
        public virtual void SetOrientation(Xmsl_Pivot orientation)
        {
            Log.Debug(string.Format("Orientation changed from {0} to {1}", this.orientation, orientation));

            if (orientation != this.orientation)
            {
                this.orientation = orientation;

                // The pivot is written only when the link is created, so the link is rebuilt to
                // apply it. When not activated the value is just stored and the next Activate uses
                // it.
                if (IsActivated)
                {
                    if (linkToCompositor != null)
                    {
                        if (linkToCompositor.Disconnect() != LowLevelReturnCode.Success)
                        {
                            linkToCompositor.MarkAsDisconnected();
                        }
                        linkToCompositor = null;
                    }

                    // The rebuilt link has fresh rectangles, so PrepareText must run after it to
                    // place the banner for the new pivot.
                    CreateMessageToCompositorLink();

                    PrepareText();
                    ConformToVisibilityState();           // Re-establish self-consistent visibility state.
                }
            }
        }

        /// <summary>
        /// No change check; ConformToVisibilityState only starts or stops the drawing when its
        /// state differs.
        /// </summary>
        public virtual void ForceHidden(bool hidden)
        {
            forceHidden = hidden;

            ConformToVisibilityState();
        }

        /// <summary>
        /// Returns true with the banner's on-screen rectangle while it is shown, and false with an
        /// empty rectangle otherwise.
        /// </summary>
        public bool GetRegion(out Xmsl_Rect destinationRect)
        {
            // A started drawing implies activation, so the link is set at this point.
            if (textDrawing?.IsStarted ?? false)
            {
                destinationRect = linkToCompositor.Parameters.m_oDstRect;
                return true;
            }
            else
            {
                destinationRect = new Xmsl_Rect();
                return false;
            }
        }


        /// <summary>
        /// Brings the drawing's started state in line with the flags; repeated calls with no change
        /// do nothing and log nothing.
        /// </summary>
        private void ConformToVisibilityState()
        {
            if (!IsActivated) return;

            // Shown only when DoShow is set, ForceHidden is not, and TextLines is not null.
            var shouldHide = forceHidden || !doShow || TextLines == null;

            if (shouldHide)
            {
                if (textDrawing.IsStarted)
                {
                    textDrawing.Stop();
                    Log.Info("TextOnDisplayElement(" + Name + ") hidden");
                }
            }
            else
            {
                if (!textDrawing.IsStarted)
                {
                    textDrawing.Start();
                    Log.Info("TextOnDisplayElement(" + Name + ") shown with message \"" + string.Join("(NL)", TextLines) + "\"");
                }
            }
        }


        /// <summary>
        /// Creates textDrawing sized by the two constraints and fills it opaque black. Returns the
        /// first failing low-level code, and sets textDrawing to null only when creation itself
        /// fails.
        /// </summary>
        private LowLevelReturnCode DefineDrawingSurface(TextSizeContraint widthConstraint, TextSizeContraint heightConstraint)
        {
            // Turns a fraction constraint into a pixel length with integer division; for a width
            // of 1920, ThreeQuarterRegion gives 1440, TwoThirdRegion 1280 and OneThirdRegion 640.
            int ApplyTextContraint(int size, TextSizeContraint textSizeContraint)
            {
                switch (textSizeContraint)
                {
                    case TextSizeContraint.CompleteRegion:
                        return size;
                    case TextSizeContraint.ThreeQuarterRegion:
                        return (size * 3) / 4;
                    case TextSizeContraint.TwoThirdRegion:
                        return (size * 2) / 3;
                    case TextSizeContraint.HalfRegion:
                        return size / 2;
                    case TextSizeContraint.OneThirdRegion:
                        return size / 3;
                    case TextSizeContraint.QuarterRegion:
                        return size / 4;
                }
                // Any value not listed here gives a zero length; FitToText and SmallestEdge are
                // handled by the caller before this is reached.
                return 0;   // Invalid.
            }

            // Each side is chosen on its own, so on a 1920x1080 region a FitToText width with
            // HalfRegion height gives the measured text width by 540.
            Xmsl_Size drawingPreferredSize = new Xmsl_Size();
            if (widthConstraint == TextSizeContraint.FitToText && heightConstraint == TextSizeContraint.FitToText)
            {
                // textDrawing is still null here, so the measurement limits line width only by the
                // region's smaller edge. With no text yet this returns 0x0.
                drawingPreferredSize = GetNativeTextSize();   // Get Minimal size needed to display text.
            }
            else {
                if (widthConstraint == TextSizeContraint.FitToText)
                {
                    drawingPreferredSize.m_uiWidth = GetNativeTextSize().m_uiWidth;
                }
                else if (widthConstraint == TextSizeContraint.SmallestEdge)
                {
                    // SmallestEdge on a 1920x1080 region gives 1080.
                    drawingPreferredSize.m_uiWidth = (uint)Math.Min(boundingRegion.GetSize().Width, boundingRegion.GetSize().Height);
                }
                else
                {
                    drawingPreferredSize.m_uiWidth = (uint)ApplyTextContraint(boundingRegion.GetSize().Width, widthConstraint);
                }
                

                if (heightConstraint == TextSizeContraint.FitToText)
                {
                    drawingPreferredSize.m_uiHeight = GetNativeTextSize().m_uiHeight;
                }
                else if (heightConstraint == TextSizeContraint.SmallestEdge)
                {
                    drawingPreferredSize.m_uiHeight = (uint) Math.Min(boundingRegion.GetSize().Width, boundingRegion.GetSize().Height);
                }
                else
                {
                    drawingPreferredSize.m_uiHeight = (uint) ApplyTextContraint(boundingRegion.GetSize().Height, heightConstraint);
                }
            }

            textDrawing = new XDrawing(session)
            {
                Name = "TextOnDisplayElement(" + Name + ").Drawing",
            };

            // The frame rate is taken from the compositor so the drawing runs at the compositor's
            // rate.
            textDrawing.Parameters.m_oFrameSize = drawingPreferredSize;        // Will be upsized to banner size getting placed on screen.
            textDrawing.Parameters.m_oFrameRate = compositor.Parameters.m_oFrameRate;
            var err = textDrawing.Create();
            if (err != LowLevelReturnCode.Success)
            {
                Log.Warn("XDrawing module " + (textDrawing?.Name ?? "(non-existent)") + " failed creation.");
                textDrawing = null;
                return err;
            }

            Log.Debug($"{Name} Size of {textDrawing.Name} {textDrawing.Parameters.m_oFrameSize}");

            //MessageDrawing starts transparent, fill with backgroundcolor
            Xmsl_Rect destrect = new Xmsl_Rect
            {
                m_oSize = textDrawing.Parameters.m_oFrameSize
            };
            // The whole frame is painted with the opaque background color before any text is
            // drawn.
            err = NativeMethods.Xmsl_DrawSolidRectangle(textDrawing.Handle, ref destrect, ref textBackgroundColor);
            Log.Debug($"Xmsl_DrawSolidRectangle in {textDrawing.Name} returned {err}");
            if (err != LowLevelReturnCode.Success)
            {
                return err;
            }

            // The flush is what makes the fill take effect in the drawing.
            err = NativeMethods.Xmsl_FlushDrawing(textDrawing.Handle);
            Log.Debug($"Xmsl_FlushDrawing of {textDrawing.Name} returned {err}");

            return err;
        }

        /// <summary>
        /// Builds a new link from textDrawing to the compositor port; it is configured but not
        /// connected here, and PrepareText connects it after setting its rectangles.
        /// </summary>
        private void CreateMessageToCompositorLink()
        {
            string videoLinkName = "TextOnDisplayElement(" + Name + ").LinkToCompositor";

            linkToCompositor = new XVideoLink
            {
                Name = videoLinkName,
                Source = textDrawing,
                Destination = compositor,
                DestinationPortIndex = compositorIndex,
            };

            // The active-parameter flags mark which link parameters are applied; PrepareText later
            // adds sourceRectangle.
            linkToCompositor.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.transparency | ModLinkVideoActiveParams.layerPosition | ModLinkVideoActiveParams.active;
            linkToCompositor.Parameters.m_uiTransparency = 500;

            linkToCompositor.Parameters.m_uiZOrder = compositorZOrder;

            // The pivot flag is added only for a rotation other than e0Deg, and PrepareText
            // branches on the stored pivot.
            if (orientation != Xmsl_Pivot.e0Deg)
            {
                linkToCompositor.Parameters.m_ePivot = orientation;
                linkToCompositor.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.pivot;
            }

            //special effects
            linkToCompositor.Transition.m_eStartVte = Xmsl_VideoTransitEffect.slideCurtain;
            // The banner slides in with a 150 ms curtain effect when the link starts.
            linkToCompositor.Transition.m_uiVteDurationMsec = 150;
        }


        /// <summary>
        /// Redraws every line into textDrawing, then reconnects the link with a source rectangle
        /// trimmed to the text and a destination placed by Location and the pivot. It does nothing
        /// while not activated or without text.
        /// </summary>
        private void PrepareText()
        {
            // TextLines is already filtered by its setter; filtering again keeps this safe on any
            // value.
            var nonEmptyLines = TextLines?.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();

            // An empty text leaves the previous drawing and link settings as they were.
            if (!IsActivated || nonEmptyLines == null || nonEmptyLines.Count == 0)
            {
                return;
            }

            using (new IntervalWatch())
            {
                // Clear background of drawing (everything transparent at that point).

                Xmsl_Rect destrect = new Xmsl_Rect
                {
                    // WidthPixels and HeightPixels of destination rectangle (0,0 XY on destination surface)
                    m_oSize = textDrawing.Parameters.m_oFrameSize
                };
                var err = NativeMethods.Xmsl_DrawSolidRectangle(textDrawing.Handle, ref destrect, ref textBackgroundColor);

                Log.Debug($"{Name ?? ""}");

                // Fills the per-line sizes, origins and font heights, plus the padded bounds that
                // the whole text occupies.
                ComputeTextBoundaries(
                    nonEmptyLines,
                    out var usedBoundsWithPadding,
                    out var textPadding,
                    out var lineSizes,
                    out var lineOrigins,
                    out var lineFontHeights);

                Log.Debug($"{Name} Size of text {usedBoundsWithPadding.m_oSize} to render in {textDrawing.Name}");

                // Apply default alignment to lines.

                for (var index = 0; index < nonEmptyLines.Count; index++)
                {
                    // Any alignment other than the three handled leaves each line at x = 0.
                    int indent = 0;
                    if (Alignment == Alignment.Center)
                    {
                        // Center: with bounds 506 wide and a 300-wide line, the indent is (506 -
                        // 300) / 2 = 103.
                        indent = (int) (usedBoundsWithPadding.m_oSize.m_uiWidth - lineSizes[index].m_uiWidth)/2;
                    }
                    else if (Alignment == Alignment.Left)
                    {
                        // Left: the bounds width is the widest line plus two paddings, so this
                        // works out to one padding, the same for every line.
                        indent = (int) (usedBoundsWithPadding.m_oSize.m_uiWidth -
                                        lineSizes.Max(t => t.m_uiWidth) - textPadding.m_uiWidth);
                    }
                    else if (Alignment == Alignment.Right)
                    {
                        // Right: each line ends one padding before the right edge of the bounds.
                        indent = (int) (usedBoundsWithPadding.m_oSize.m_uiWidth - lineSizes[index].m_uiWidth - textPadding.m_uiWidth);
                    }

                    var textRect = new Xmsl_Rect
                    {
                        m_oPos = new Xmsl_Pos
                        {
                            m_iX = indent,
                            m_iY = (int) (lineSizes.Where((t, i) => i < index).Sum(t => t.m_uiHeight) +
                                          (index + 1)*textPadding.m_uiHeight)
                        },
                        m_oSize = lineSizes[index]
                    };

                    // The origin from measurement is added so the text starts at the right point
                    // inside its rectangle; destrect, the full frame, is the clip area.
                    Xmsl_Pos textOrigin = textRect.m_oPos;      
                    textOrigin.m_iX += lineOrigins[index].m_iX;    // Add text origin.
                    textOrigin.m_iY += lineOrigins[index].m_iY;

                    err = NativeMethods.Xmsl_DrawText(textDrawing.Handle, nonEmptyLines[index], lineFontHeights[index],
                        ref textOrigin, ref textForeGroundColor, ref destrect, true);
                    Log.Debug($"{Name}: Xmsl_DrawText (line {index}) on MessageDrawing returned {err}");
                }

                err = NativeMethods.Xmsl_FlushDrawing(textDrawing.Handle);
                Log.Debug($"Xmsl_FlushDrawing on MessageDrawing returned {err}");


                // The link is disconnected so its new source and destination rectangles are
                // applied when it connects again below.
                linkToCompositor.Disconnect();

                // Only the top-left part of the drawing covered by the padded text is sent, not
                // the whole frame.
                linkToCompositor.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.sourceRectangle;
                linkToCompositor.Parameters.m_oSrcRect = usedBoundsWithPadding;

                // Stay at 0, the screen origin and not the region's, when no Location test matches
                // or the pivot is not one of the four handled.
                int targetX = 0, targetY = 0;

                // Unrotated: Location maps directly; in a region from 0 to 1920 a banner 600 wide
                // is at x = 660 when centered and x = 1320 when right.
                if (linkToCompositor.Parameters.m_ePivot == Xmsl_Pivot.e0Deg)
                {
                    if (Location.IsLeft())
                        targetX = boundingRegion.Left;
                    else if (Location.IsCenter())
                        targetX = boundingRegion.Left +
                                  (boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiWidth) / 2;
                    else if (Location.IsRight())
                        targetX = boundingRegion.Right - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;

                    if (Location.IsTop())
                        targetY = boundingRegion.Top;
                    else if (Location.IsMiddle())
                        targetY = boundingRegion.Top +
                                  (boundingRegion.GetSize().Height - (int)usedBoundsWithPadding.m_oSize.m_uiHeight) / 2;
                    else if (Location.IsBottom())
                        targetY = boundingRegion.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;
                }
                else if (linkToCompositor.Parameters.m_ePivot == Xmsl_Pivot.e270Deg)
                {
                    // At 270 degrees the axes swap: the vertical part of Location picks X and the
                    // horizontal part picks Y, with Left at the region's bottom and Right at its
                    // top, and the banner's height is used as its on-screen width.
                    if (Location.IsTop())
                        targetX = boundingRegion.Left;
                    else if (Location.IsMiddle())
                        targetX = boundingRegion.Left +
                                  (boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiHeight) / 2;
                    else if (Location.IsBottom())
                        targetX = boundingRegion.Right - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;

                    // Y uses the banner's width because it runs vertically after rotation.
                    if (Location.IsLeft())
                        targetY = boundingRegion.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;
                    else if (Location.IsCenter())
                        targetY = boundingRegion.Top +
                                  (int)((boundingRegion.GetSize().Height - usedBoundsWithPadding.m_oSize.m_uiWidth) / 2);
                    else if (Location.IsRight())
                        targetY = boundingRegion.Top;
                }
                else if (linkToCompositor.Parameters.m_ePivot == Xmsl_Pivot.e90Deg)
                {
                    // At 90 degrees the swap is mirrored: Top is at the region's right edge and
                    // Left at its top.
                    if (Location.IsTop())
                        targetX = boundingRegion.Right - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;
                    else if (Location.IsMiddle())
                        targetX = boundingRegion.Left +
                                  (boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiHeight) / 2;
                    else if (Location.IsBottom())
                        targetX = boundingRegion.Left;

                    // Left at the top and Right at the bottom, using the banner's width as its
                    // on-screen height.
                    if (Location.IsLeft())
                        targetY = boundingRegion.Top;
                    else if (Location.IsCenter())
                        targetY = boundingRegion.Top +
                                  (int)((boundingRegion.GetSize().Height - usedBoundsWithPadding.m_oSize.m_uiWidth) / 2);
                    else if (Location.IsRight())
                        targetY = boundingRegion.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;
                }
                else if (linkToCompositor.Parameters.m_ePivot == Xmsl_Pivot.e180Deg)
                {
                    // At 180 degrees both axes are mirrored, so Left is at the region's right edge
                    // and Top at its bottom.
                    if (Location.IsLeft())
                        targetX = boundingRegion.Right - (int)usedBoundsWithPadding.m_oSize.m_uiWidth;
                    else if (Location.IsCenter())
                        targetX = boundingRegion.Left +
                                  (boundingRegion.GetSize().Width - (int)usedBoundsWithPadding.m_oSize.m_uiWidth) / 2;
                    else if (Location.IsRight())
                        targetX = boundingRegion.Left;

                    if (Location.IsTop())
                        targetY = boundingRegion.Bottom - (int)usedBoundsWithPadding.m_oSize.m_uiHeight;
                    else if (Location.IsMiddle())
                        targetY = boundingRegion.Top +
                                  (int)((boundingRegion.GetSize().Height - usedBoundsWithPadding.m_oSize.m_uiHeight) / 2);
                    else if (Location.IsBottom())
                        targetY = boundingRegion.Top;
                }

                // The source rectangle stays unrotated, and the destination is sized for the
                // banner as it appears on screen.
                linkToCompositor.Parameters.m_oDstRect = new Xmsl_Rect
                {
                    m_oPos = new Xmsl_Pos { m_iX = targetX, m_iY = targetY },
                    // At 90 and 270 degrees the banner's width and height swap on screen.
                    m_oSize = linkToCompositor.Parameters.m_ePivot == Xmsl_Pivot.e90Deg || linkToCompositor.Parameters.m_ePivot == Xmsl_Pivot.e270Deg
                        ? new Xmsl_Size(usedBoundsWithPadding.m_oSize.m_uiHeight, usedBoundsWithPadding.m_oSize.m_uiWidth)
                        : usedBoundsWithPadding.m_oSize
                };

                Log.Info($"Message source rectangle {linkToCompositor.Parameters.m_oSrcRect} destination {linkToCompositor.Parameters.m_oDstRect}");

                // Reconnecting applies all link parameters set above at once.
                linkToCompositor.Connect();
            }
        }

        /// <summary>
        /// One shared logger for every instance, named after this class.
        /// </summary>
        private static readonly AppAndDevice.LoggerExt Log = new LoggerExt(LogManager.GetCurrentClassLogger());


        /// <summary>
        /// Divides the length along a side of the video frame by this much to artrive at the
        /// amount of padding at top, bottom, left and right of text area.
        /// </summary>
        private static readonly uint PaddingScreenRatioDivider = 288;


        // 255 alpha, all components at max is opaque white.
        static Xmsl_ArgbPixel textForeGroundColor = new Xmsl_ArgbPixel
        {
            Alpha = 255,
            Red = 255,
            Green = 255,
            Blue = 255,
        };


        // 255 alpha, zero components are opaque black.
        static Xmsl_ArgbPixel textBackgroundColor = new Xmsl_ArgbPixel
        {
            Alpha = 255,     // Opaque.
            Red = 0,
            Green = 0,
            Blue = 0,
        };

        /// <summary>
        /// Shared by every instance and assigned by the first constructor whose creation succeeds;
        /// ComputeTextLineLayout measures on it.
        /// </summary>
        private static XDrawing textSizeUtilityDrawing = null;
        
        /// <summary>
        /// Returns the padded size the current text needs, or 0x0 when there is no visible text;
        /// DefineDrawingSurface uses it for FitToText sides.
        /// </summary>
        private Xmsl_Size GetNativeTextSize()
        {
            var nonEmptyLines = TextLines?.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();

            if (nonEmptyLines != null && nonEmptyLines.Count != 0)
            {
                ComputeTextBoundaries(
                    nonEmptyLines,
                    out var usedBoundsWithPadding,
                    out var textPadding,
                    out var lineSizes,
                    out var lineOrigins,
                    out _);

                return usedBoundsWithPadding.m_oSize;
            }
            else
            {
                // A FitToText side activated without text therefore gets zero length.
                return new Xmsl_Size(0, 0);
            }
        }

        /// <summary>
        /// Picks a font height for each line, records its measured size and origin, and returns the
        /// padded rectangle the stacked lines take, measured from (0,0).
        /// </summary>
        private void ComputeTextBoundaries(
            List<string> textLines,
            out Xmsl_Rect usedBoundsWithPadding,
            out Xmsl_Size textPadding,
            out Xmsl_Size[] lineSizes, out Xmsl_Pos[] lineOrigins, out uint[] lineFontHeights)
        {
            // If the given text lines don't fit in the given initialPadding, wider lines go higher into the padding area and lines may seem to extend out of the drawing area.
            // To prevent any such overflow, we now check line by line if that can happen. If it can, we try to reduce the font size until the entire display text fits into its drawing without padding overflow.

            // We decrease font size until the text fits. "Fits" is the line being not wider than the compositor's video frame and the entire lines stacked with inter-line padding in between fitting into the frame height.

            Xmsl_Size padding = new Xmsl_Size();

            // At least the smallest contraint side length.
            uint maxDim = (uint)Math.Min(boundingRegion.GetSize().Height, boundingRegion.GetSize().Width);
            // A line may be no wider than the region's smaller edge and, once the drawing exists,
            // no wider than its frame.
            uint maxLineWidth = maxDim;
            if (textDrawing != null)
            {
                maxLineWidth = Math.Min(textDrawing.Parameters.m_oFrameSize.m_uiWidth, maxLineWidth);
            }

            // Padding is the smaller edge divided by 288, the same on every side: 1080 / 288 gives
            // 3, leaving 1080 - 6 = 1074 for line width.
            padding.m_uiWidth = padding.m_uiHeight = maxDim / PaddingScreenRatioDivider;
            textPadding = padding;
            maxLineWidth -= (2 * padding.m_uiWidth);

            // This is the starting font height handed to each line, the smaller edge divided by
            // the font ratio, less top and bottom padding.
            uint maxLinesHeight = (maxDim / (uint)fontRatio) - 2 * padding.m_uiHeight;

            lineSizes = new Xmsl_Size[textLines.Count];
            lineOrigins = new Xmsl_Pos[textLines.Count];
            lineFontHeights = new uint[textLines.Count];

            // Each line is sized on its own, so a long line can end up in a smaller font than its
            // neighbours.
            for (var index = 0; index < textLines.Count; index++)
            {
                // Here, we pass the maximum tolerable line width, the font size gets decreased until the line at hand fits.
                lineFontHeights[index] = ComputeTextLineLayout(
                    textLines[index] ?? string.Empty,
                    maxLineWidth,
                    maxLinesHeight,
                    out lineSizes[index], 
                    out lineOrigins[index]);
            }

            // Width is the widest line plus two paddings; height adds one padding per line plus
            // one at the bottom, so heights 40 and 38 with padding 3 give 43 + 41 + 3 = 87.
            usedBoundsWithPadding = new Xmsl_Rect
            {
                m_oSize = new Xmsl_Size()
                {
                    m_uiWidth = lineSizes.Max(t => t.m_uiWidth) + (2 * padding.m_uiWidth),
                    m_uiHeight = (uint) (lineSizes.Sum(t => t.m_uiHeight + padding.m_uiHeight) + padding.m_uiHeight),
                }
            };
        }


        /// <summary>
        /// Measures the line at the starting height, then lowers the height one step at a time
        /// until the measured width fits. Returns that height, or 0 if the height reaches 10 or
        /// less first; the out values hold the last measurement taken.
        /// </summary>
        private uint ComputeTextLineLayout(string lineText, uint maxSingleLineWidth, uint initialFontHeight,
            out Xmsl_Size lineSize, out Xmsl_Pos lineOrigin)
        {
            using (new IntervalWatch())
            {
                uint fixedFontHeight = 0;
                // Adjust size of text until it fits.
                while (true)
                {
                    // Only width is compared; the measured height is returned but does not stop
                    // the loop.
                    NativeMethods.Xmsl_GetTextSize(textSizeUtilityDrawing.Handle, lineText, initialFontHeight,
                        out lineSize, out lineOrigin, out var cursorPosition);

                    if (lineSize.m_uiWidth <= maxSingleLineWidth)
                    {
                        fixedFontHeight = initialFontHeight;
                    }

                    if (fixedFontHeight != 0)
                    {
                        break;
                    }

                    initialFontHeight--;
                    // The loop also ends here without a fitting height, leaving the result at 0.
                    if (initialFontHeight <= 10)    // Resulting text is no longer readable.
                    {
                        break;
                    }
                }

                return fixedFontHeight;
            }
        }
    }
}
