/*
 * Shows or hides the progress indicator of the page registered under the name OrderInfo.
 */
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.OrderSearchPage
{
    public static class OrderInfoPageHelper
    {
        public static void SetPageProgressIndicator(bool isVisible)
        {
            PagesHost.GetPage("OrderInfo").IsWorkingOn = isVisible;
        }
    }
}
