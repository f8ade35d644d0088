/*
 * Attached properties that add behaviour to a WPF DataGrid from XAML. One runs a bound command
 * when a row is double-clicked, one copies a clicked text cell to the clipboard when the right
 * mouse button is released, and one runs a command when the cell selection changes. Each
 * property's change callback hooks or unhooks a shared static handler on the grid. That handler
 * reads the current property value back from the grid when the event fires, and finds the row or
 * cell by walking up the visual tree from the event's original source.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AnalyseTool.Services;
using CodingSeb.Localization;
using Newtonsoft.Json;

namespace AnalyseTool.Services
{
    public static class DataGridBehaviors
    {
        // ----------------------------------------------------------------
        // RowDoubleClickCommand
        // ----------------------------------------------------------------

        public static readonly DependencyProperty RowDoubleClickCommandProperty =
            DependencyProperty.RegisterAttached(
                "RowDoubleClickCommand",
                typeof(ICommand),
                typeof(DataGridBehaviors),
                new PropertyMetadata(null, OnRowDoubleClickCommandChanged));

        public static void SetRowDoubleClickCommand(DependencyObject element, ICommand value)
            => element.SetValue(RowDoubleClickCommandProperty, value);

        public static ICommand GetRowDoubleClickCommand(DependencyObject element)
            => (ICommand)element.GetValue(RowDoubleClickCommandProperty);

        private static void OnRowDoubleClickCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // On anything other than a DataGrid the value is stored but has no effect.
            if (d is not DataGrid dg) return;
            // The handler is added only when the value goes from null to a command, and removed
            // only when it goes from a command to null. Swapping one command for another keeps the
            // single subscription, and the new command is used because the handler reads the
            // property on every double-click.
            if (e.OldValue == null && e.NewValue != null)
                dg.MouseDoubleClick += DataGrid_MouseDoubleClick;
            else if (e.OldValue != null && e.NewValue == null)
                dg.MouseDoubleClick -= DataGrid_MouseDoubleClick;
        }

        private static void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // MouseDoubleClick is raised for any mouse button, so a double-click made while the
            // right button is held does nothing here.
            if (e.RightButton == MouseButtonState.Pressed)
                return;

            var command = GetRowDoubleClickCommand((DataGrid)sender);
            if (command == null) return;

            // Sor elemének kinyerése a vizuális fáról
            var originalSource = e.OriginalSource as DependencyObject;
            // Parents are followed from the element actually hit, such as a TextBlock inside a
            // cell, until a DataGridRow is reached. Clicks on headers or on the empty area below
            // the rows find no row and return at the next check.
            while (originalSource != null && originalSource is not DataGridRow)
                originalSource = VisualTreeHelper.GetParent(originalSource);

            if (originalSource is not DataGridRow row) return;

            // The row's data item, not the row control, is passed to CanExecute and Execute.
            var item = row.Item;
            if (command.CanExecute(item))
                command.Execute(item);
        }

        // ----------------------------------------------------------------
        // RightButtonCopy
        // ----------------------------------------------------------------

        public static readonly DependencyProperty RightButtonCopyProperty =
            DependencyProperty.RegisterAttached(
                "RightButtonCopy",
                typeof(bool),
                typeof(DataGridBehaviors),
                new PropertyMetadata(false, OnRightButtonCopy));

        public static void SetRightButtonCopy(DependencyObject element, bool value)
            => element.SetValue(RightButtonCopyProperty, value);

        public static bool GetRightButtonCopy(DependencyObject element)
            => (bool)element.GetValue(RightButtonCopyProperty);

        private static void OnRightButtonCopy(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dg) return;
            if (e.NewValue is not bool enabled) return;

            // Detached before it is attached, so false turns copying off and true never adds a
            // second copy.
            dg.PreviewMouseRightButtonUp -= DataGrid_PreviewMouseRightButtonUp;
            if (enabled)
                dg.PreviewMouseRightButtonUp += DataGrid_PreviewMouseRightButtonUp;
        }

        private static void DataGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var dg = (DataGrid)sender;
            // The cell lookup and the copy are queued on the grid's dispatcher, so they run after
            // this preview handler has returned, using the event args captured by the lambda.
            dg.Dispatcher.InvokeAsync(() =>
            {
                // Cella meghatározása
                var originalSource = (DependencyObject)e.OriginalSource;
                while (originalSource != null && originalSource is not DataGridCell)
                    originalSource = VisualTreeHelper.GetParent(originalSource);

                if (originalSource is not DataGridCell cell) return;

                // Only cells whose content is a TextBlock are copied, as a text column shows when
                // it is not editing. A cell in edit mode that holds a TextBox is skipped.
                if (cell.Content is not TextBlock tb) return;

                var copiedText = tb.Text;
                // The clipboard is set even for empty or whitespace text; only the notification
                // below is limited to visible text.
                Clipboard.SetText(copiedText);

                if (!string.IsNullOrWhiteSpace(copiedText))
                    SnackBarHelper.ShowSnackBar("CopyBehavior", $"{Loc.Tr("App.SnackBar.ClipboardSet", "Vágólapra másolva")} : {copiedText}", SnackBarMessageType.Info);
            });
        }

        // ----------------------------------------------------------------
        // DoubleRightButtonCopy
        // ----------------------------------------------------------------
        private static void OnDoubleRightButtonCopy(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dg) return;
            if (e.NewValue is not bool enabled) return;

            if (enabled)
            {
                dg.PreviewMouseRightButtonUp += (s, de) =>
                {
                    dg.Dispatcher.InvokeAsync(() =>
                    {
                        // Cella meghatározása
                        var originalSource = (DependencyObject)de.OriginalSource;
                        while (originalSource != null && originalSource is not DataGridCell)
                            originalSource = VisualTreeHelper.GetParent(originalSource);

                        if (originalSource is not DataGridCell cell) return;

                        if (cell.Content is not TextBlock tb) return;

                        var copiedText = tb.Text;
                        Clipboard.SetText(copiedText);

                        if (!string.IsNullOrWhiteSpace(copiedText))
                            SnackBarHelper.ShowSnackBar("CopyBehavior", $"{Loc.Tr("App.SnackBar.ClipboardSet", "Vágólapra másolva")} : {copiedText}", SnackBarMessageType.Info);
                    });
                };
            }
        }

        // ----------------------------------------------------------------
        // SelectedCellChangedCommand
        // ----------------------------------------------------------------

        public static readonly DependencyProperty SelectedCellChangedCommandProperty =
            DependencyProperty.RegisterAttached(
                "SelectedCellChangedCommand",
                typeof(ICommand),
                typeof(DataGridBehaviors),
                new PropertyMetadata(null, OnSelectedCellChangedCommandChanged));

        public static void SetSelectedCellChangedCommand(DependencyObject element, ICommand value)
            => element.SetValue(SelectedCellChangedCommandProperty, value);

        public static ICommand GetSelectedCellChangedCommand(DependencyObject element)
            => (ICommand)element.GetValue(SelectedCellChangedCommandProperty);

        private static void OnSelectedCellChangedCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dg) return;
            // Subscription follows the same null-to-command and command-to-null rule as the
            // double-click command.
            if (e.OldValue == null && e.NewValue != null)
                dg.SelectedCellsChanged += DataGrid_OnSelectedCellsChanged;
            else if (e.OldValue != null && e.NewValue == null)
                dg.SelectedCellsChanged -= DataGrid_OnSelectedCellsChanged;
        }

        private static void DataGrid_OnSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            var dg = (DataGrid)sender;

            var command = GetSelectedCellChangedCommand(dg);
            if (command == null)
                return;

            // The command receives the grid's whole SelectedItems collection of data items, not
            // the added and removed cells carried in the event args.
            command.Execute(dg.SelectedItems);
        }

    }
}
