using System.Windows.Controls;

namespace AnalyseTool.Pages
{
    /// <summary>
    /// Interaction logic for CarrierInfoPage.xaml
    /// </summary>
    public partial class CarrierInfoPage : UserControl
    {
        /// <summary>
        /// Code-behind for a page whose layout is an empty Grid.
        /// </summary>
        public CarrierInfoPage()
        {
            InitializeComponent();
        }
    }
}
