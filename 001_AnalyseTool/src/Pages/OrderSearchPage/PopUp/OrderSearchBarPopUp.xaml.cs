/*
 * Hosts a search box bound to an OrderSearchBarViewModel. Each text change goes to SrcRefresh so
 * the view model can refresh its preview list, and pressing Enter passes the current text to
 * InvokeSearch. The box takes keyboard focus once the control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AnalyseTool.Pages.OrderSearchPage.PopUp
{
    /// <summary>
    /// OrderSearchBarPopUp.xaml 的交互逻辑
    /// </summary>
    public partial class OrderSearchBarPopUp : UserControl
    {
        public OrderSearchBarPopUp(OrderSearchBarViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Loaded += (sender, args) =>
            {
                SearchTextBox.Focus();
            };
        }

        private OrderSearchBarViewModel CurrentContext => DataContext as OrderSearchBarViewModel;

        private void SearchTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            string text;
            // Only Enter starts a full search; other keys pass through untouched.
            if (e.Key == Key.Return)
            {
                text = string.Empty;
                Dispatcher.Invoke(() =>
                    text = SearchTextBox.Text);
                CurrentContext.InvokeSearch(text);
            }
        }

        private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            string text = string.Empty;
            Dispatcher.Invoke(() =>
                text = SearchTextBox.Text);
            CurrentContext.SrcRefresh(text);
        }
    }
}
