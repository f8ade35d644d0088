/*
 * Code-behind for a WPF user control that only loads its XAML layout and adds no behaviour of its
 * own.
 */
using AnalyseTool.Services;
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    /// <summary>
    /// OrderDetailsPage.xaml 的交互逻辑
    /// </summary>
    public partial class OrderDetailsPage : UserControl
    {
        public OrderDetailsPage()
        {
            InitializeComponent();
        }
    }
}
