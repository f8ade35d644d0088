using System.Windows.Controls;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages {
    /// <summary>
    /// Interaction logic for OrderHistoryPage.xaml
    /// </summary>
    public partial class OrderHistoryPage : UserControl {
        /// <summary>
        /// Only loads the XAML; OrderInfoPageViewModel sets the OrderHistoryPageViewModel.
        /// </summary>
        public OrderHistoryPage() {
            InitializeComponent();
        }
    }
}
