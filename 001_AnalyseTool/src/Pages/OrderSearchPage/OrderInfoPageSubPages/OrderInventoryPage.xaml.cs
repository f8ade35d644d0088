/*
 * Code-behind for the inventory grid. A double-click on a data row hands the selected unit to the
 * view model's command, and a button handler gathers the unit IDs currently listed in the grid.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;



namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages {
    /// <summary>
    /// Interaction logic for OrderInventoryPage.xaml
    /// </summary>
    public partial class OrderInventoryPage : UserControl {
        
        public OrderInventoryPage() {
            InitializeComponent();
        }

        private void InventoryDataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e) {
            DependencyObject dep = e.OriginalSource as DependencyObject;

            // iteratively traverse the visual tree
            while ((dep != null) && !(dep is DataGridRow)) {
                // Climbing from the clicked element lets clicks on cells or their inner text
                // resolve to the row, while clicks on headers or empty space reach the root and
                // yield null.
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (dep is DataGridRow) {
                // The command gets the selected item, which can be null, and nothing runs when the
                // DataContext is another type.
                var unit = InventoryDataGrid.SelectedItem as OrderInventoryUnitViewModel;
                (DataContext as OrderInventoryPageViewModel)?.DoubleClickCommand.Execute(unit);
            }
        }

        private void InvOpenListSearchButton_OnClick(object sender, System.Windows.RoutedEventArgs e) {
            var list = new List<string>();
            Dispatcher.Invoke(() => {
                foreach (var it in InventoryDataGrid.Items) {
                    // Items that are not inventory unit view models, such as a new-item
                    // placeholder row, are skipped.
                    var unit = it as OrderInventoryUnitViewModel;
                    if (unit != null) {
                        list.Add(unit.UnitId);
                    }
                }
            });
        }
    }
}
