/*
 * Code-behind for the order list grid: a double-click on a data row opens the order info page for
 * the selected order.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MaterialDesignThemes.Wpf;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    public partial class OrderListPage
    {
        public OrderListPage()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Walks up the visual tree from the clicked element to find a DataGridRow, so clicks on
        /// headers or empty grid space do nothing.
        /// </summary>
        private void DataGridDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var original = e.OriginalSource as DependencyObject;
            while (original != null && !(original is DataGridRow))
                original = VisualTreeHelper.GetParent(original);

            if (original is DataGridRow)
            {
                // Navigates to page index 1 of the order info page, passing the selected order as
                // SrcTag.
                if (OrdersListDataGrid.SelectedItem is OrderInfoViewModel viewModel) 
                    Services.PagesHost.GoToPage(this, typeof(OrderInfoPage), new OrderPageArgContext{ PageIndex = 1, SrcTag = viewModel.Order});
            }
        }
        
        /// <summary>
        /// Null when DataContext is not an OrderListPageViewModel.
        /// </summary>
        private OrderListPageViewModel CurrentViewModel => DataContext as OrderListPageViewModel;

    }
}
