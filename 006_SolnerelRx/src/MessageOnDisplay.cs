using System.Collections.Generic;
using System.Linq;
using static Solnerel.Device.NativeMethods;
using Solnerel.Device.XDirect;
using Solnerel.Types;
using Utilities.Device;

namespace Solnerel.Rx
{
    public class MessageOnDisplay
    {
        private static readonly Log4NetExt Log = new Log4NetExt(log4net.LogManager.GetLogger(typeof(MessageOnDisplay)));
        private readonly int portIndex;
        private readonly XSession session;

        //default text colors
        private static Xmsl_ArgbPixel messageTextColor = new Xmsl_ArgbPixel() { Alpha = 255, Red = 0xFF, Green = 0xFF, Blue = 0xFF };
        private static Xmsl_ArgbPixel messageBackColor = new Xmsl_ArgbPixel() { Alpha = 255, Red = 0, Green = 0, Blue = 0 };
        // Kept small because some monitors may apply overscan
        private static uint messagePaddingScreenRatioDivider = 288; //288 = 2 px for 576 lines, 3.75 px for 1080 lines

        /// <summary>
        /// Determines the height of the font given a screen height (such that a text can comfortably fit in a screen)
        /// </summary>
        // Be careful when setting this values, because they are critical regarding font sizes!
        //              Please remember this setting values a bit lower such that if a word or a message gets translated and
        //              need more space, it won't overflow outside the screen. Also in multi-ports, or ultra high-res screens, the messages need also to be well displayed
        private enum ScreenHeightFontRatio
        {
            /// <summary>
            /// Divisor of the screen height, so a larger value gives a smaller font: 1080 / 36 = 30
            /// px, 1080 / 6 = 180 px.
            /// </summary>
            XSmall = 36,
            Small = 24,
            Medium = 18,
            Large = 12,
            XLarge = 6,
        }


        XDrawing centerMessageDrawing;
        XDrawing bottomRightMessageDrawing;

        XVideoLink centerMessageToCompositorLink;
        XVideoLink bottomRightMessageToCompositorLink;

        private Xmsl_Size compositorFrameSize;

        private bool isActivated;

        public MessageOnDisplay(XSession session, int portIndex)
        {
            this.portIndex = portIndex;
            this.session = session;
        }

        //--------------------------Actions taken by the Output Controller API--------------------------
        public void Activate(ref XCompositor compositor)
        {
            // Repeated calls are no-ops until Deactivate; the drawings and links are created only
            // once per activation.
            if (isActivated) return;
            // The doubled braces leave a {0} placeholder that is later filled with the message
            // location.
            string messageDrawingNameFormat = string.Format("DisplayPort{0}.{{0}}.MessageDrawing", portIndex);
            string messageToCompositorLinkFormat = string.Format("DisplayPort{0}.MessageToCompositorLink", portIndex);

            // Both drawings take the compositor's frame size, so text coordinates match the output
            // frame.
            compositorFrameSize = compositor.Parameters.m_oFrameSize;
            Xmsl_FrameRate compositorFrameRate = compositor.Parameters.m_oFrameRate;

            CreateMessageDrawing(session, string.Format(messageDrawingNameFormat, Location.Center), ref centerMessageDrawing, ref compositorFrameSize, ref compositorFrameRate);
            CreateMessageDrawing(session, string.Format(messageDrawingNameFormat, Location.Bottom | Location.Right), ref bottomRightMessageDrawing, ref compositorFrameSize, ref compositorFrameRate);

            // Both links share one name; they differ in compositor port and z-order.
            CreateMessageToCompositorLink(ref compositor, messageToCompositorLinkFormat, out centerMessageToCompositorLink, centerMessageDrawing, DisplayPortOutputController.CenterMessageCompositorIndex, DisplayPortOutputController.CenterMessageCompositorZOrder);
            CreateMessageToCompositorLink(ref compositor, messageToCompositorLinkFormat, out bottomRightMessageToCompositorLink, bottomRightMessageDrawing, DisplayPortOutputController.BottomMessageCompositorIndex, DisplayPortOutputController.BottomMessageCompositorZOrder);

            isActivated = true;
        }

        public void Deactivate()
        {
            if (!isActivated) return;

            if (centerMessageToCompositorLink != null)
            {
                // When disconnect fails, the link is only marked disconnected so its state stays
                // consistent before it is dropped.
                if (centerMessageToCompositorLink.Disconnect() != LowLevelReturnCode.LRC_SUCCESS)
                {
                    // Mark link as disconnected
                    centerMessageToCompositorLink.MarkAsDisconnected();
                }
                centerMessageToCompositorLink = null;
            }
            if (bottomRightMessageToCompositorLink != null)
            {
                if (bottomRightMessageToCompositorLink.Disconnect() != LowLevelReturnCode.LRC_SUCCESS)
                {
                    // Mark link as disconnected
                    bottomRightMessageToCompositorLink.MarkAsDisconnected();
                }
                bottomRightMessageToCompositorLink = null;
            }

            // Links are released before their source drawings are destroyed.
            bottomRightMessageDrawing?.Destroy();
            bottomRightMessageDrawing = null;

            centerMessageDrawing?.Destroy();
            centerMessageDrawing = null;

            isActivated = false;
        }

        public void ShowCenterMessage(string[] text)
        {
            if (!isActivated)
            {
                return;
            }

            // Hides the bottom-right message too, so only the centre message remains visible.
            HideMessages();

            PrepareMessageText(centerMessageDrawing, centerMessageToCompositorLink, text, ScreenHeightFontRatio.Large, Location.Center);
            // The drawing is started before the link is connected, so the compositor takes frames
            // from a running source.
            if (centerMessageDrawing?.IsStarted == false)
            {
                centerMessageDrawing.Start(false); // don't wait for link to be disconnected
            }
            if (centerMessageToCompositorLink?.IsConnected == false)
            {
                centerMessageToCompositorLink.Connect();
            }
        }

        /// <summary>
        /// Returns false when already inactive or nothing is shown, true when something was hidden.
        /// </summary>
        public bool HideCenterMessage()
        {
            if (!isActivated || (centerMessageToCompositorLink?.IsConnected != true && centerMessageDrawing?.IsStarted != true))
            {
                return false;
            }

            // Disconnects before stopping the drawing, the reverse of the show order.
            if (centerMessageToCompositorLink?.IsConnected == true)
            {
                centerMessageToCompositorLink.Disconnect();
            }
            if (centerMessageDrawing?.IsStarted == true)
            {
                centerMessageDrawing.Stop();
            }

            return true;
        }

        public void ShowBottomRightMessage(string[] text)
        {
            if (!isActivated)
            {
                return;
            }

            // Messages that are all null or empty are ignored and the message already on screen
            // stays.
            if (!AnyMessageNotEmpty(text))
            {
                Log.Info(string.Format("{0}: No message to show.", nameof(ShowBottomRightMessage)));
                return;
            }

            // Clears the previous bottom-right message; the centre message is left untouched.
            HideBottomRightMessage();

            PrepareMessageText(bottomRightMessageDrawing, bottomRightMessageToCompositorLink, text, ScreenHeightFontRatio.Small, Location.Bottom | Location.Right, Alignment.Right);
            if (bottomRightMessageDrawing?.IsStarted == false)
            {
                bottomRightMessageDrawing.Start(false); // don't wait for link to be disconnected
            }
            if (bottomRightMessageToCompositorLink?.IsConnected == false)
            {
                bottomRightMessageToCompositorLink.Connect();
            }
        }

        /// <summary>
        /// Leaves the centre message as it is.
        /// </summary>
        public void HideBottomRightMessage()
        {
            if (!isActivated)
            {
                return;
            }

            // Do not call this.Deactivate(); because other types of messages need to remain intact

            using (new IntervalWatch())
            {
                if (bottomRightMessageToCompositorLink?.IsConnected == true)
                {
                    bottomRightMessageToCompositorLink.Disconnect();
                }
                if (bottomRightMessageDrawing?.IsStarted == true)
                {
                    bottomRightMessageDrawing.Stop();
                }
            }
        }

        public void HideMessages()
        {
            if (!isActivated)
            {
                return;
            }

            HideBottomRightMessage();
            HideCenterMessage();
        }

        //--------------------------Private methods--------------------------
        private LowLevelReturnCode CreateMessageDrawing(XSession xSession, string moduleName, ref XDrawing drawing, ref Xmsl_Size drawingSize, ref Xmsl_FrameRate drawingFrameRate)
        {
            drawing = new XDrawing(xSession) { Name = moduleName };
            // The drawing covers the whole compositor frame; only a sub-rectangle is later mapped
            // onto the output.
            drawing.Parameters.m_oFrameSize = new Xmsl_Size(drawingSize.m_uiWidth, drawingSize.m_uiHeight);
            drawing.Parameters.m_oFrameRate = drawingFrameRate;
            var retCode = drawing.Create();
            if (retCode != LowLevelReturnCode.LRC_SUCCESS)
            {
                return retCode;
            }
            if (drawing == null || !drawing.Exists)
            {
                Log.Warn(string.Format("XDrawing module {0} is null or does not exists", drawing?.Name ?? "(non-existent)"));
                return LowLevelReturnCode.LRC_NULL_VALUE_RCVD;
            }

            Xmsl_Rect r = new Xmsl_Rect() { m_oSize = drawing.Parameters.m_oFrameSize };
            // Fills the new drawing with the background colour so nothing undefined is shown
            // before text is drawn.
            retCode = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref r, ref messageBackColor);
            Log.Debug($"Xmsl_DrawSolidRectangle in {drawing.Name} returned {retCode}");
            if (retCode != LowLevelReturnCode.LRC_SUCCESS)
            {
                return retCode;
            }
            retCode = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);
            Log.Debug($"Xmsl_FlushDrawing of {drawing.Name} returned {retCode}");

            return retCode;
        }

        private void CreateMessageToCompositorLink(ref XCompositor xCompositor, string linkName, out XVideoLink messageVideoLink, XDrawing drawing, uint destPort, uint zOrder)
        {
            messageVideoLink = new XVideoLink()
            {
                Name = linkName,
                Source = drawing,
                Destination = xCompositor,
                DestinationPortIndex = destPort
            };
            // Source and destination rectangles are set by hand in PrepareMessageText; automatic
            // transparency lets the background show through.
            messageVideoLink.Parameters.m_uiActiveParams = ModLinkVideoActiveParams.MANUAL_SROI_DROI | ModLinkVideoActiveParams.AUTO_TRANSPARENCY;
            messageVideoLink.Parameters.m_uiTransparency = 500;
            messageVideoLink.Parameters.m_uiZOrder = zOrder;
            messageVideoLink.Transition.m_eStartVte = Xmsl_VideoTransitEffect.VTE_CUT;
            messageVideoLink.Transition.m_uiVteDurationMsec = 150;
        }

        /// <summary>
        /// Throws if list is null.
        /// </summary>
        private bool AnyMessageNotEmpty(IList<string> list)
        {
            return list.Any(l => !string.IsNullOrEmpty(l));
        }

        /// <summary>
        /// 1/ Clears drawing, then draws provided text with defined color on defined background color.
        /// 2/ Computes and sets up the video link from drawing to compositor such that the text message gets overlayed correctly over encoder video.
        /// </summary>
        /// <param name="drawing"></param>
        /// <param name="videoLink"></param>
        /// <param name="linesText"></param>
        /// <param name="fontRatio"></param>
        /// <param name="messagePos"></param>
        /// <param name="lineBoxAlignment"></param>
        private void PrepareMessageText(XDrawing drawing, XVideoLink videoLink, string[] linesText, ScreenHeightFontRatio fontRatio, Location messagePos, Alignment lineBoxAlignment = Alignment.Center)
        {
            // Whitespace-only lines are removed, so they take no vertical space; with no lines
            // left nothing is redrawn.
            List<string> validLinesText = linesText?.Where(line => !string.IsNullOrWhiteSpace(line)).ToList();
            if (drawing == null || videoLink == null || validLinesText == null || validLinesText.Count == 0)
            {
                return;
            }

            using (new IntervalWatch())
            {
                //----------Step1: Clear whole Text Drawing (textSize calculation requires a cleared drawing)
                Xmsl_Rect r = new Xmsl_Rect() { m_oSize = drawing.Parameters.m_oFrameSize };
                var retCode = NativeMethods.Xmsl_DrawSolidRectangle(drawing.Handle, ref r, ref messageBackColor);
                // The same padding is used horizontally and vertically, both derived from the
                // frame height.
                Xmsl_Size textPadding = new Xmsl_Size() { m_uiWidth = compositorFrameSize.m_uiHeight / messagePaddingScreenRatioDivider, m_uiHeight = compositorFrameSize.m_uiHeight / messagePaddingScreenRatioDivider };
                // The line height limit is the font-ratio height less the padding on both sides:
                // 1080 / 12 - 2 * 3 = 84 px at Large.
                Xmsl_Size maxLineSize = new Xmsl_Size() { m_uiWidth = compositorFrameSize.m_uiWidth - (2 * textPadding.m_uiWidth), m_uiHeight = (compositorFrameSize.m_uiHeight / (uint)fontRatio) - (2 * textPadding.m_uiHeight) };
                //----------Step2: Compute LineWithContentSizes and display lines of text
                var lineWithContentSizes = new Xmsl_Size[validLinesText.Count];
                var lineOrigins = new Xmsl_Pos[validLinesText.Count];
                var linesTextFontHeight = new uint[validLinesText.Count];
                for (int i = 0; i < validLinesText.Count; i++)
                {
                    //first compute fontSize, textBoxSize and textOrigin. If some lines have larger width texts, then the fontSize must be reduced
                    linesTextFontHeight[i] = ComputeTextLineLayout(drawing.Handle, validLinesText[i] ?? string.Empty, maxLineSize, maxLineSize.m_uiHeight, out lineWithContentSizes[i], out lineOrigins[i]);
                }
                // Box width is the widest line plus side padding; height is each line plus padding
                // above it, plus one padding at the bottom. Two 40 px lines with 3 px padding give
                // 40+3+40+3+3 = 89.
                Xmsl_Rect drawingRectInVideo = new Xmsl_Rect() { m_oSize = new Xmsl_Size() { m_uiWidth = lineWithContentSizes.Max((s) => s.m_uiWidth) + (2 * textPadding.m_uiWidth), m_uiHeight = (uint)lineWithContentSizes.Sum((t) => t.m_uiHeight + textPadding.m_uiHeight) + textPadding.m_uiHeight } };
                //then display each line
                for (int lineIndex = 0; lineIndex < validLinesText.Count; lineIndex++)
                {
                    //placing different lines of text, according to their computed Sizes
                    int lineOffsetX = 0;
                    //line inside box (i.e. stacked text lines) have a viewing parameter
                    if (lineBoxAlignment == Alignment.Center)
                    {
                        // Centres each line within the box, e.g. (200 - 150) / 2 = 25.
                        lineOffsetX = (int)(drawingRectInVideo.m_oSize.m_uiWidth - lineWithContentSizes[lineIndex].m_uiWidth) / 2;
                    }
                    else if (lineBoxAlignment == Alignment.Right)
                    {
                        //From right, i.e. last character alignment (like for date / time watermarks )
                        lineOffsetX = (int)(drawingRectInVideo.m_oSize.m_uiWidth - lineWithContentSizes.Max((t) => t.m_uiWidth) - textPadding.m_uiWidth);
                    }
                    else if (lineBoxAlignment == Alignment.Left)
                    {
                        //From left, i.e. first character alignment 
                        lineOffsetX = (int)(drawingRectInVideo.m_oSize.m_uiWidth - lineWithContentSizes[lineIndex].m_uiWidth - textPadding.m_uiWidth);
                    }

                    //Rectangle of each line
                    Xmsl_Rect lineRect = new Xmsl_Rect()
                    {
                        m_oPos = new Xmsl_Pos()
                        {
                            m_iX = lineOffsetX,
                            m_iY = (int)(lineWithContentSizes.Where((t, i) => i < lineIndex).Sum((t) => t.m_uiHeight) + (((lineIndex + 1) * textPadding.m_uiHeight)))
                        },
                        m_oSize = lineWithContentSizes[lineIndex]
                    };

                    //Position of line contained in table
                    Xmsl_Pos origin = lineRect.m_oPos;
                    // Adds the text origin offset reported by Xmsl_GetTextSize so the glyphs land
                    // inside the line rectangle.
                    origin.m_iX += lineOrigins[lineIndex].m_iX;
                    origin.m_iY += lineOrigins[lineIndex].m_iY;

                    // Failed draw calls are only logged; the other lines are still drawn.
                    retCode = NativeMethods.Xmsl_DrawText(drawing.Handle, validLinesText[lineIndex], linesTextFontHeight[lineIndex], ref origin, ref messageTextColor, ref r, true);
                    Log.Debug($"Group {portIndex}: Xmsl_DrawText (line {lineIndex}) on MessageDrawing returned {retCode}");
                }
                retCode = NativeMethods.Xmsl_FlushDrawing(drawing.Handle);
                Log.Debug($"Xmsl_FlushDrawing on MessageDrawing returned {retCode}");

                //----------Step3: link the (textOrigin,textBoxSize) rectangle in drawing to the virtual whole compositroFrameSize rectangle, to overlay the text when encoding
                videoLink.Parameters.m_uiActiveParams |= ModLinkVideoActiveParams.MANUAL_SROI_DROI;
                // Only the text box of the drawing is taken from the source, not the whole frame.
                videoLink.Parameters.m_oSrcRect = drawingRectInVideo;

                int mergeOriginX = 0, mergeOriginY = 0;
                if (messagePos.IsLeft())
                {
                    mergeOriginX = 0;
                }
                else if (messagePos.IsCenter())
                {
                    // The subtraction is unsigned; a box wider than the frame wraps before the
                    // cast to int.
                    mergeOriginX = (int)(compositorFrameSize.m_uiWidth - drawingRectInVideo.m_oSize.m_uiWidth) / 2;
                }
                else if (messagePos.IsRight())
                {
                    mergeOriginX = (int)(compositorFrameSize.m_uiWidth - drawingRectInVideo.m_oSize.m_uiWidth);
                }

                if (messagePos.IsTop())
                {
                    mergeOriginY = 0;
                }
                else if (messagePos.IsMiddle())
                {
                    // Vertical centring; the same unsigned subtraction as horizontally.
                    mergeOriginY = (int)(compositorFrameSize.m_uiHeight - drawingRectInVideo.m_oSize.m_uiHeight) / 2;
                }
                else if (messagePos.IsBottom())
                {
                    mergeOriginY = (int)(compositorFrameSize.m_uiHeight - drawingRectInVideo.m_oSize.m_uiHeight);
                }

                // Destination size equals source size, so the text is copied without scaling.
                videoLink.Parameters.m_oDstRect = new Xmsl_Rect() { m_oPos = new Xmsl_Pos() { m_iX = mergeOriginX, m_iY = mergeOriginY }, m_oSize = drawingRectInVideo.m_oSize };
            }
        }

        /// <summary>
        /// Starts by selecting given fontSize, and reduce it until text width (constrained by max authorized width) is the closest from given textBox (within given maxTextBoxSize)
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="lineText"></param>
        /// <param name="maxSingleLineSize">max single line size, including padding</param>
        /// <param name="initialFontHeight"></param>
        /// <param name="lineSize"></param>
        /// <param name="lineOrigin"></param>
        /// <returns>fontHeight (in pixels) computed and used for a given 1-line text, that fits within given textBox size</returns>
        private uint ComputeTextLineLayout(ulong handle, string lineText, Xmsl_Size maxSingleLineSize, uint initialFontHeight, out Xmsl_Size lineSize, out Xmsl_Pos lineOrigin)
        {
            // Lowers the font height one pixel at a time until the measured width fits the maximum
            // width; height is not checked.
            using (new IntervalWatch())
            {
                //---------First determine necessary max size of textbox with arbitrary font height
                //then reduce fontheight until content fits within space authorized (i.e. given maxTextBox)
                uint fontHeight = 0;
                Xmsl_Pos dummyBaseLine;
                do
                {
                    // Measures at the current candidate height; lineSize and lineOrigin keep the
                    // last measurement, which is the fitting one on success.
                    NativeMethods.Xmsl_GetTextSize(handle, lineText, initialFontHeight, out lineSize, out lineOrigin, out dummyBaseLine);
                    //First reduce width in a single-line, i.e. with "-" characters
                    if (lineSize.m_uiWidth <= maxSingleLineSize.m_uiWidth)
                    {
                        fontHeight = initialFontHeight; //OK found a correct value
                    }

                    //iterate if needed
                    if (fontHeight == 0)
                    {
                        initialFontHeight--;
                    }
                } while (fontHeight == 0 && initialFontHeight > 10);

                return fontHeight;
            }
        }
    }
}
