// Stand-in for the DesktopPanels library (not served): its Color extension used by 003.
using System;
using System.Windows.Media;

namespace DesktopPanels.Windows.Dialog.Input
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The same color with its alpha multiplied by factor.
        /// </summary>
        public static Color MultiplyA(this Color color, float factor)
        {
            return Color.FromArgb((byte)Math.Clamp(color.A * factor, 0, 255), color.R, color.G, color.B);
        }
    }
}
