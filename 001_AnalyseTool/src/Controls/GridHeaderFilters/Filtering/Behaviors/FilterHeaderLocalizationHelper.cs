/*
 * Walks a WPF visual tree to find every DataGrid below a root, including grids nested inside other
 * grids. It asks each column's header view model, set through GridFiltering, to rebuild its
 * header. It then redraws and re-lays out the grid.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Behaviors;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Behaviors
{
    public static class FilterHeaderLocalizationHelper
    {
        public static void RefreshAll(System.Windows.DependencyObject root)
        {
            if (root is null) return;

            foreach (var grid in FindVisualChildren<System.Windows.Controls.DataGrid>(root))
            {
                Refresh(grid);
            }
        }

        public static void Refresh(System.Windows.Controls.DataGrid grid)
        {
            if (grid is null) return;

            foreach (var col in grid.Columns)
            {
                var vm = GridFiltering.GetHeaderVm(col);
                // Columns that never got a header view model have none stored, so they are
                // skipped.
                vm?.RefreshHeader();
            }

            grid.InvalidateVisual();
            // UpdateLayout runs layout synchronously, so the refreshed headers are measured before
            // this method returns.
            grid.UpdateLayout();
        }

        /// <summary>
        /// Depth-first and lazy. A matching child is yielded and its own subtree is still searched,
        /// so nested matches are found too.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(System.Windows.DependencyObject root)
            where T : System.Windows.DependencyObject
        {
            int count = System.Windows.Media.VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);

                if (child is T tchild)
                    yield return tchild;

                foreach (var gc in FindVisualChildren<T>(child))
                    yield return gc;
            }
        }
    }
}
