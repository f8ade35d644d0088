/*
 * WPF user-control code-behind whose constructor only loads the XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public partial class EvaRunPopUp : UserControl
    {
        public EvaRunPopUp()
        {
            InitializeComponent();
        }
    }
}
