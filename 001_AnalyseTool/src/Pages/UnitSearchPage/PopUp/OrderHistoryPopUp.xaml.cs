/*
 * Hosts the order history pop-up for one unit: it creates its view model and starts the search for
 * unitId each time Loaded fires.
 */
using System.Windows;
using System.Windows.Controls;


namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public partial class OrderHistoryPopUp : UserControl
    {
        public OrderHistoryPopUp(string unitId)
        {
            InitializeComponent();
            DataContext = new OrderHistoryPopUpViewModel();
            Loaded += (_, _) =>
            {
                ((OrderHistoryPopUpViewModel)DataContext).SearchOrderHistory(unitId);
            };
        }
    }
}
