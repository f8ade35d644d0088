/*
 * Describes the order search page for the menu, and passes each new PageTag value to the hosted
 * OrderInfoPage's SetPageTab.
 */
using AnalyseTool.DataObjects;

namespace AnalyseTool.Pages.OrderSearchPage
{
    public class OrderPageData : PageData
    {
        public OrderPageData()
        {
            Name = "OrderInfo";
            DisplayName = "Rendelés keresés";
            DisplayNameLocalizedPath = "Pages.OrderSearch.PageTitle";
            MenuItemIcon = MaterialDesignThemes.Wpf.PackIconKind.CartOutline;

            PageContent = new OrderInfoPage();

            // Only PageTag changes are forwarded; other property changes are ignored.
            PropertyChanged += (sender, args) =>
            {
                if(args != null)
                {
                    if (args.PropertyName == nameof(PageTag))
                    {
                        OrderPage.SetPageTab(PageTag);
                    }
                }
            };
        }

        /// <summary>
        /// The cast requires PageContent to still hold an OrderInfoPage, or it throws when PageTag
        /// changes.
        /// </summary>
        private OrderInfoPage OrderPage => (OrderInfoPage)PageContent;
    }
}
