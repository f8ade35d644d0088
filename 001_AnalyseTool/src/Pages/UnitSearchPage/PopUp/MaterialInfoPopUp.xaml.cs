/*
 * Popup control that creates its own view model and asks it to load data for the given order ID on
 * each Loaded event.
 */
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public partial class MaterialInfoPopUp : UserControl
    {
        public MaterialInfoPopUp(string orderId)
        {
            InitializeComponent();
            DataContext = new MaterialInfoPopUpViewModel();

            Loaded += (s, _) =>
            {
                ((MaterialInfoPopUpViewModel)DataContext).LoadData(orderId);
            };
        }
    }
}
