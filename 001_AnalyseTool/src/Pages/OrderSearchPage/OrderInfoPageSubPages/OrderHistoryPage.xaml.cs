using System.Windows.Controls;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages {
    /// <summary>
    /// Interaction logic for OrderHistoryPage.xaml
    /// </summary>
    public partial class OrderHistoryPage : UserControl {
        /// <summary>
        /// Only loads the XAML; the view holds an empty grid.
        /// </summary>
        public OrderHistoryPage() {
            InitializeComponent();
        }
    }
}
