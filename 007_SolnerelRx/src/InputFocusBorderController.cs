/*
 * Draws a rectangular focus frame around a screen region by linking two shared border surfaces,
 * one vertical and one horizontal, into four compositor input ports, one link per edge. Activate
 * must be called with a compositor first; until then, and after Deactivate, AddBorder and every
 * Remove method return without doing anything. Each region index owns one BorderData holding its
 * four links, kept in a dictionary that decides whether a border is present. Adding a border
 * connects the links and publishes a status entry through WriterAccess; removing one disconnects
 * the links, deletes that entry and forgets the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AppAndDevice;

using Solnerel.Device;
using Solnerel.Device.NativeMethods;
using Solnerel.Device.XDirect;
using Solnerel.Types;

using Utilities.Device;

namespace Solnerel.Rx
{
    /// <summary>
    ///  Input focus border color controller
    /// 
    /// The border is drawn using four colored rectangles
    /// </summary>
    public class InputFocusBorderController
    {
        /// <summary>
        /// Keys into the compositor port layout: each region takes a block of four consecutive
        /// ports, and the offsets below pick the edge within that block.
        /// </summary>
        private static readonly LoggerExt Log = new LoggerExt( NLog.LogManager.GetCurrentClassLogger() );
        private static readonly int RegionOffsetForCompositorLink = 4;
        private static readonly int LeftBorderOffsetForCompositorLink = 0;
        private static readonly int TopBorderOffsetForCompositorLink = 1;
        private static readonly int RightBorderOffsetForCompositorLink = 2;
        private static readonly int BottomBorderOffsetForCompositorLink = 3;

        /// <summary>
        /// These two region indexes do not get their own port block; AddBorder maps both onto the
        /// ports of region 0.
        /// </summary>
        public static int VirtualSurfaceRegionIndex { get; } = 16;
        public static int OutputSurfaceRegionIndex { get; } = 17;

        private readonly IQuadrantBorderSurfaces borderSurfaces;
        private readonly int portIndex;
        /// <summary>
        /// One entry per region that currently shows a border; the presence of a key is what
        /// IsBorderPresent reports and what makes a second AddBorder for it a no-op.
        /// </summary>
        private readonly Dictionary<int, BorderData> borderDataByRegionIndex = new Dictionary<int, BorderData>( 4 );

        /// <summary>
        /// Set only by Activate and used as the destination of every link that AddBorder creates.
        /// </summary>
        private XCompositor compositor;

        public InputFocusBorderController( IQuadrantBorderSurfaces borderSurfaces, int portIndex )
        {
            this.borderSurfaces = borderSurfaces;
            this.portIndex = portIndex;
        }

        public bool IsActivated { get; private set; } = false;

        /// <summary>
        /// A second call while already active is ignored, so the first compositor passed in stays
        /// in use until Deactivate.
        /// </summary>
        public void Activate( XCompositor compositor )
        {
            if ( IsActivated )
            {
                return;
            }

            this.compositor = compositor;
            this.IsActivated = true;
            // Publishes a per-port status entry that Deactivate removes under the same key.
            WriterAccess.Instance.AddOrUpdate( $"Controller.{nameof( InputFocusBorderController )}.Displays.{portIndex}", "Activated" );
            Log.Info( $"Display{portIndex}: {nameof( InputFocusBorderController )} is activated." );
        }
        public void Deactivate()
        {
            if ( !IsActivated )
            {
                return;
            }

            // Must run before the flag is cleared, because RemoveAllBorders does nothing once the
            // controller is inactive.
            RemoveAllBorders();

            this.IsActivated = false;
            WriterAccess.Instance.Remove( $"Controller.{nameof( InputFocusBorderController )}.Displays.{portIndex}" );
            Log.Info( $"Display{portIndex}: {nameof( InputFocusBorderController )} is deactivated." );
        }

        public bool IsBorderPresent( int regionIndex )
        {
            return borderDataByRegionIndex.ContainsKey( regionIndex );
        }

        /// <summary>
        /// Builds four links so that the left and right bars span the full region height and the
        /// top and bottom bars fill only the gap between them. Example with Left 100, Top 50, size
        /// 400x300 and thickness 4: left bar at (100,50) sized 4x300, top bar at (104,50) sized
        /// 392x4, and the bottom bar at x 104 with its y set to Bottom minus 4.
        /// </summary>
        public void AddBorder( int regionIndex, Rectangle region )
        {
            if ( !IsActivated )
            {
                return;
            }

            // A second add for the same index does not update the geometry; remove the border
            // first to redraw it with a new rectangle.
            if ( IsBorderPresent( regionIndex ) )
            {
                // Border has been present, ignore.
                return;
            }

            // Both shared surfaces are needed, since every border uses each of them twice; if
            // either is null, only an error is logged and nothing is recorded for the region.
            if ( borderSurfaces.HorizontalSurface != null && borderSurfaces.VerticalSurface != null )
            {
                // Tells the compositor which link parameters to apply: z-order, destination
                // rectangle and clip rectangle.
                const ModLinkVideoActiveParams SetPortVideoAttributes = ModLinkVideoActiveParams.ZOrder | ModLinkVideoActiveParams.DstRect | ModLinkVideoActiveParams.ClipRect;

                Xmsl_Size verticalBorderSize = new Xmsl_Size( (uint)borderSurfaces.Thickness, (uint)region.GetSize().Height );
                // Subtracting two thicknesses keeps the horizontal bars from overlapping the
                // vertical bars at the corners.
                Xmsl_Size horizontalBorderSize = new Xmsl_Size( (uint)( region.GetSize().Width - borderSurfaces.Thickness * 2 ), (uint)borderSurfaces.Thickness );

                // The clip rectangle equals the region itself, so no edge piece can draw outside
                // the framed area.
                Xmsl_Rect clipRect = new Xmsl_Rect
                {
                    m_oPos = new Xmsl_Pos( region.Left, region.Top ),
                    m_oSize = new Xmsl_Size( (uint)region.GetSize().Width, (uint)region.GetSize().Height )
                };

                BorderData data = new BorderData();

                // Regions 16 and 17 reuse the port block of region 0, so they cannot show a border
                // at the same time as region 0 without sharing ports.
                int tmpRegionIndex = ( regionIndex == VirtualSurfaceRegionIndex || regionIndex == OutputSurfaceRegionIndex ) ? 0 : regionIndex;

                data.LeftFocusBorderToCompositorLink = new XVideoLink
                {
                    Name = $"Region{portIndex}-{regionIndex}.LeftBorderVideoLink",
                    Source = borderSurfaces.VerticalSurface,
                    Destination = compositor,
                    DestinationPortIndex = DisplayOutputController.QuadrantInputFocusBorderCompositorIndexBase + (uint)( ((uint)tmpRegionIndex * RegionOffsetForCompositorLink) + LeftBorderOffsetForCompositorLink ),
                };
                data.LeftFocusBorderToCompositorLink.Parameters.m_uiActiveParams = SetPortVideoAttributes;
                data.LeftFocusBorderToCompositorLink.Parameters.m_uiZOrder = DisplayOutputController.InputFocusBorderCompositorZOrder;
                data.LeftFocusBorderToCompositorLink.Parameters.m_oDstRect = new Xmsl_Rect()
                {
                    m_oPos = new Xmsl_Pos( region.Left, region.Top ),
                    m_oSize = verticalBorderSize
                };
                data.LeftFocusBorderToCompositorLink.Parameters.m_oClipRect = clipRect;

                data.TopFocusBorderToCompositorLink = new XVideoLink
                {
                    Name = $"Region{portIndex}-{regionIndex}.TopBorderVideoLink",
                    Source = borderSurfaces.HorizontalSurface,
                    Destination = compositor,
                    DestinationPortIndex = DisplayOutputController.QuadrantInputFocusBorderCompositorIndexBase + (uint)( ( (uint)tmpRegionIndex * RegionOffsetForCompositorLink ) + TopBorderOffsetForCompositorLink ),
                };
                data.TopFocusBorderToCompositorLink.Parameters.m_uiActiveParams = SetPortVideoAttributes;
                data.TopFocusBorderToCompositorLink.Parameters.m_uiZOrder = DisplayOutputController.InputFocusBorderCompositorZOrder;
                data.TopFocusBorderToCompositorLink.Parameters.m_oDstRect = new Xmsl_Rect()
                {
                    m_oPos = new Xmsl_Pos( region.Left + borderSurfaces.Thickness, region.Top ),
                    m_oSize = horizontalBorderSize
                };
                data.TopFocusBorderToCompositorLink.Parameters.m_oClipRect = clipRect;

                data.RightFocusBorderToCompositorLink = new XVideoLink
                {
                    Name = $"Region{portIndex}-{regionIndex}.RightBorderVideoLink",
                    Source = borderSurfaces.VerticalSurface,
                    Destination = compositor,
                    DestinationPortIndex = DisplayOutputController.QuadrantInputFocusBorderCompositorIndexBase + (uint)( ( (uint)tmpRegionIndex * RegionOffsetForCompositorLink ) + RightBorderOffsetForCompositorLink ),
                };
                data.RightFocusBorderToCompositorLink.Parameters.m_uiActiveParams = SetPortVideoAttributes;
                data.RightFocusBorderToCompositorLink.Parameters.m_uiZOrder = DisplayOutputController.InputFocusBorderCompositorZOrder;
                data.RightFocusBorderToCompositorLink.Parameters.m_oDstRect = new Xmsl_Rect()
                {
                    m_oPos = new Xmsl_Pos( region.Right - borderSurfaces.Thickness, region.Top ),
                    m_oSize = verticalBorderSize
                };
                data.RightFocusBorderToCompositorLink.Parameters.m_oClipRect = clipRect;

                data.BottomFocusBorderToCompositorLink = new XVideoLink
                {
                    Name = $"Region{portIndex}-{regionIndex}.BottomBorderVideoLink",
                    Source = borderSurfaces.HorizontalSurface,
                    Destination = compositor,
                    DestinationPortIndex = DisplayOutputController.QuadrantInputFocusBorderCompositorIndexBase + (uint)( ( (uint)tmpRegionIndex * RegionOffsetForCompositorLink ) + BottomBorderOffsetForCompositorLink ),
                };
                data.BottomFocusBorderToCompositorLink.Parameters.m_uiActiveParams = SetPortVideoAttributes;
                data.BottomFocusBorderToCompositorLink.Parameters.m_uiZOrder = DisplayOutputController.InputFocusBorderCompositorZOrder;
                data.BottomFocusBorderToCompositorLink.Parameters.m_oDstRect = new Xmsl_Rect()
                {
                    m_oPos = new Xmsl_Pos( region.Left + borderSurfaces.Thickness, region.Bottom - borderSurfaces.Thickness ),
                    m_oSize = horizontalBorderSize
                };
                data.BottomFocusBorderToCompositorLink.Parameters.m_oClipRect = clipRect;

                // Connecting happens only after all four links are fully set up, so each link goes
                // live with its final geometry.
                data.LeftFocusBorderToCompositorLink.Connect();
                data.TopFocusBorderToCompositorLink.Connect();
                data.RightFocusBorderToCompositorLink.Connect();
                data.BottomFocusBorderToCompositorLink.Connect();

                // Builds a readable dump of the four destination rectangles, stored under a
                // per-region key that the Remove methods delete.
                var writeString = new System.Text.StringBuilder();
                writeString.AppendLine( $"Border for region {region}" );
                writeString.AppendLine( "--------------------------------" );
                writeString.AppendLine( $"Left: {data.LeftFocusBorderToCompositorLink.Parameters.m_oDstRect}" );
                writeString.AppendLine( $"Top: {data.TopFocusBorderToCompositorLink.Parameters.m_oDstRect}" );
                writeString.AppendLine( $"Right: {data.RightFocusBorderToCompositorLink.Parameters.m_oDstRect}" );
                writeString.AppendLine( $"Bottom: {data.BottomFocusBorderToCompositorLink.Parameters.m_oDstRect}" );
                WriterAccess.Instance.AddOrUpdate( $"Controller.{nameof( InputFocusBorderController )}.Displays.{portIndex}.Borders.Region.{regionIndex}", writeString );

                // The region is recorded only after its links are connected and its status entry
                // is written.
                borderDataByRegionIndex.Add( regionIndex, data );

                Log.Info( $"Display{portIndex}: {nameof( InputFocusBorderController )} Add border for region {regionIndex}." );
            }
            else
            {
                Log.Error( $"Display{portIndex}: Border not shown, not all drawing surfaces were found." );
            }
        }
        /// <summary>
        /// Unknown indexes are ignored silently.
        /// </summary>
        public void RemoveBorder( int regionIndex )
        {
            if ( !IsActivated )
            {
                return;
            }

            if ( borderDataByRegionIndex.TryGetValue( regionIndex, out BorderData value ) )
            {
                value.Disconnect();
                WriterAccess.Instance.Remove( $"Controller.{nameof( InputFocusBorderController )}.Displays.{portIndex}.Borders.Region.{regionIndex}" );
                borderDataByRegionIndex.Remove( regionIndex );

                Log.Info( $"Display{portIndex}: {nameof( InputFocusBorderController )} Removed border for region {regionIndex}." );
            }
        }
        /// <summary>
        /// Leaves the controller active, so new borders can still be added afterwards.
        /// </summary>
        public void RemoveAllBorders()
        {
            if ( !IsActivated )
            {
                return;
            }

            // The loop only reads the dictionary, so clearing it after the loop is safe; all links
            // are disconnected before any entry is dropped.
            foreach ( var kp in borderDataByRegionIndex )
            {
                kp.Value.Disconnect();
                WriterAccess.Instance.Remove( $"Controller.{nameof( InputFocusBorderController )}.Displays.{portIndex}.Borders.Region.{kp.Key}" );
            }
            borderDataByRegionIndex.Clear();
        }
        /// <summary>
        /// Removes every border whose index is not in the given set; an empty set removes all
        /// borders, just like RemoveAllBorders.
        /// </summary>
        public void RemoveAllBordersExcept( IEnumerable<int> regionIndexes )
        {
            if ( !IsActivated )
            {
                return;
            }

            // Copied into a list first, because removing entries while enumerating the dictionary
            // itself would throw.
            var leftovers = borderDataByRegionIndex.Where( kp => !regionIndexes.Contains( kp.Key ) ).ToList();

            foreach ( var kp in leftovers )
            {
                kp.Value.Disconnect();
                WriterAccess.Instance.Remove( $"Controller.{nameof( InputFocusBorderController )}.Displays.{portIndex}.Borders.Region.{kp.Key}" );
                borderDataByRegionIndex.Remove( kp.Key );
            }
        }

        /// <summary>
        /// Holds the four edge links of one region; the vertical surface feeds left and right, the
        /// horizontal surface feeds top and bottom.
        /// </summary>
        private class BorderData
        {
            public XVideoLink LeftFocusBorderToCompositorLink { get; set; } = null;
            public XVideoLink TopFocusBorderToCompositorLink { get; set; } = null;
            public XVideoLink RightFocusBorderToCompositorLink { get; set; } = null;
            public XVideoLink BottomFocusBorderToCompositorLink { get; set; } = null;

            /// <summary>
            /// Each link is disconnected and cleared only if it exists and reports being connected;
            /// a link that is not connected keeps its reference.
            /// </summary>
            public void Disconnect()
            {
                if ( LeftFocusBorderToCompositorLink?.IsConnected ?? false )
                {
                    LeftFocusBorderToCompositorLink.Disconnect();
                    LeftFocusBorderToCompositorLink = null;
                }
                if ( TopFocusBorderToCompositorLink?.IsConnected ?? false )
                {
                    TopFocusBorderToCompositorLink.Disconnect();
                    TopFocusBorderToCompositorLink = null;
                }
                if ( RightFocusBorderToCompositorLink?.IsConnected ?? false )
                {
                    RightFocusBorderToCompositorLink.Disconnect();
                    RightFocusBorderToCompositorLink = null;
                }
                if ( BottomFocusBorderToCompositorLink?.IsConnected ?? false )
                {
                    BottomFocusBorderToCompositorLink.Disconnect();
                    BottomFocusBorderToCompositorLink = null;
                }
            }
        }
    }
}
