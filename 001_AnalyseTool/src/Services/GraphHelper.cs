/*
 * Draws every edge of a GraphX area as a hand-built cubic Bézier, from a port on one face of the
 * source vertex to a port on a face of the target vertex, ending in a filled arrowhead.
 * ApplySCurves switches each edge to manual drawing and redraws it whenever either endpoint moves
 * or resizes. RedrawAllSCurves repeats the drawing for edges that are already switched.
 * SetSCurveGeometry chooses faces from the direction between the vertex centres, spaces edges that
 * share a face into slots, and passes the anchors to BuildGeometryWithAvoidance. That method
 * detours around other vertices' inflated rectangles when sampled curve points fall inside them.
 */
using GraphX.Controls;
using GraphX.Controls.Models;
using QuickGraph;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataObjects;

namespace AnalyseTool.Services
{
    public static class GraphHelper
    {
        /// <summary>
        /// 每一個 port 的間距（像素）。橫向用 Y 分層（上→下），縱向用 X 分層（左→右）。
        /// </summary>
        private const double PORT_SPACING = 25;

        /// <summary>
        /// 平行邊的側向偏移單位（像素）。
        /// </summary>
        private const double PARALLEL_STEP = 25;

        // 維度參數
        private const double HANDLE_FACTOR = 0.32;
        /// <summary>
        /// Handle length is the chord length × HANDLE_FACTOR, clamped to these bounds: a 500px
        /// chord gives 160, a 100px chord is raised to 40, and a 1000px chord is cut to 200.
        /// </summary>
        private const double HANDLE_MIN = 40, HANDLE_MAX = 200;
        private const double CURV_FACTOR = 0.22;
        private const double CURV_MIN = 40, CURV_MAX = 110;
        private const double ARROW_SIZE = 10;

        // 決策調校
        private const double HORIZ_PRIORITY = 1.6;   // 左右與上下的優先比例（越大越偏向左右）
        private const double ARROW_CURVE_BIAS_DEG = -8;
        private const double ARROW_MAX_BIAS_DEG = 12;
        private const double AVOID_MARGIN = 12;      // 與頂點矩形的安全邊界（px）
        private const double AVOID_STEP = 40;        // 側向繞開的步距
        /// <summary>
        /// With a 40px step and a 300px cap, each side tries offsets 40, 80, … 280, so there are at
        /// most seven detours per side.
        /// </summary>
        private const double AVOID_MAX = 300;        // 側向繞開最大偏移      

        /// <summary>
        /// Switches every edge to manual drawing, draws it once, and subscribes handlers on both
        /// end vertices so the edge is recomputed when either one moves or changes size. Null
        /// entries in EdgesList are skipped.
        /// </summary>
        public static void ApplySCurves(GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area)
        {
            foreach (var e in area.EdgesList.Values)
            {
                if (e is null) continue;

                // With ManualDrawing set, the edge shows the geometry passed to
                // SetEdgePathManually instead of routing its own path.
                e.ManualDrawing = true;

                SetSCurveGeometry(area, e);

                e.Source.PositionChanged += (s, ev) => SetSCurveGeometry(area, e);
                e.Target.PositionChanged += (s, ev) => SetSCurveGeometry(area, e);
                e.Source.SizeChanged += (s, ev) => SetSCurveGeometry(area, e);
                e.Target.SizeChanged += (s, ev) => SetSCurveGeometry(area, e);
            }
        }

        /// <summary>
        /// Recomputes geometry for every non-null edge whose ManualDrawing flag is set, such as
        /// those ApplySCurves prepared; edges left to automatic drawing are untouched.
        /// </summary>
        public static void RedrawAllSCurves(GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area)
        {
            foreach (var e in area.EdgesList.Values)
            {
                if (e is not null && e.ManualDrawing)
                    SetSCurveGeometry(area, e);
            }
        }

        /// <summary>
        /// Builds one edge's path in a fixed order: the centres decide the faces, the slot rank on
        /// each face decides the offset along it, then come the anchors and outward normals, and
        /// finally the curve (with avoidance) plus the arrowhead. Slot ranks depend on the other
        /// edges on the same faces.
        /// </summary>
        private static void SetSCurveGeometry(GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area, EdgeControl ec)
        {
            // 位置與大小
            Point sTL = ec.Source.GetPosition();
            Point tTL = ec.Target.GetPosition();
            // ActualWidth and ActualHeight are 0 until the vertex has been laid out, so before
            // that every centre and anchor sits on the top-left corner.
            Size sSize = new Size(ec.Source.ActualWidth, ec.Source.ActualHeight);
            Size tSize = new Size(ec.Target.ActualWidth, ec.Target.ActualHeight);

            // 中心點
            Point sCenter = new Point(sTL.X + sSize.Width / 2, sTL.Y + sSize.Height / 2);
            Point tCenter = new Point(tTL.X + tSize.Width / 2, tTL.Y + tSize.Height / 2);

            // 45° 分割：決定兩端用哪個 side
            var (sSide, tSide) = ChoosePortSides45(sCenter, tCenter);

            // 邊框上的連接點
            GetSideSlotIndex(area, ec.Source, sSide, ec, out int sIndex, out int sCount);
            GetSideSlotIndex(area, ec.Target, tSide, ec, out int tIndex, out int tCount);

            // Slots are centred on the face midpoint: three edges get offsets -25, 0 and +25, two
            // edges get -12.5 and +12.5, and a lone edge sits at the midpoint.
            double sOffset = sCount <= 1 ? 0 : (sIndex - (sCount - 1) / 2.0) * PORT_SPACING;
            double tOffset = tCount <= 1 ? 0 : (tIndex - (tCount - 1) / 2.0) * PORT_SPACING;

            // t0 and tIn are the outward unit normals of the chosen faces, e.g. (1,0) for Right,
            // and they set the direction in which each end leaves its vertex.
            Point p0 = AnchorForSide(sTL, sSize, sSide, sOffset, out var t0);
            Point p3 = AnchorForSide(tTL, tSize, tSide, tOffset, out var tIn);

            var delta = p3 - p0;
            var dist = Math.Sqrt(delta.X * delta.X + delta.Y * delta.Y);
            // Anchors under 1px apart get a plain line with a straight arrowhead and skip the
            // parallel and avoidance steps that follow.
            if (dist < 1.0)
            {
                ec.SetEdgePathManually(GeometryFromLineWithArrow(p0, p3, ARROW_SIZE));
                return;
            }

            // 平行邊編號
            GetParallelInfo(area, ec, out int pIndex, out int pCount);

            double handleLen = Clamp(dist * HANDLE_FACTOR, HANDLE_MIN, HANDLE_MAX);

            // target 端「入向」切線（端口外向法線反向）
            var tInEff = -tIn;

            // tInEff points into the target face, and BuildGeometryWithAvoidance subtracts it, so
            // the last control point lands outside the face. c1Used and c2Used are the controls of
            // whichever final piece was drawn, which the arrow needs for its tangent.
            var result = BuildGeometryWithAvoidance(area, ec.Source, ec.Target, p0, t0, p3, tInEff, out var c1Used, out var c2Used);

            // 箭頭（依曲線切線偏轉）
            foreach (var fig in MakeArrowHeadCurvedByK(c1Used, c2Used, p3, ARROW_SIZE, ARROW_MAX_BIAS_DEG).Figures)
                result.Figures.Add(fig);

            ec.SetEdgePathManually(result);
        }


        /// <summary>
        ///     45° 判斷：dx 相對 dy 夠大才用水平方向；dy 明顯較大時轉向垂直。
        /// </summary>
        private static (PortSide sSide, PortSide tSide) ChoosePortSides45(Point sC, Point tC)
        {
            double dx = tC.X - sC.X;
            double dy = tC.Y - sC.Y;

            double ax = Math.Abs(dx);
            double ay = Math.Abs(dy);

            // Vertical faces are used only when ax < 0.625·ay, that is, when |dy| exceeds
            // 1.6·|dx|. For example, dx=100 with dy=200 gives Bottom→Top, while dx=100 with dy=150
            // stays Right→Left. Coincident centres choose Right→Left.
            bool is45 = ax >= ay * 0.625;
            if (ay >= ax * HORIZ_PRIORITY && !is45)
            {
                // 垂直優先（dy 大）
                if (dy >= 0) return (PortSide.Bottom, PortSide.Top);
                else return (PortSide.Top, PortSide.Bottom);
            }
            else
            {
                // 水平優先（dx 大）
                if (dx >= 0) return (PortSide.Right, PortSide.Left);
                else return (PortSide.Left, PortSide.Right);
            }
        }

        /// <summary>
        ///     給定一個矩形（左上座標 + 大小）與一個 side 以及一個「沿邊的偏移」，
        ///     回傳錨點位置與這個端口的「外側方向向量（垂直於該邊）」。
        ///     注意：偏移方向只作用在「平行該邊」的那個軸。
        /// </summary>
        /// <param name="tl"></param>
        /// <param name="size"></param>
        /// <param name="side"></param>
        /// <param name="offset"></param>
        /// <param name="tangentOutward"></param>
        /// <returns></returns>
        private static Point AnchorForSide(
            Point tl, Size size, PortSide side,
            double offset, out Vector tangentOutward)
        {
            // The offset moves the anchor along the face from its midpoint: the Right face of a
            // 100×60 box at (0,0) with offset -25 gives (100,5).
            switch (side)
            {
                case PortSide.Left:
                    tangentOutward = new Vector(-1, 0); // 往左外
                    return new Point(tl.X, tl.Y + size.Height / 2 + offset);
                case PortSide.Right:
                    tangentOutward = new Vector(1, 0); // 往右外
                    return new Point(tl.X + size.Width, tl.Y + size.Height / 2 + offset);
                case PortSide.Top:
                    tangentOutward = new Vector(0, -1); // 往上外
                    return new Point(tl.X + size.Width / 2 + offset, tl.Y);
                default: // Bottom
                    tangentOutward = new Vector(0, 1);  // 往下外
                    return new Point(tl.X + size.Width / 2 + offset, tl.Y + size.Height);
            }
        }

        /// <summary>
        ///     幾何：只畫一條線 + 簡易箭頭
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="arrowSize"></param>
        /// <returns></returns>
        private static PathGeometry GeometryFromLineWithArrow(Point a, Point b, double arrowSize)
        {
            var path = new PathFigure { StartPoint = a, IsFilled = false, IsClosed = false };
            path.Segments.Add(new LineSegment(b, true));
            var geom = new PathGeometry();
            geom.Figures.Add(path);

            foreach (var f in MakeArrowHead(a, b, arrowSize).Figures)
                geom.Figures.Add(f);

            return geom;
        }

        /// <summary>
        ///     箭頭：target 的 tangent
        /// </summary>
        /// <param name="from"></param>
        /// <param name="tip"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private static PathGeometry MakeArrowHead(Point from, Point tip, double size)
        {
            var dx = tip.X - from.X;
            var dy = tip.Y - from.Y;
            var len = Math.Sqrt(dx * dx + dy * dy);
            // If tip and from coincide, len becomes 1, so dx and dy stay 0 and every arrow point
            // collapses onto the tip instead of dividing by zero.
            if (len < 1e-6)
                len = 1;

            dx /= len;
            dy /= len;

            // tangent 是 source→target 的單位向量
            var tx = dx;
            var ty = dy;
            // 法向
            var nx = -ty;
            var ny = tx;

            // 箭頭三角形三個點
            var p1 = tip;
            // The base centre lies size pixels back along the line, and the two base corners sit
            // 0.6·size to each side of it: 6px for a 10px arrow.
            var p2 = new Point(tip.X - tx * size, tip.Y - ty * size);
            var p3 = new Point(p2.X + nx * (size * 0.6), p2.Y + ny * (size * 0.6));
            var p4 = new Point(p2.X - nx * (size * 0.6), p2.Y - ny * (size * 0.6));

            var fig = new PathFigure { StartPoint = p1, IsClosed = true, IsFilled = true };
            fig.Segments.Add(new LineSegment(p3, true));
            fig.Segments.Add(new LineSegment(p4, true));
            return new PathGeometry { Figures = { fig } };
        }

        /// <summary>
        ///     平行邊編號：找 source 和 tgt 都一樣的兩個 vertex 之間的所有 edge，再照 hashcode 排序後找出 index。
        /// </summary>
        private static void GetParallelInfo(
            GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area,
            EdgeControl ec, out int index, out int count)
        {
            var sVertex = ec.Source.Vertex;
            var tVertex = ec.Target.Vertex;

            var all = area.EdgesList.Values
                .OfType<EdgeControl>()
                .Where(e => (e.Source.Vertex == sVertex && e.Target.Vertex == tVertex) ||
                            (e.Source.Vertex == tVertex && e.Target.Vertex == sVertex))
                .OrderBy(e =>
                    e.GetHashCode())
                .ToList();

            count = all.Count;
            index = all.IndexOf(ec);
        }

        /// <summary>
        ///     取得「這條線在 source 這一側的 index/count」。
        ///     橫向用 Y 分層；縱向用 X 分層。
        /// </summary>
        /// <param name="area"></param>
        /// <param name="ec"></param>
        /// <param name="sSide"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        private static void GetSourcePortIndex(
            GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area,
            EdgeControl ec, PortSide sSide, out int index, out int count)
        {
            // 永遠用 45° 分割結果
            var all = area.EdgesList.Values
                    .OfType<EdgeControl>()
                    .Where(e =>
                    {
                        if (e.Source.Vertex != ec.Source.Vertex) return false;
                        var (ss, _) = ChoosePortSides45(CenterOf(e.Source), CenterOf(e.Target));
                        return ss == sSide;
                    })
                    .OrderBy(e => PerpCoord(CenterOf(e.Target), sSide))
                    .ToList();

            count = all.Count;
            index = all.IndexOf(ec);
        }

        /// <summary>
        ///     取得「這條線在 target 這一側的 index/count」。
        /// </summary>
        /// <param name="area"></param>
        /// <param name="ec"></param>
        /// <param name="tSide"></param>
        /// <param name="index"></param>
        /// <param name="count"></param>
        private static void GetTargetPortIndex(
            GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area,
            EdgeControl ec, PortSide tSide, out int index, out int count)
        {
            var all = area.EdgesList.Values
                  .OfType<EdgeControl>()
                  .Where(e =>
                  {
                      if (e.Target.Vertex != ec.Target.Vertex) return false;
                      var (_, tt) = ChoosePortSides45(CenterOf(e.Source), CenterOf(e.Target));
                      return tt == tSide;
                  })
                  .OrderBy(e => PerpCoord(CenterOf(e.Source), tSide))
                  .ToList();

            count = all.Count;
            index = all.IndexOf(ec);
        }

        private static Point CenterOf(VertexControl vc)
        {
            var tl = vc.GetPosition();
            return new Point(tl.X + vc.ActualWidth / 2d, tl.Y + vc.ActualHeight / 2d);
        }

        /// <summary>
        ///     計算座標的「垂直於 side 的座標」，用於排序（Left/Right 取 Y；Top/Bottom 取 X）。
        /// </summary>
        /// <param name="p"></param>
        /// <param name="side"></param>
        /// <returns></returns>
        private static double PerpCoord(Point p, PortSide side) =>
            side switch
            {
                PortSide.Left or PortSide.Right => p.Y,
                PortSide.Top or PortSide.Bottom => p.X,
                _ => 0
            };

        /// <summary>
        /// Ranks current among all edges that attach to node on the given face, counting node as
        /// either source or target, and returns its position and the group size. index is -1 if
        /// current is not in the group.
        /// </summary>
        private static void GetSideSlotIndex(
                GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area,
                VertexControl node, PortSide side, EdgeControl current,
                out int index, out int count)
        {
            // Sorting by where the far vertex lies along the face makes slot order follow the far
            // vertices. On a Right face, the far vertex highest on screen gets index 0 and
            // therefore the most negative offset, which is the top slot.
            var all = area.EdgesList.Values.OfType<EdgeControl>()
                .Where(ec =>
                {
                    if (ec.Source == node)
                    {
                        var (ss, _) = ChoosePortSides45(CenterOf(ec.Source), CenterOf(ec.Target));
                        return ss == side;
                    }
                    if (ec.Target == node)
                    {
                        var (_, tt) = ChoosePortSides45(CenterOf(ec.Source), CenterOf(ec.Target));
                        return tt == side;
                    }
                    return false;
                })
                .OrderBy(ec => PerpCoord(CenterOf(ec.Source == node ? ec.Target : ec.Source), side))
                .ToList();

            count = all.Count;
            index = all.IndexOf(current);
        }

        private static double Clamp(double v, double lo, double hi) => v < lo ? lo : (v > hi ? hi : v);

        // 依曲線切線偏轉的箭頭
        private static PathGeometry MakeArrowHeadCurvedByK(
            Point c1, Point c2, Point p3, double size, double maxBiasDeg)
        {
            // 由貝茲在 t=1 的切線取方向
            var tan = (p3 - c2) * 3.0;           // B'(1) = 3*(P3 - C2)
            // tan is the end tangent B'(1). Because c2 lies outside the target face, it points
            // into the target, which is the arrow direction; a near-zero length is replaced by 1
            // so the division is defined.
            var len = tan.Length;
            if (len < 1e-6) len = 1;
            var dir = tan / len;                 // 單位方向

            // 用 dir 與 B''(1) 做曲率判斷：角度_bias = -sign(cross) * min(maxBias, curvature)
            // B''(1) = 6*(P3 - 2*C2 + C1)
            var B2 = new Vector(6.0 * (p3.X - 2 * c2.X + c1.X), 6.0 * (p3.Y - 2 * c2.Y + c1.Y));
            // cross is the 2D cross product of the unit tangent with B''(1): its sign tells which
            // way the curve bends at the tip, and its size tells how sharply.
            var cross = dir.X * B2.Y - dir.Y * B2.X;
            // Curvature is |cross| divided by the squared tangent length; the added 1e-6 keeps the
            // division defined.
            var curvature = Math.Abs(cross) / (len * len + 1e-6); // 無量綱
            var bias = 0.0;
            if (curvature >= 1e-4)
            {
                // bias is in radians. The 12° cap is about 0.209 rad and is reached once curvature
                // exceeds about 0.0052. A curvature of 0.002 tilts the arrow 0.08 rad (about 4.6°)
                // in the direction given by -sign(cross).
                bias = -Math.Sign(cross) * Math.Min(maxBiasDeg * Math.PI / 180.0, curvature * 40); // 40 只是把曲率量級拉到可見範圍
            }
            var ca = Math.Cos(bias);
            var sa = Math.Sin(bias);
            var bDir = new Vector(dir.X * ca - dir.Y * sa, dir.X * sa + dir.Y * ca);
            var bPerp = new Vector(-bDir.Y, bDir.X);

            var basePt = new Point(p3.X - bDir.X * size, p3.Y - bDir.Y * size);
            // The base half-width is 0.55·size, which is 5.5px for the 10px arrow, so the triangle
            // is 10px long and 11px wide.
            var w = size * 0.55;

            var leftPt = new Point(basePt.X + bPerp.X * w, basePt.Y + bPerp.Y * w);
            var rightPt = new Point(basePt.X - bPerp.X * w, basePt.Y - bPerp.Y * w);

            var fig = new PathFigure { StartPoint = p3, IsClosed = true, IsFilled = true };
            fig.Segments.Add(new LineSegment(leftPt, true));
            fig.Segments.Add(new LineSegment(rightPt, true));
            return new PathGeometry { Figures = { fig } };
        }

        // 建立幾何
        private static PathGeometry BuildGeometryWithAvoidance(GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area,
                                                      VertexControl srcVc, VertexControl dstVc,
                                                      Point p0, Vector t0, Point p3, Vector tIn,
                                                      out Point c1Used, out Point c2Used)
        {
            // GetObstacleRects is an iterator, so every hit test re-enumerates the vertex list and
            // re-reads the positions rather than using a snapshot.
            var obstacles = GetObstacleRects(area, srcVc, dstVc);
            var chord = (p3 - p0);

            double curvature = Clamp(chord.Length * HANDLE_FACTOR, HANDLE_MIN, HANDLE_MAX);
            var c1 = p0 + t0 * curvature;
            // tIn points into the target, so subtracting it places c2 outside the target face.
            // Both handles extend outward from their ports, which produces the S shape between
            // facing sides.
            var c2 = p3 - tIn * curvature;

            if (!GeometryHitsRects(p0, c1, c2, p3, obstacles))
            {
                // 直線可行 → 記錄實際 c1/c2
                c1Used = c1;
                c2Used = c2;

                var path = new PathFigure { StartPoint = p0, IsClosed = false, IsFilled = false };
                path.Segments.Add(new BezierSegment(c1, c2, p3, true));
                var pg = new PathGeometry();
                pg.Figures.Add(path);
                return pg;
            }

            // 會撞到頂點 → 以中點為轉折，往法向兩側（先左後右）逐步繞開，分成兩段貝茲
            var chord0 = p3 - p0;
            // The caller only reaches here with anchors at least 1px apart, so chord0 becomes a
            // unit vector and left is that vector rotated 90°.
            if (chord0.LengthSquared > 1e-6) chord0.Normalize();
            var left = new Vector(-chord0.Y, chord0.X); // 法向（單位）
            var mid = new Point((p0.X + p3.X) * 0.5, (p0.Y + p3.Y) * 0.5);

            // All offsets on the +1 side are tried, from small to large, before any on the -1
            // side, so the first clear detour found is used.
            foreach (var sign in new[] { +1, -1 })
            {
                for (double offset = AVOID_STEP; offset <= AVOID_MAX; offset += AVOID_STEP)
                {
                    // via is the chord midpoint pushed sideways. For example, offset 80 on a
                    // left-to-right horizontal chord (left = (0,1)) with sign +1 moves it 80px
                    // down on screen.
                    var via = mid + left * (offset * sign);

                    var c1First = p0 + t0 * curvature;
                    var c2First = via - chord0 * curvature;
                    // c2First, via and c1Second lie on one line parallel to the chord, so the two
                    // pieces share a tangent at via and join without a kink.
                    var c1Second = via + chord0 * curvature;
                    var c2Second = p3 - tIn * curvature;

                    bool hitFirst = GeometryHitsRects(p0, c1First, c2First, via, obstacles);
                    bool hitSecond = GeometryHitsRects(via, c1Second, c2Second, p3, obstacles);
                    if (!(hitFirst || hitSecond))
                    {
                        var geom = new PathGeometry();
                        var first = new PathFigure { StartPoint = p0, IsClosed = false, IsFilled = false };
                        first.Segments.Add(new BezierSegment(c1First, c2First, via, true));
                        var second = new PathFigure { StartPoint = via, IsClosed = false, IsFilled = false };
                        second.Segments.Add(new BezierSegment(c1Second, c2Second, p3, true));
                        geom.Figures.Add(first);
                        geom.Figures.Add(second);

                        // 箭頭依最後一段的控制點
                        c1Used = c1Second;
                        c2Used = c2Second;
                        return geom;
                    }
                }
            }

            // 兩側都繞不開 → 退回原本的單段曲線
            c1Used = c1;
            c2Used = c2;

            var fallback = new PathFigure { StartPoint = p0, IsClosed = false, IsFilled = false };
            fallback.Segments.Add(new BezierSegment(c1, c2, p3, true));
            return new PathGeometry { Figures = { fallback } };
        }

        private static IEnumerable<Rect> GetObstacleRects(GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>> area,
                                                          VertexControl excludeA, VertexControl excludeB)
        {
            foreach (var vc in area.VertexList.Values)
            {
                // The edge's own end vertices are excluded, because the curve starts and ends on
                // their faces and would otherwise always count as a hit.
                if (vc == null || vc == excludeA || vc == excludeB) continue;

                var tl = vc.GetPosition();
                var r = new Rect(tl, new Size(vc.ActualWidth, vc.ActualHeight));
                // Each rectangle grows by 12px on every side, so a curve passing within that
                // margin of a vertex counts as a hit.
                r.Inflate(AVOID_MARGIN, AVOID_MARGIN);
                yield return r;
            }
        }

        // 幾何工具：三次貝茲取樣
        private static Point BezierPoint(Point p0, Point c1, Point c2, Point p3, double t)
        {
            // Cubic Bernstein form: t=0 returns p0, t=1 returns p3, and t=0.5 gives (p0 + 3c1 +
            // 3c2 + p3)/8.
            var mt = 1 - t;
            var mt2 = mt * mt;
            var t2 = t * t;
            var x = (mt2 * mt * p0.X) + (3 * mt2 * t * c1.X) + (3 * mt * t2 * c2.X) + (t2 * t * p3.X);
            var y = (mt2 * mt * p0.Y) + (3 * mt2 * t * c1.Y) + (3 * mt * t2 * c2.Y) + (t2 * t * p3.Y);
            return new Point(x, y);
        }

        private static bool GeometryHitsRects(Point p0, Point c1, Point c2, Point p3, IEnumerable<Rect> rects)
        {
            // Takes 33 samples from t=0 to t=1 inclusive; only these points are tested, not the
            // stretches between them.
            const int STEPS = 32;
            for (var i = 0; i <= STEPS; i++)
            {
                var t = i / (double)STEPS;
                var pt = BezierPoint(p0, c1, c2, p3, t);
                if (rects.Any(r => r.Contains(pt)))
                    return true;
            }
            return false;
        }

        private enum PortSide
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }
    }
}
