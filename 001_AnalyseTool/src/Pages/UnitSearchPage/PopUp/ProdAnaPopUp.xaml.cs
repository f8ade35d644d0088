/*
 * Hosts the ProdAna pop-up: it creates its view model and, on every Loaded event, passes unitId
 * and index to its Init method.
 */
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public partial class ProdAnaPopUp : UserControl
    {
        public ProdAnaPopUp(string unitId, int index)
        {
            InitializeComponent();
            DataContext = new ProdAnaPopUpViewModel();
            Loaded += (_, _) =>
            {
                if(DataContext is not ProdAnaPopUpViewModel ctx) return;
                ctx.Init(unitId, index);
            };
        }
    }
}
