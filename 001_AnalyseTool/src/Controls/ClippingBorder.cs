/*
 * Border that clips its child to a rounded rectangle matching the border's inner corner,
 * recomputed on every render. It remembers the child's own local Clip value so that value can be
 * put back when the child is replaced.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AnalyseTool.Controls
{
    /// <summary>
    /// Clipping Composite Border
    /// </summary>
    public class ClippingBorder : Border
    {
        private object _oldClip;

        private readonly RectangleGeometry _clipRect = new RectangleGeometry();

        protected override void OnRender(DrawingContext dc)
        {
            OnApplyChildClip();

            base.OnRender(dc);
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (Child == value) return;

                // The outgoing child gets back the local Clip it had before it was added, and the
                // incoming child's local value is saved before the border overwrites it.
                Child?.SetValue(ClipProperty, _oldClip);
                _oldClip = value?.ReadLocalValue(ClipProperty);

                base.Child = value;
            }
        }

        /// <summary>
        /// 사각 클립을 CornerRadius로 동일하게 둥글게 적용.
        /// </summary>
        protected virtual void OnApplyChildClip()
        {
            if (Child == null) return;

            // The radius is the top-left corner minus half the left border thickness, floored at
            // zero, and it is used for all four corners; CornerRadius 10 with thickness 4 gives 8.
            _clipRect.RadiusY = _clipRect.RadiusX =
                Math.Max(0, CornerRadius.TopLeft - BorderThickness.Left * 0.5);
            _clipRect.Rect = new Rect(Child.RenderSize);

            Child.Clip = _clipRect;
        }
    }
}
