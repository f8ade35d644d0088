/*
 * Code-behind for a search page that only builds its XAML; CurrentModel casts DataContext, giving
 * null for other types.
 */
using System.Windows.Controls;

namespace AnalyseTool.Pages.UnitSearchPage
{
    /// <summary>
    /// UnitSearchPage.xaml 的交互逻辑
    /// </summary>
    public partial class UnitSearchPage : UserControl
    {
        private UnitSearchPageViewModel CurrentModel => DataContext as UnitSearchPageViewModel;
        public UnitSearchPage()
        {
            InitializeComponent();
        }
    }
}
