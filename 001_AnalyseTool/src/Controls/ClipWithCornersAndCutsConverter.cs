/*
 * Turns a bound width and height into a clip Geometry. The base is a rectangle with 15-pixel
 * rounded corners, and two notch shapes are cut from it, one from the top-left corner and one from
 * the top-right. Each notch is a PathFigure of unstroked lines and cubic Béziers, held in its own
 * PathGeometry. Both notches are removed by two chained Exclude combinations, the geometry is
 * rebuilt on every call, and ConvertBack is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AnalyseTool.Controls
{
    /// <summary>
    /// 윈도우 클리핑 Geometry 생성기.
    /// 클리핑 모양(좌상/우상 패널 절단 + 라운드)을 만든다.
    /// </summary>
    public class ClipWithCornersAndCutsConverter : IMultiValueConverter
    {
        /// <summary>
        /// Builds a rounded rectangle of the given size with two notches removed: 140×38 at the
        /// top-left, and 210×30 in the topRightCut figure, which starts at y = 0 and so sits at
        /// the top-right.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both inputs must arrive as boxed doubles; an int, a string or an unset value fails
            // the pattern and yields an empty geometry instead of an exception.
            if (values.Length < 2 || !(values[0] is double actualWidth) || !(values[1] is double actualHeight))
                return Geometry.Empty;

            // One radius serves the outer rounded corners and every fillet inside both notches.
            const double radius = 15.0;

            // 기본치(픽셀)
            const double topRightCutWidth = 210.0; // 우상 패널 가로 길이
            const double topRightCutHeight = 30.0; // 우상 패널 세로 높이
            const double topLeftCutWidth = 140.0;     // 좌상 패널 가로 길이
            const double topLeftCutHeight = 38.0;     // 좌상 패널 세로 높이

            // 기본 라운드 사각 클리핑
            RectangleGeometry mainClip = new RectangleGeometry
            {
                Rect = new Rect(0, 0, actualWidth, actualHeight),
                RadiusX = radius,
                RadiusY = radius
            };

            // 좌상 패널 절단 모양
            PathFigure topLeftCutFigure = new PathFigure { StartPoint = new Point(0, 0) };
            // The figure is never closed explicitly, so for filling it is joined from its last
            // point (0, 53) back to the start (0, 0); the removed area therefore runs down the
            // left edge 15 pixels below the 38-pixel notch depth.
            topLeftCutFigure.Segments.Add(new LineSegment(new Point(topLeftCutWidth, 0), false));
            // With the constants, the path runs along the top to (140, 0), curves to (125, 15),
            // drops to (125, 23), curves to (110, 38), runs left to (15, 38) and curves to (0,
            // 53).
            topLeftCutFigure.Segments.Add(new BezierSegment(new Point(topLeftCutWidth, 0), new Point(topLeftCutWidth - radius, 0), new Point(topLeftCutWidth - radius, radius), false));
            topLeftCutFigure.Segments.Add(new LineSegment(new Point(topLeftCutWidth - radius, topLeftCutHeight - radius), false));
            topLeftCutFigure.Segments.Add(new BezierSegment(new Point(topLeftCutWidth - radius, topLeftCutHeight - radius), new Point(topLeftCutWidth - radius, topLeftCutHeight), new Point(topLeftCutWidth - 2 * radius, topLeftCutHeight), false));
            topLeftCutFigure.Segments.Add(new LineSegment(new Point(radius, topLeftCutHeight), false));
            topLeftCutFigure.Segments.Add(new BezierSegment(new Point(radius, topLeftCutHeight), new Point(0, topLeftCutHeight), new Point(0, topLeftCutHeight + radius), false));

            PathGeometry topLeftCut = new PathGeometry();
            topLeftCut.Figures.Add(topLeftCutFigure);

            // 우상 패널 절단 모양
            PathFigure topRightCutFigure = new PathFigure { StartPoint = new Point(actualWidth, 0) };
            // Mirrors the top-left notch from the right edge: for a width W it visits (W-210, 0),
            // (W-195, 15), (W-180, 30), (W-15, 30) and ends at (W, 45).
            topRightCutFigure.Segments.Add(new LineSegment(new Point(actualWidth - topRightCutWidth, 0), false));
            topRightCutFigure.Segments.Add(new BezierSegment(new Point(actualWidth - topRightCutWidth, 0), new Point(actualWidth - topRightCutWidth + radius, 0), new Point(actualWidth - topRightCutWidth + radius, radius), false));
            // With a 30-pixel height and a 15-pixel radius, this line starts and ends at (W-195,
            // 15), so the two fillets meet with no straight vertical run between them.
            topRightCutFigure.Segments.Add(new LineSegment(new Point(actualWidth - topRightCutWidth + radius, topRightCutHeight - radius), false));
            topRightCutFigure.Segments.Add(new BezierSegment(new Point(actualWidth - topRightCutWidth + radius, topRightCutHeight - radius), new Point(actualWidth - topRightCutWidth + radius, topRightCutHeight), new Point(actualWidth - topRightCutWidth + 2 * radius, topRightCutHeight), false));
            topRightCutFigure.Segments.Add(new LineSegment(new Point(actualWidth - radius, topRightCutHeight), false));
            topRightCutFigure.Segments.Add(new BezierSegment(new Point(actualWidth - radius, topRightCutHeight), new Point(actualWidth, topRightCutHeight), new Point(actualWidth, topRightCutHeight + radius), false));

            PathGeometry topRightCut = new PathGeometry();
            topRightCut.Figures.Add(topRightCutFigure);

            // 좌상/우상 절단 제거
            CombinedGeometry result = new CombinedGeometry(GeometryCombineMode.Exclude, mainClip, topLeftCut);
            // The second Exclude takes the first result as its base, so both notches come out of
            // the same rounded rectangle.
            result = new CombinedGeometry(GeometryCombineMode.Exclude, result, topRightCut);

            return result;
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
