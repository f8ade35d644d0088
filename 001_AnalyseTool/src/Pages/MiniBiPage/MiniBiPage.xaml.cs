/*
 * Hosts the MiniBi view: the control only loads its XAML, and MiniBiPageData registers it as a
 * PageData entry with its name and menu text.
 */
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.DataObjects;

namespace AnalyseTool.Pages.MiniBiPage;

/// <summary>
///     Interaction logic for MiniBiPage.xaml
/// </summary>
public partial class MiniBiPage : UserControl
{
    public MiniBiPage()
    {
        InitializeComponent();

    }
}

public class MiniBiPageData : PageData
{
    public MiniBiPageData()
    {
        Name = "MiniBiPage";
        DisplayName = "MiniBi";
        MenuItemText = "MiniBi";
        // Each MiniBiPageData creates its own MiniBiPage instance as its content.
        PageContent = new MiniBiPage();
    }
}
