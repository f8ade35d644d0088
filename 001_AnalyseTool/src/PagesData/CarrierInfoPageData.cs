/*
 * Describes the carrier search page: its internal name, menu title, icon, and a page instance
 * created along with this object.
 */
using AnalyseTool.DataObjects;
using AnalyseTool.Pages;

namespace AnalyseTool.PagesData
{
    public class CarrierInfoPageData : PageData
    {
        public CarrierInfoPageData()
        {
            Name = "CarrierInfo";
            DisplayName = "Hordozó keresés";
            MenuItemIcon = MaterialDesignThemes.Wpf.PackIconKind.PackageVariant;
            PageContent = new CarrierInfoPage();
        }
    }
}
