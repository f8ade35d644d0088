/*
 * Builds a card outline for a multi-binding: a rounded rectangle of the bound width and height
 * with a tab-shaped area removed from its top-left corner by geometry exclusion.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace AnalyseTool.Controls
{
    // 定义转换器类，用于将宽度和高度转换为带标签页缺口的Geometry形状
    public class PluginCardViewConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects width in values[0] and height in values[1] as doubles; any other input, such as
        /// an unset value, yields Geometry.Empty.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length >= 2 && values[0] is double width && values[1] is double height)
            {
                // 基础参数设置
                var rightRadius = 7d;
                // With tab width 50, height 43 and radius 7, the removed area covers roughly x
                // 0–43 and y 0–43, with a rounded inner corner.
                var tabWidth = 50d;
                var tabHeight = 43d;  //tab高度

                // 创建主矩形
                var mainRect = new RectangleGeometry(new Rect(0, 0, width, height), rightRadius, rightRadius);

                // 创建PathFigure并添加线段和贝塞尔曲线段
                var figure = new PathFigure()
                {
                    StartPoint = new Point(0, 0)
                };

                // 添加线段到右侧端点
                figure.Segments.Add(new LineSegment(new Point(tabWidth, 0), false));

                // 添加贝塞尔曲线段
                var controlPoint1 = new Point(tabWidth, 0);           //右上角圆角，水平端点
                var controlPoint2 = new Point(tabWidth - rightRadius, 0);
                var controlPoint3 = new Point(tabWidth - rightRadius, rightRadius);

                // Curves from (50,0) to (43,7). No segment is stroked, because Exclude uses only
                // the filled area, closed implicitly from the last point back to (0,0).
                figure.Segments.Add(new BezierSegment(controlPoint1, controlPoint2, controlPoint3, false));   // tab右上角

                // 添加线段到右侧竖线
                figure.Segments.Add(new LineSegment(new Point(tabWidth - rightRadius, tabHeight - rightRadius), false));   // tab右侧竖线

                // 添加另一个贝塞尔曲线段
                var controlPoint4 = new Point(tabWidth - rightRadius, tabHeight - rightRadius);
                var controlPoint5 = new Point(tabWidth - rightRadius, tabHeight);
                var controlPoint6 = new Point(tabWidth - 2 * rightRadius, tabHeight);

                figure.Segments.Add(new BezierSegment(controlPoint4, controlPoint5, controlPoint6, false));  // tab右下角

                // 添加剩余线段
                figure.Segments.Add(new LineSegment(new Point(rightRadius, tabHeight), false));   // tab底部线

                // Ends at (0,50), 7 below the tab bottom, so the cut flares into the card's left
                // edge instead of meeting it at a sharp corner.
                figure.Segments.Add(new BezierSegment(new Point(rightRadius, tabHeight), new Point(0, tabHeight), new Point(0, tabHeight + rightRadius), false));   // tab左下角

                // 创建PathGeometry并添加PathFigure
                var pathGeometry = new PathGeometry();
                pathGeometry.Figures.Add(figure);

                // 合并形状
                // Exclude subtracts the tab outline from the rounded rectangle, which leaves the
                // card with a notch in its top-left corner.
                return new CombinedGeometry(GeometryCombineMode.Exclude, mainRect, pathGeometry);
            }
            return Geometry.Empty;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only; a call back to the source always throws.
            throw new NotImplementedException();
        }
    }
}
