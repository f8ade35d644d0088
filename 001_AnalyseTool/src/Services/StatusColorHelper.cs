/*
 * Provides six shared WPF status brushes and converts a brush back to its Color. Every brush has
 * alpha 200, so each one draws slightly see-through.
 */
using System.Windows.Media;

namespace AnalyseTool.Services
{
    public static class StatusColorHelper
    {
        public static readonly Brush RedStatus = new SolidColorBrush(Color.FromArgb(200, 255, 0, 0));
        public static readonly Brush GreenStatus = new SolidColorBrush(Color.FromArgb(200, 0, 238, 0));
        public static readonly Brush BlueStatus = new SolidColorBrush(Color.FromArgb(200, 0, 191, 255));
        public static readonly Brush YellowStatus = new SolidColorBrush(Color.FromArgb(200, 192, 255, 62));
        public static readonly Brush OrangeStatus = new SolidColorBrush(Color.FromArgb(200, 255, 120, 0));
        public static readonly Brush RedOrangeStatus = new SolidColorBrush(Color.FromArgb(200, 255, 165, 0));

        /// <summary>
        /// A null brush yields default(Color), with every channel zero; any brush that is not a
        /// SolidColorBrush throws InvalidCastException. ToColor below behaves the same as an
        /// extension method.
        /// </summary>
        public static Color BrushToColor(Brush brush)
        {
            return ((SolidColorBrush)brush)?.Color ?? default;
        }

        public static Color ToColor(this Brush brush)
        {
            return ((SolidColorBrush)brush)?.Color ?? default;
        }
    }
}
