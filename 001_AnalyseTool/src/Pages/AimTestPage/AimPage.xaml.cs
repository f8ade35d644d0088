/*
 * Declares the AIM page, which only loads its markup, and its page descriptor, which sets the
 * name, titles and menu text and builds one page instance when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.DataObjects;
using Microsoft.Web.WebView2.Wpf;

namespace AnalyseTool.Pages.AimTestPage;

public partial class AimPage
{
    public AimPage()
    {
        InitializeComponent();
    }
}

public class AimPageData : PageData
{
    public AimPageData()
    {
        Name = "AimTest";
        DisplayName = "Automated Item Manipulator";
        MenuItemText = "AIM";
        PageContent = new AimPage();
    }
}
