/*
 * Describes the unit search page to the page host: its name, a Hungarian fallback title with its
 * localization path, a menu icon, and a new page and view model. Selecting the page hides its chip
 * if the chip is visible.
 */
using System.Windows;
using AnalyseTool.DataObjects;
using AnalyseTool.Services;
using MaterialDesignThemes.Wpf;

namespace AnalyseTool.Pages.UnitSearchPage;

public class UnitSearchPageData : PageData
{
    public UnitSearchPageData()
    {
        Name = "UnitSearch";
        DisplayName = "Egység keresés";
        DisplayNameLocalizedPath = "Pages.UnitSearch.PageTitle";
        MenuItemIcon = PackIconKind.DataMatrix;
        PageContent = new UnitSearchPage();
        ContentDataContext = new UnitSearchPageViewModel();
        SelectedEvent += (_, _) =>
                         {
                             if (ChipVisibility == Visibility.Visible) ChipVisibility = Visibility.Collapsed;
                         };
    }
}
