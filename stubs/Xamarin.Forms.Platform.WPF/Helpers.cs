// Stand-in for the two Xamarin.Forms(.Platform.WPF) helper extensions AnalyseTool calls:
// TreeHelper.FindChild (named child in the visual tree) and EnumerableExtensions.IndexOf (first match by predicate).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Xamarin.Forms.Platform.WPF.Helpers
{
    public static class TreeHelper
    {
        /// <summary>The first descendant (depth first) of type T whose Name is childName; null if there is none.</summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && child is FrameworkElement element && element.Name == childName)
                    return found;
                var inner = FindChild<T>(child, childName);
                if (inner != null) return inner;
            }
            return null;
        }
    }
}

namespace Xamarin.Forms.Internals
{
    public static class EnumerableExtensions
    {
        /// <summary>Index of the first item the predicate accepts; -1 if none does.</summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            int i = 0;
            foreach (var item in enumerable)
            {
                if (predicate(item)) return i;
                i++;
            }
            return -1;
        }
    }
}
