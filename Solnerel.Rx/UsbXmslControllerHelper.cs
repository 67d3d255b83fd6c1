/*
 * Turns normalized screen subdivisions that are assigned to streams into absolute layout data.
 * Each partial stream's relative rectangle is scaled into its screen's rectangle. The resulting
 * tiles are checked for overlap and edge connectivity and, per UUID, for forming one larger
 * rectangle; each UUID then gets its bounding rectangle and a chain of positions that places every
 * partial stream against an already placed neighbour. RelativeToAbsolutePosition drives this path
 * through IsConfigurationValid, SubdivideFloatRect, MergeRectangles and PositionStreams, while
 * smaller helpers build normalized grids from a monitors layout and copy rectangles to and from
 * the native Xmsl_FloatRect form. The class holds no state, and the list connectivity checks throw
 * on overlapping input, so each caller tests overlap before connectivity. Edge comparisons use
 * exact float equality, so tiles only touch when their shared coordinates are exactly equal.
 */
using System;
using System.Collections.Generic;
using Solnerel.Types;
using System.Linq;
using Solnerel.ServiceInterface;
using Solnerel.Device;

namespace Solnerel.Rx
{
    /// <summary>
    /// Helpers used to build monitors layouts definitions
    /// for one or multiple Xmsl devices (USB, PCIe, whatever...).
    /// </summary>
    public static class UsbXmslControllerHelper
    {
        /// <summary>
        /// Maps a normalized rectangle (every edge in [0, 1]) into original by scaling each edge
        /// with original's size and offsetting it by original's Top or Left. For an original at
        /// Left 100, Top 0 whose size is 200 by 200, a subdivision of Left 0.5, Right 1, Top 0,
        /// Bottom 0.5 yields Left 200, Right 300, Top 0, Bottom 100. Both arguments must be
        /// non-null, differ from RectangleFloat.Empty and have strictly increasing edge pairs, and
        /// any subdivision edge outside [0, 1] is rejected with ArgumentOutOfRangeException.
        /// </summary>
        public static RectangleFloat SubdivideFloatRect(RectangleFloat original,
                                                        RectangleFloat relativeSubdivision)
        {
            if (original == null)
            {
                throw new ArgumentNullException(nameof(original));
            }

            if (relativeSubdivision == null)
            {
                throw new ArgumentNullException(nameof(relativeSubdivision));
            }

            if (original == RectangleFloat.Empty)
            {
                throw new ArgumentException("Argument original cannot be empty");
            }

            if (relativeSubdivision == RectangleFloat.Empty)
            {
                throw new ArgumentException("Argument relativeSubdivision cannot be empty");
            }

            // Strict comparisons reject a zero-width or zero-height original as well as a reversed
            // one.
            if (original.Left >= original.Right || original.Top >= original.Bottom)
            {
                throw new ArgumentOutOfRangeException(nameof(original),
                                                      "At least one edge pair define an empty or reversed edge pair (left-right or top-bottom)");
            }

            // Equal edges are rejected too, so a subdivision can never collapse to a line or a
            // point, and every edge must stay within the unit interval.
            if (relativeSubdivision.Left >= relativeSubdivision.Right
                || relativeSubdivision.Top >= relativeSubdivision.Bottom
                || relativeSubdivision.Left < 0 || relativeSubdivision.Left > 1
                || relativeSubdivision.Right < 0 || relativeSubdivision.Right > 1
                || relativeSubdivision.Top < 0 || relativeSubdivision.Top > 1
                || relativeSubdivision.Bottom < 0 || relativeSubdivision.Bottom > 1)
            {
                throw new ArgumentOutOfRangeException(nameof(relativeSubdivision),
                                                      "At least one edge pair define an empty or reversed edge pair (left-right or top-bottom)");
            }

            SizeFloat originalSize = original.GetSize();

            // Top and Bottom are both offset from original.Top, and Left and Right from
            // original.Left, because the relative values are fractions of the whole extent
            // measured from its top-left corner.
            return new RectangleFloat
            {
                Top = relativeSubdivision.Top * originalSize.Height + original.Top,
                Bottom = relativeSubdivision.Bottom * originalSize.Height + original.Top,
                Left = relativeSubdivision.Left * originalSize.Width + original.Left,
                Right = relativeSubdivision.Right * originalSize.Width + original.Left
            };
        }

        /// <summary>
        /// Returns true only when the two rectangles share interior area; edges that merely touch
        /// do not count because every comparison uses &gt;=. For A spanning Left 0 to Right 1 and B
        /// spanning Left 1 to Right 2 with the same Top and Bottom, rectB.Left &gt;= rectA.Right
        /// holds (1 &gt;= 1), so the result is false. A null rectangle, one equal to Empty, or one
        /// with a reversed or degenerate edge pair throws instead.
        /// </summary>
        public static bool AreRectanglesOverlapped(RectangleFloat rectA, RectangleFloat rectB)
        {
            if (rectA == null)
            {
                throw new ArgumentNullException(nameof(rectA));
            }

            if (rectB == null)
            {
                throw new ArgumentNullException(nameof(rectB));
            }

            if (rectA == RectangleFloat.Empty)
            {
                throw new ArgumentException("rectA", "Rectangle can't be empty");
            }

            if (rectB == RectangleFloat.Empty)
            {
                throw new ArgumentException("rectB", "Rectangle can't be empty");
            }

            if (rectA.Left >= rectA.Right || rectA.Top >= rectA.Bottom)
            {
                throw new ArgumentOutOfRangeException(nameof(rectA),
                                                      "At least one edge pair define an empty or reversed edge pair (left-right or top-bottom)");
            }

            if (rectB.Left >= rectB.Right || rectB.Top >= rectB.Bottom)
            {
                throw new ArgumentOutOfRangeException(nameof(rectB),
                                                      "At least one edge pair define an empty or reversed edge pair (left-right or top-bottom)");
            }

            // Separating-axis test: the rectangles are disjoint if one lies entirely to one side
            // of the other on either axis, and negating that gives overlap.
            return !(rectA.Left >= rectB.Right ||
                     rectB.Left >= rectA.Right ||
                     rectA.Top >= rectB.Bottom ||
                     rectB.Top >= rectA.Bottom);
        }


        /// <summary>
        /// Decides whether two non-overlapping rectangles are adjacent in the sense the positioning
        /// code needs. They must lie on a common edge line, share a stretch of positive length
        /// along it, and be aligned at one end of that edge. Overlapping input throws rather than
        /// returning false, so callers test overlap first.
        /// </summary>
        public static bool AreRectanglesConnected(RectangleFloat rectA, RectangleFloat rectB)
        {
            if (rectA == null)
            {
                throw new ArgumentNullException(nameof(rectA));
            }

            if (rectB == null)
            {
                throw new ArgumentNullException(nameof(rectB));
            }

            if (rectA == RectangleFloat.Empty)
            {
                throw new ArgumentException("Argument rectA cannot be empty");
            }

            if (rectB == RectangleFloat.Empty)
            {
                throw new ArgumentException("Argument rectB cannot be empty");
            }

            if (rectA.Left >= rectA.Right || rectA.Top >= rectA.Bottom)
            {
                throw new ArgumentOutOfRangeException(nameof(rectA),
                                                      "At least one edge pair define an empty or reversed edge pair (left-right or top-bottom)");
            }

            if (rectB.Left >= rectB.Right || rectB.Top >= rectB.Bottom)
            {
                throw new ArgumentOutOfRangeException(nameof(rectB),
                                                      "At least one edge pair define an empty or reversed edge pair (left-right or top-bottom)");
            }

            // Overlap is rejected here rather than reported, so the list overload and
            // PositionStreams, which call this method, depend on their own earlier overlap checks.
            if (AreRectanglesOverlapped(rectA, rectB))
            {
                throw new ArgumentException("Arguments rectA and rectB cannot be overlapped");
            }

            // See XMSL spec for more information on cases described below.
            if ((rectA.Top == rectB.Bottom || rectA.Bottom == rectB.Top)
                && (rectB.Left < rectA.Right && rectA.Left < rectB.Right)
                && (rectA.Left == rectB.Left || rectA.Right == rectB.Right))
            {
                // Vertical case: one rectangle's Top equals the other's Bottom, their horizontal
                // spans overlap by more than a point, and their Left edges or their Right edges
                // coincide. With A at Left 0..2, Top 0..1 and B at Left 0..1, Top 1..2, A.Bottom
                // equals B.Top, 0 < 2 and 0 < 1 both hold, and both Left values are 0, so the
                // result is true. Moving B to Left 0.5..1.5 fails the alignment test.
                return true;
            }

            // Horizontal case: the same three tests with the axes swapped, meaning a shared
            // vertical edge, overlapping vertical spans, and matching Tops or matching Bottoms.
            if ((rectA.Left == rectB.Right || rectA.Right == rectB.Left)
                && (rectB.Top < rectA.Bottom && rectA.Top < rectB.Bottom)
                && (rectA.Top == rectB.Top || rectA.Bottom == rectB.Bottom))
            {
                return true;
            }

            // Rectangles that touch only at a corner, that are separated by a gap, or that share
            // an edge with neither end aligned (such as a narrower tile centred against a wider
            // one) end up here.
            return false;
        }

        /// <summary>
        /// Validates every element like the two-rectangle overload, then compares each unordered
        /// pair once (j starts at i + 1) and stops at the first overlapping pair. A single-element
        /// list has no pairs and returns false, and the work grows with the square of the element
        /// count.
        /// </summary>
        public static bool AreRectanglesOverlapped(List<RectangleFloat> rectList)
        {
            if (rectList == null)
            {
                throw new ArgumentNullException(nameof(rectList));
            }

            if (rectList.Count == 0)
            {
                throw new ArgumentException("Argument rectList is empty");
            }

            if (rectList.Any(rect => (rect == null || rect == RectangleFloat.Empty)))
            {
                throw new ArgumentException("Argument rectList cannot contain a null or empty rectangle");
            }

            if (rectList.Any(rect => (rect.Left >= rect.Right || rect.Top >= rect.Bottom)))
            {
                throw new ArgumentOutOfRangeException(nameof(rectList),
                                                      "At least one rectangle in the list has one edge pair defining an empty or reversed edge pair (left-right or top-bottom)");
            }

            for (int i = 0; i < rectList.Count; i++)
            {
                for (int j = i + 1; j < rectList.Count; j++)
                {
                    if (AreRectanglesOverlapped(rectList[i], rectList[j]))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks that every tile can be reached from the first element through successive
        /// AreRectanglesConnected links. Overlap is rejected first, which also keeps the pairwise
        /// connectivity test from throwing inside the search. A single-element list returns true.
        /// </summary>
        public static bool AreRectanglesConnected(List<RectangleFloat> rectList)
        {
            if (rectList == null)
            {
                throw new ArgumentNullException(nameof(rectList));
            }

            if (rectList.Count == 0)
            {
                throw new ArgumentException("Argument rectList is empty");
            }

            if (rectList.Any(rect => (rect == null || rect == RectangleFloat.Empty)))
            {
                throw new ArgumentException("Argument rectList cannot contain a null or empty rectangle");
            }

            if (rectList.Any(rect => (rect.Left >= rect.Right || rect.Top >= rect.Bottom)))
            {
                throw new ArgumentOutOfRangeException(nameof(rectList),
                                                      "At least one rectangle in the list has one edge pair defining an empty or reversed edge pair (left-right or top-bottom)");
            }

            if (AreRectanglesOverlapped(rectList))
            {
                throw new ArgumentException("Argument rectList cannot have rectangles that are overlapped.");
            }

            // connectedTiles holds the tiles reached so far and remainingTiles those not yet
            // reached. Except removes items by RectangleFloat's equality and also drops repeats;
            // repeats cannot occur here because identical tiles would already have failed the
            // overlap check.
            List<RectangleFloat> connectedTiles =
                new List<RectangleFloat> { rectList.First() };

            List<RectangleFloat> remainingTiles =
                rectList.Except(connectedTiles).ToList();

            // connectedTiles grows while it is walked by index, so each newly reached tile is
            // examined later for its own neighbours. The loop stops once every tile is reached or
            // no unexamined tile is left. For three tiles in a row, A, B and C with A first, i = 0
            // adds B and leaves C remaining; i = 1 then adds C, remaining becomes empty, and the
            // loop ends.
            for (int i = 0; i < connectedTiles.Count && remainingTiles.Count > 0; i++)
            {
                // The Where query is enumerated once by AddRange while remainingTiles is
                // unchanged, so each unreached tile is added at most once.
                connectedTiles.AddRange(
                    remainingTiles.Where(j => AreRectanglesConnected(connectedTiles[i], j))
                    );

                // Recomputing from the full list keeps remainingTiles consistent with everything
                // added so far.
                remainingTiles = rectList.Except(connectedTiles).ToList();
            }

            // Any tile that is left over shares no qualifying edge with the group reached from the
            // first tile.
            return remainingTiles.Count == 0;
        }

        /// <summary>
        /// Tests whether the tiles exactly cover their bounding box using a corner-parity rule. The
        /// four bounding-box corners and the four corners of every tile are pooled, and the result
        /// is true only if every distinct point occurs an even number of times. A null or empty
        /// list throws ArgumentNullException. Null or Empty elements, degenerate tiles, overlapping
        /// tiles and unconnected tiles also throw, so only a non-overlapping, connected set reaches
        /// the parity test.
        /// </summary>
        public static bool DoesRectangleListFormLargerRectangle(List<RectangleFloat> rectList)
        {
            if (rectList == null || rectList.Count == 0)
            {
                throw new ArgumentNullException(nameof(rectList));
            }

            if (rectList.Any(i => (i == null || i == RectangleFloat.Empty)))
            {
                throw new ArgumentException("Argument rectList cannot have a null or an empty rectangle value.");
            }

            if (rectList.Any(rect => (rect.Left >= rect.Right || rect.Top >= rect.Bottom)))
            {
                throw new ArgumentOutOfRangeException("One or many rectangles of argument rectList has one or many properties out of range");
            }

            if (AreRectanglesOverlapped(rectList))
            {
                throw new ArgumentException("Argument rectList cannot have rectangles that are overlapped.");
            }

            if (!AreRectanglesConnected(rectList))
            {
                throw new ArgumentException("Argument rectList cannot have rectangles that are not connected.");
            }

            // Bounding box of all tiles; its corners are the outer corners that a perfect tiling
            // must reproduce.
            float minX = rectList.Min(i => i.Left);
            float minY = rectList.Min(i => i.Top);
            float maxX = rectList.Max(i => i.Right);
            float maxY = rectList.Max(i => i.Bottom);

            // Seeding the pool with the bounding-box corners makes an outer corner count twice
            // when exactly one tile supplies it, and once (odd) when no tile reaches it, as with
            // the missing corner of an L shape.
            List<PositionFloat> positions = new List<PositionFloat>()
            {
                new PositionFloat
                {
                    X = minX,
                    Y = minY
                },
                new PositionFloat
                {
                    X = maxX,
                    Y = minY
                },
                new PositionFloat
                {
                    X = minX,
                    Y = maxY
                },
                new PositionFloat
                {
                    X = maxX,
                    Y = maxY
                }
            };


            // Shared interior corners collect two or four entries, one from each tile that meets
            // there.
            foreach (var rectangle in rectList)
            {
                positions.AddRange(new List<PositionFloat>
                {
                    new PositionFloat
                    {
                        X = rectangle.Left,
                        Y = rectangle.Top
                    },
                    new PositionFloat
                    {
                        X = rectangle.Right,
                        Y = rectangle.Top
                    },
                    new PositionFloat
                    {
                        X = rectangle.Left,
                        Y = rectangle.Bottom
                    },
                    new PositionFloat
                    {
                        X = rectangle.Right,
                        Y = rectangle.Bottom
                    }
                });
            }

            // Take two tiles, Left 0..1 and Left 1..2, both spanning Top 0..1. Together with the
            // bounding corners they give (0,0), (2,0), (0,1), (2,1), (1,0) and (1,1) twice each,
            // all even, so the result is true. Adding a third tile at Left 0..1, Top 1..2 makes an
            // L whose bounding corner (2,2) appears only once, so the result is false. Grouping
            // uses PositionFloat's equality, so corners must match exactly.
            return !(positions.GroupBy(i => i).Any(i => (i.Count() % 2) != 0));
        }

        /// <summary>
        /// Decides whether a full layout is usable; each entry pairs a screen rectangle with
        /// partial streams placed in it by normalized subdivisions. Malformed entries throw. It
        /// returns false when all partial streams share one UUID, when the absolute tiles of all
        /// screens overlap or are not connected, or when any UUID's tiles do not form a single
        /// rectangle. Subdivision edges outside [0, 1] are not checked here, so SubdivideFloatRect
        /// throws for them instead of the method returning false.
        /// </summary>
        public static bool IsConfigurationValid(
            List<ValueTuple<RectangleFloat, List<ValueTuple<StreamId, RectangleFloat>>>> relativeSubdivisionsByScreen)
        {
            if (relativeSubdivisionsByScreen == null)
            {
                throw new ArgumentNullException(nameof(relativeSubdivisionsByScreen));
            }

            if (relativeSubdivisionsByScreen.Count == 0)
            {
                throw new ArgumentException("Argument relativeSubdivisionsByScreen is empty");
            }

            // Each screen needs non-degenerate edges and at least one partial stream, and each
            // partial stream needs a StreamId whose IsValid returns true plus a non-degenerate
            // rectangle. A null StreamId or a null stream list is caught by the null-conditional
            // operators, and || stops evaluation before the later Any calls touch them.
            if (relativeSubdivisionsByScreen.Any(i => (i.Item1 == null
                                                       || i.Item1.Top >= i.Item1.Bottom
                                                       || i.Item1.Left >= i.Item1.Right
                                                       || (i.Item2?.Count ?? 0) == 0
                                                       || i.Item2.Any(j => j.Item1?.IsValid() != true)
                                                       || i.Item2.Any(j => j.Item2 == null)
                                                       || i.Item2.Any(j => j.Item2.Top >= j.Item2.Bottom)
                                                       || i.Item2.Any(j => j.Item2.Left >= j.Item2.Right)))
                )
            {
                throw new ArgumentException("Argument relativeSubdivisionsByScreen contains invalid elements");
            }

            // A configuration whose partial streams all carry one UUID returns false, so a layout
            // that passes always spans at least two distinct UUIDs.
            if (relativeSubdivisionsByScreen.SelectMany(i => i.Item2).Select(i => i.Item1.Uuid).Distinct().Count() == 1)
            {
                return false;
            }

            // Every partial stream's subdivision is scaled into its own screen's rectangle, so
            // tiles from different screens share one coordinate space and can be compared with
            // each other.
            List<ValueTuple<string, RectangleFloat>> relativeSubdivisionsByScreenByUuidAbsolute =
                (from i in relativeSubdivisionsByScreen
                 from j in i.Item2
                 select new ValueTuple<string, RectangleFloat>(j.Item1.Uuid, SubdivideFloatRect(i.Item1, j.Item2)))
                         .ToList();

            List<RectangleFloat> screenSubdivisions =
                relativeSubdivisionsByScreenByUuidAbsolute.Select(i => i.Item2).ToList();

            // Across all UUIDs the tiles must not overlap and must form one connected group. The
            // overlap test comes first because AreRectanglesConnected throws on overlap, and ||
            // skips that call once overlap is found.
            if (AreRectanglesOverlapped(screenSubdivisions) || !AreRectanglesConnected(screenSubdivisions))
            {
                return false;
            }

            // For each UUID the overlap and connectivity tests run again, followed by the
            // larger-rectangle test. The && operator keeps DoesRectangleListFormLargerRectangle,
            // which throws on such input, from running on a group that overlaps or is
            // disconnected. Groups are keyed by the exact UUID string.
            return (relativeSubdivisionsByScreenByUuidAbsolute.GroupBy(i => i.Item1,
                                                                       j => j.Item2,
                                                                       (key, elements) => new Tuple<string, List<RectangleFloat>>(key, elements.ToList()))
                                                              .All(i => (!AreRectanglesOverlapped(i.Item2)
                                                                         && AreRectanglesConnected(i.Item2)
                                                                         && DoesRectangleListFormLargerRectangle(i.Item2)))
                    );
        }


        /// <summary>
        /// Generates a grid list of <see cref="RectangleFloat"/> instances that divides the
        /// virtual stream in numRows lines of numColumns columns.
        /// The grid is generated line by line from top left to bottom right.
        /// Rectangles are normalized, the edges are in interval [0.0..1.0].
        /// </summary>
        /// <param name="numRows">Number of lines.</param>
        /// <param name="numColumns">Number of columns.</param>
        /// <returns></returns>
        public static List<RectangleFloat> GenerateRectangleFloatGrid(uint numRows, uint numColumns)
        {
            if (numRows == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numRows));
            }

            if (numColumns == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(numColumns));
            }

            List<RectangleFloat> rectangles = new List<RectangleFloat>((int)(numRows * numColumns));

            for (uint i = 0; i < numRows; i++)
            {
                for (uint j = 0; j < numColumns; j++)
                {
                    // Cell (i, j) spans i/numRows to (i+1)/numRows vertically and j/numColumns to
                    // (j+1)/numColumns horizontally. Cells are appended row by row, so cell (i, j)
                    // sits at index i * numColumns + j. With 2 rows and 3 columns, index 4 is i =
                    // 1, j = 1: Top 0.5, Bottom 1, Left 1/3, Right 2/3. Neighbouring cells compute
                    // their shared edge with the same expression, so those edges compare exactly
                    // equal in the connectivity tests.
                    rectangles.Add(new RectangleFloat
                    {
                        Top = i / (float)numRows,
                        Bottom = (i + 1u) / (float)numRows,
                        Left = j / (float)numColumns,
                        Right = (j + 1u) / (float)numColumns
                    });
                }
            }

            return rectangles;
        }

        /// <summary>
        /// Returns the bounding box of a set of tiles after requiring that they do not overlap, are
        /// connected and exactly form a larger rectangle, so the box covers the same area as the
        /// tiles. An empty list, a null or Empty element, a degenerate tile, or a failure of any of
        /// those tests throws.
        /// </summary>
        public static RectangleFloat MergeRectangles(List<RectangleFloat> rectangles)
        {
            if (rectangles == null)
            {
                throw new ArgumentNullException(nameof(rectangles));
            }

            if (rectangles.Count == 0)
            {
                throw new ArgumentException("Argument rectangles is empty");
            }

            if (rectangles.Any(i => (i == null || i == RectangleFloat.Empty)))
            {
                throw new ArgumentException("Argument rectangles cannot contain null or empty rectangles.");
            }

            if (rectangles.Any(rect => rect.Left >= rect.Right || rect.Top >= rect.Bottom))
            {
                throw new ArgumentOutOfRangeException("At least one rectangle of argument rectangles has at least one property out of range");
            }

            // Overlap is tested before connectivity because the connectivity check throws on
            // overlap with a different message; DoesRectangleListFormLargerRectangle then repeats
            // both checks itself.
            if (AreRectanglesOverlapped(rectangles))
            {
                throw new ArgumentException("Argument rectangles contains overlapping rectangles.");
            }

            if (!AreRectanglesConnected(rectangles))
            {
                throw new ArgumentException("Argument rectangles contains unconnected rectangles.");
            }

            if (!DoesRectangleListFormLargerRectangle(rectangles))
            {
                throw new ArgumentException("Argument rectangles elements do not form a larger rectangle.");
            }

            // Once the tiles are known to fill their bounding box exactly, the minimum and maximum
            // edges give the merged rectangle. Tiles at Left 0..1 and Left 1..2, both over Top
            // 0..1, merge into Left 0, Right 2, Top 0, Bottom 1.
            return new RectangleFloat
            {
                Top = rectangles.Min(i => i.Top),
                Left = rectangles.Min(i => i.Left),
                Bottom = rectangles.Max(i => i.Bottom),
                Right = rectangles.Max(i => i.Right)
            };
        }

        /// <summary>
        /// Builds the positioning chain for the partial streams of one UUID. The first element is
        /// the anchor, with Xmsl_Positioning_NA and a null reference stream. Every other stream is
        /// placed relative to one already placed neighbour, in breadth-first order from the anchor.
        /// Input must be non-empty, valid, under a single UUID, non-overlapping and connected, or
        /// the method throws. The result holds one entry per element, and list order decides both
        /// the anchor and each stream's reference neighbour.
        /// </summary>
        public static List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>> PositionStreams(List<ValueTuple<StreamId, RectangleFloat>> streamsPositions)
        {
            if (streamsPositions == null)
            {
                throw new ArgumentNullException(nameof(streamsPositions));
            }

            if (streamsPositions.Count == 0)
            {
                throw new ArgumentException("Argument streamsPositions is empty");
            }

            if (streamsPositions.Any(o => o.Item1?.IsValid() != true)
                || streamsPositions.Any(p => p.Item2 == null)
                || streamsPositions.Any(r => r.Item2.Top >= r.Item2.Bottom)
                || streamsPositions.Any(s => s.Item2.Left >= s.Item2.Right))
            {
                throw new ArgumentException("Argument streamsPositions contains at least on invalid element.");
            }

            // Requiring exactly one group means every StreamId here names the same UUID;
            // RelativeToAbsolutePosition calls this method once per UUID group.
            if (streamsPositions.GroupBy(t => t.Item1.Uuid).Count() != 1)
            {
                throw new ArgumentException("Argument streamsPositions contains more than one TX UUID.");
            }

            List<RectangleFloat> rectangles = streamsPositions.Select(u => u.Item2).ToList();

            if (AreRectanglesOverlapped(rectangles))
            {
                throw new ArgumentException("Argument streamsPositions cannot have rectangles that are overlapped.");
            }

            if (!AreRectanglesConnected(rectangles))
            {
                throw new ArgumentException("Argument streamsPositions cannot have rectangles that are not connected.");
            }

            List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>> positions =
                new List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>>()
                {
                    //The first partial stream KVM is located on side 0
                    //And the position NA from it.
                    new ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>(streamsPositions.First().Item1,
                                                                                NativeMethods.Xmsl_Positioning.Xmsl_Positioning_NA, null)
                };

            // connectedStreams holds the streams already placed, in placement order, and
            // nonConnectedStreams holds the rest; Except compares whole (StreamId, rectangle)
            // tuples.
            List<ValueTuple<StreamId, RectangleFloat>>
                connectedStreams = new List<ValueTuple<StreamId, RectangleFloat>> { streamsPositions.First() };

            List<ValueTuple<StreamId, RectangleFloat>>
                nonConnectedStreams = streamsPositions.Except(connectedStreams).ToList();

            // This is the same frontier walk as the list connectivity check. Each unplaced stream
            // that touches connectedStreams[i] is placed against it, so every stream ends up
            // referenced to the earliest placed neighbour it connects to.
            for (int i = 0; i < connectedStreams.Count && nonConnectedStreams.Count > 0; i++)
            {
                // The Where query is deferred and runs twice, once in the foreach and again in
                // AddRange. Both runs yield the same streams because neither nonConnectedStreams
                // nor connectedStreams[i] changes between them.
                var rectInformations = nonConnectedStreams
                                          .Where(j => AreRectanglesConnected(connectedStreams[i].Item2, j.Item2));

                foreach (var info in rectInformations)
                {
                    // The positioning value is chosen from the shared edge and the aligned end,
                    // comparing the new stream with the reference. New Top on reference Bottom
                    // gives W with Left aligned and C with Right aligned. New Bottom on reference
                    // Top gives NW (Left aligned) or SW (Right aligned). New Left on reference
                    // Right gives S (Top aligned) or N (Bottom aligned). New Right on reference
                    // Left gives SE (Top aligned) or NE (Bottom aligned). When both ends align the
                    // earlier test wins, and AreRectanglesConnected guarantees that some branch
                    // matches, so the final throw is not reached.
                    positions.Add(info.Item2.Top == connectedStreams[i].Item2.Bottom &&
                                  info.Item2.Left == connectedStreams[i].Item2.Left
                                      ? new ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>(
                                          info.Item1, NativeMethods.Xmsl_Positioning.Xmsl_Positioning_W, connectedStreams[i].Item1)
                                      : info.Item2.Top == connectedStreams[i].Item2.Bottom &&
                                        info.Item2.Right == connectedStreams[i].Item2.Right
                                          ? new ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>(
                                              info.Item1, NativeMethods.Xmsl_Positioning.Xmsl_Positioning_C, connectedStreams[i].Item1)
                                          : info.Item2.Bottom == connectedStreams[i].Item2.Top &&
                                            info.Item2.Left == connectedStreams[i].Item2.Left
                                              ? new ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>(
                                                  info.Item1, NativeMethods.Xmsl_Positioning.Xmsl_Positioning_NW, connectedStreams[i].Item1)
                                              : info.Item2.Bottom == connectedStreams[i].Item2.Top &&
                                                info.Item2.Right == connectedStreams[i].Item2.Right
                                                  ? new ValueTuple<StreamId,
                                                      NativeMethods.Xmsl_Positioning, StreamId>(
                                                      info.Item1, NativeMethods.Xmsl_Positioning.Xmsl_Positioning_SW, connectedStreams[i].Item1)
                                                  : info.Item2.Left == connectedStreams[i].Item2.Right &&
                                                    info.Item2.Top == connectedStreams[i].Item2.Top
                                                      ? new ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>(
                                                          info.Item1, NativeMethods.Xmsl_Positioning.Xmsl_Positioning_S, connectedStreams[i].Item1)
                                                      : info.Item2.Left ==
                                                        connectedStreams[i].Item2.Right &&
                                                        info.Item2.Bottom ==
                                                        connectedStreams[i].Item2.Bottom
                                                          ?
                                                          new ValueTuple<StreamId,
                                                              NativeMethods.Xmsl_Positioning,
                                                              StreamId>(info.Item1,
                                                                        NativeMethods.Xmsl_Positioning
                                                                                     .Xmsl_Positioning_N, connectedStreams[i].Item1)
                                                          : info.Item2.Right ==
                                                            connectedStreams[i].Item2.Left &&
                                                            info.Item2.Top ==
                                                            connectedStreams[i].Item2.Top
                                                              ? new ValueTuple<StreamId, NativeMethods.Xmsl_Positioning,
                                                                  StreamId>(
                                                                  info.Item1, NativeMethods.Xmsl_Positioning.Xmsl_Positioning_SE, connectedStreams[i].Item1)
                                                              : info.Item2.Right ==
                                                                connectedStreams[i].Item2.Left &&
                                                                info.Item2.Bottom ==
                                                                connectedStreams[i].Item2.Bottom
                                                                  ? new ValueTuple<StreamId,
                                                                      NativeMethods.Xmsl_Positioning,
                                                                      StreamId>(info.Item1,
                                                                                NativeMethods
                                                                                    .Xmsl_Positioning
                                                                                    .Xmsl_Positioning_NE,
                                                                                connectedStreams[i].Item1)
                                                                  : throw new Exception(
                                                                      "Hmmm... That should not happen...")
                        );
                }

                // The streams just placed join the frontier, so their own neighbours are placed
                // against them on later iterations.
                connectedStreams.AddRange(rectInformations);

                // Recomputing from the full input keeps the unplaced set consistent with every
                // stream placed so far, which lets the loop end as soon as it becomes empty.
                nonConnectedStreams = streamsPositions.Except(connectedStreams).ToList();
            }

            return positions;
        }

        /// <summary>
        /// Method to transform a list of Tuples containing monitors layouts and relative subdivisions of that monitors layout
        /// to a stream id and monitors layouts (absolute subdivisions)
        /// </summary>
        /// <param name="relativeSubdivisionsByScreen">List of Tuples containing a monitors layout and relative subdivisions of the monitors layout (0.0 to 1.0)</param>
        /// <returns>List of Tuples containing the UUID, the merged monitors layout and the positions of the streams</returns>
        public static List<ValueTuple<string, NativeMethods.Xmsl_FloatRect, List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>>>>
            RelativeToAbsolutePosition(
                List<ValueTuple<RectangleFloat, List<ValueTuple<StreamId, RectangleFloat>>>> relativeSubdivisionsByScreen)
        {
            // Null and empty input both throw ArgumentNullException; malformed elements below
            // throw ArgumentException with the parameter name as its message.
            if (relativeSubdivisionsByScreen == null ||
                relativeSubdivisionsByScreen.Count == 0)
            {
                throw new ArgumentNullException(nameof(relativeSubdivisionsByScreen));
            }

            if (relativeSubdivisionsByScreen.Any(i =>
                                                 (i.Item1 == null
                                                  || i.Item1.Top >= i.Item1.Bottom
                                                  || i.Item1.Left >= i.Item1.Right
                                                  || (i.Item2?.Count ?? 0) == 0
                                                  || i.Item2.Any(j => j.Item1?.IsValid() != true)
                                                  || i.Item2.Any(j => j.Item2 == null)
                                                  || i.Item2.Any(j => j.Item2.Top >= j.Item2.Bottom)
                                                  || i.Item2.Any(j => j.Item2.Left >= j.Item2.Right))
                                                 )
                )
            {
                throw new ArgumentException(nameof(relativeSubdivisionsByScreen));
            }

            // IsConfigurationValid repeats the element checks and returns false for a single UUID,
            // for overlap, for disconnection, or for a UUID whose tiles are not one rectangle.
            // Each of those results becomes an ArgumentException here, so MergeRectangles and
            // PositionStreams below receive per-UUID tiles that already satisfy their checks.
            if (!IsConfigurationValid(relativeSubdivisionsByScreen))
            {
                throw new ArgumentException(nameof(relativeSubdivisionsByScreen));
            }

            List<ValueTuple<string, NativeMethods.Xmsl_FloatRect,
                List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>>>>
                result =
                    new List<ValueTuple<string, NativeMethods.Xmsl_FloatRect,
                        List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>>>
                    >();

            // Each partial stream is converted to absolute coordinates within its screen, as in
            // IsConfigurationValid, and then grouped by StreamId.Uuid. GroupBy keeps groups in the
            // order their UUID first appears and keeps input order within each group, so the first
            // listed partial stream of each UUID becomes its anchor in PositionStreams.
            List<IGrouping<string, ValueTuple<StreamId, RectangleFloat>>> partialStreamsGroupedByRxMacAddress =
                (from i in relativeSubdivisionsByScreen
                 from j in i.Item2
                 select new ValueTuple<StreamId, RectangleFloat>(j.Item1, SubdivideFloatRect(i.Item1, j.Item2)))
                .GroupBy(i => i.Item1.Uuid).ToList();

            foreach (var group in partialStreamsGroupedByRxMacAddress)
            {
                List<ValueTuple<StreamId, RectangleFloat>> partialStreams = group.ToList();

                // The merged bounding rectangle of one UUID's tiles, in absolute coordinates,
                // converted to the native struct.
                NativeMethods.Xmsl_FloatRect dim
                    = MergeRectangles(partialStreams.Select(i => i.Item2).ToList())
                                .ToXmsl_FloatRect();

                // Positions are computed from the absolute rectangles, so partial streams of one
                // UUID on different screens can be placed against each other when their tiles
                // touch.
                List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>> positions =
                    PositionStreams(partialStreams);

                result.Add(
                    new ValueTuple<string, NativeMethods.Xmsl_FloatRect, List<ValueTuple<StreamId, NativeMethods.Xmsl_Positioning, StreamId>>>(
                        group.Key, dim, positions)
                    );
            }

            return result;
        }

        /// <summary>
        /// Copies each edge field by field into the native rectangle without validating the values.
        /// </summary>
        public static NativeMethods.Xmsl_FloatRect ToXmsl_FloatRect(this RectangleFloat rectangleFloat)
        {
            return new NativeMethods.Xmsl_FloatRect
            {
                m_fTop = rectangleFloat.Top,
                m_fBottom = rectangleFloat.Bottom,
                m_fLeft = rectangleFloat.Left,
                m_fRight = rectangleFloat.Right
            };
        }

        /// <summary>
        /// Reverse of ToXmsl_FloatRect: each edge is copied back field by field, again without
        /// validation.
        /// </summary>
        public static RectangleFloat ToRectangleFloat(this NativeMethods.Xmsl_FloatRect xmsl_FloatRect)
        {
            return new RectangleFloat
            {
                Top = xmsl_FloatRect.m_fTop,
                Bottom = xmsl_FloatRect.m_fBottom,
                Left = xmsl_FloatRect.m_fLeft,
                Right = xmsl_FloatRect.m_fRight
            };
        }

        /// <summary>
        /// Converts a <see cref="PhysicalMonitorsLayout"/> instance into
        /// <see cref="Dictionary{TKey, TValue}"/> instance of
        /// <see cref="RxDisplayOutputId"/> keys associated to <see cref="RectangleFloat"/> values.
        /// Generates a grid with monitors layout informations to create a normalized list of
        /// rectangles, the only missing information is the RX MAC address, that can be associated
        /// with the value after this method is called.
        /// </summary>
        /// <param name="physicalMonitorsLayout"><see cref="PhysicalMonitorsLayout"/></param>
        /// <returns></returns>
        public static
            Dictionary<RxDisplayOutputId, RectangleFloat> ToRectangleFloatByRxDisplayOutputIdDictionary(
                this PhysicalMonitorsLayout physicalMonitorsLayout)
        {
            if (physicalMonitorsLayout == null)
            {
                throw new ArgumentNullException(nameof(physicalMonitorsLayout));
            }

            if (physicalMonitorsLayout.OrderedOutputs == null)
            {
                throw new ArgumentNullException(nameof(physicalMonitorsLayout), "OrderedOutputs is null");
            }

            if (physicalMonitorsLayout.OrderedOutputs.Count == 0)
            {
                throw new ArgumentException("OrderedOutputs of argument physicalMonitorsLayout is empty");
            }

            // The grid dimensions come from the layout's MonitorsLayout rather than from the
            // number of outputs.
            physicalMonitorsLayout.MonitorsLayout
                                  .GetColumnsAndRowsCount(
                                      out uint columns,
                                      out uint rows
                                      );

            // A zero row or column count yields an empty dictionary instead of an error, because
            // GenerateRectangleFloatGrid throws on zero.
            if (columns == 0 || rows == 0)
            {
                return new Dictionary<RxDisplayOutputId, RectangleFloat>();
            }

            // Cells are in row-major order, so the output at OrderedOutputs position k maps to row
            // k / columns and column k % columns.
            var rectList = GenerateRectangleFloatGrid(rows, columns);

            // Outputs whose uint value is 0 are skipped but keep their slot, so later outputs
            // still get the cell matching their position. With 1 row, 2 columns and OrderedOutputs
            // [0, X], X maps to the right half (Left 0.5, Right 1). IndexOf returns the first
            // match, ToDictionary throws ArgumentException on a repeated key, and an output at an
            // index of rows times columns or more makes the list indexer throw.
            return physicalMonitorsLayout.OrderedOutputs
                                         .Where(item => (uint)item != 0u)
                                         .ToDictionary(
                                             key => key,
                                             value => rectList[physicalMonitorsLayout.OrderedOutputs.IndexOf(value)]
                                             );
        }
    }
}
