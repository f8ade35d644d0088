/*
 * Provides WPF visual-tree and ListBox helpers: a depth-first search for a typed, optionally named
 * descendant, lookup of a ListBox item container that forces realization when needed, and two ways
 * to scroll a ListBox item into view. Centering scrolls smoothly by driving the ScrollViewer
 * offset from CompositionTarget.Rendering each frame with cubic easing. Both scroll helpers defer
 * their work to Background dispatcher priority so that item containers exist before they are
 * measured.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AnalyseTool.Workers;

public static class VisualTreeHelpers
{
    /// <summary>
    /// Pre-order depth-first search that never tests the parent itself. Each child is checked
    /// before its subtree, so the first match in visual order is returned. A child of the right
    /// type but with the wrong name still has its subtree searched.
    /// </summary>
    public static T? FindChild<T>(this DependencyObject parent, string? childName = null)
        where T : DependencyObject
    {
        if (parent == null) return null;

        int childCount = VisualTreeHelper.GetChildrenCount(parent);

        for (int i = 0; i < childCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);

            if (child is T typedChild)
            {
                if (string.IsNullOrEmpty(childName))
                    return typedChild;

                // When a name is given, only FrameworkElements can match, because only they carry
                // Name.
                if (child is FrameworkElement fe && fe.Name == childName)
                    return typedChild;
            }

            var result = FindChild<T>(child, childName);
            if (result != null)
                return result;
        }

        return null;
    }


    public static ListBoxItem? GetListBoxItem(ListBox listBox, int index)
    {
        // Forcing layout generates containers that the generator has not produced yet.
        if (listBox.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            listBox.UpdateLayout();

        var item = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        if (item == null)
        {
            // With virtualization, an item off screen may have no container until it is scrolled
            // into view and laid out again. The index must be within Items, otherwise this indexer
            // throws.
            listBox.ScrollIntoView(listBox.Items[index]);
            listBox.UpdateLayout();
            item = listBox.ItemContainerGenerator.ContainerFromIndex(index) as ListBoxItem;
        }

        return item;
    }

    public static void ScrollItemIntoView(this ScrollViewer scrollViewer, ListBox listBox, object item, Orientation orientation = Orientation.Vertical)
    {
        listBox.SelectedItem = item;
        listBox.UpdateLayout();

        // Deferred to Background priority so the pending layout has run and the container can be
        // found. If the container is still missing, nothing scrolls.
        listBox.Dispatcher.BeginInvoke(() =>
        {
            var itemContainer = listBox.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (itemContainer == null) return;

            // Position is relative to the scroll viewer's visible area, so the current offset is
            // added to scroll the item's top-left edge to the viewport start.
            var itemPosition = itemContainer.TransformToAncestor(scrollViewer).Transform(new Point(0, 0));

            switch (orientation)
            {
                case Orientation.Horizontal:
                    scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + itemPosition.X);
                    break;
                case Orientation.Vertical:
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + itemPosition.Y);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(orientation), orientation, null);
            }
        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    public static void ScrollToCenterOfItem_Horizontal(ScrollViewer scrollViewer, ListBox listBox, object item, double durationMs = 300)
    {
        listBox.Dispatcher.BeginInvoke(() =>
        {
            var itemContainer = listBox.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
            if (itemContainer == null) return;

            // The position here is relative to the ListBox, not the ScrollViewer. For example, X
            // 500, width 100 and viewport 300 give a target of 500 + 50 − 150 = 400.
            var itemPosition = itemContainer.TransformToAncestor(listBox)
                                            .Transform(new Point(0, 0));

            double targetOffset = itemPosition.X + (itemContainer.ActualWidth / 2) - (scrollViewer.ViewportWidth / 2);

            double maxScroll = scrollViewer.ExtentWidth - scrollViewer.ViewportWidth;
            if (maxScroll < 0) maxScroll = 0;

            // Clamped to the scrollable range. With extent 600 and viewport 300 the maximum is
            // 300, so the target of 400 becomes 300.
            targetOffset = Math.Max(0, Math.Min(targetOffset, maxScroll));

            AnimateScrollHorizontal(scrollViewer, scrollViewer.HorizontalOffset, targetOffset, durationMs);

        }, System.Windows.Threading.DispatcherPriority.Background);
    }

    private static void AnimateScrollHorizontal(ScrollViewer scrollViewer, double from, double to, double durationMs)
    {
        double currentTime = 0;
        var stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();

        EventHandler? handler = null;
        // The handler captures its own variable so that it can unsubscribe itself once the
        // animation finishes. Progress is based on elapsed time rather than frame count, so the
        // duration holds even when frames are dropped.
        handler = (s, e) =>
        {
            currentTime = stopwatch.Elapsed.TotalMilliseconds;
            double t = Math.Min(currentTime / durationMs, 1.0);

            // Ease in-out függvény (cubic)
            double easedT = EaseInOutCubic(t);

            double newOffset = from + (to - from) * easedT;
            scrollViewer.ScrollToHorizontalOffset(newOffset);

            // The final frame has t clamped to 1, so the offset lands exactly on the target before
            // the handler is removed.
            if (t >= 1.0)
            {
                CompositionTarget.Rendering -= handler;
                stopwatch.Stop();
            }
        };

        CompositionTarget.Rendering += handler;
    }

    private static double EaseInOutCubic(double t)
    {
        // The two halves meet at 0.5. For example, 0.25 maps to 0.0625, 0.5 to 0.5 and 0.75 to
        // 0.9375.
        return t < 0.5
            ? 4 * t * t * t
            : 1 - Math.Pow(-2 * t + 2, 3) / 2;
    }
}
