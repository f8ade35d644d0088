/*
 * Code-behind for the history popup control. It only loads the control's XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    /// <summary>
    /// Interaction logic for UnitSearchHistoryPopUp.xaml
    /// </summary>
    public partial class UnitSearchHistoryPopUp : UserControl
    {
        public UnitSearchHistoryPopUp()
        {
            InitializeComponent();
        }
    }
}
