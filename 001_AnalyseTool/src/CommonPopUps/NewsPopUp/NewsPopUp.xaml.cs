/*
 * Code-behind for a pop-up user control whose close button hands dismissal to the shared
 * PopUpHelper.
 */
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.Services;

namespace AnalyseTool.CommonPopUps.NewsPopUp;

public partial class NewsPopUp : UserControl
{
    public NewsPopUp()
    {
        InitializeComponent();
    }

    private void ClosePopUpButton_OnClick(object sender, RoutedEventArgs e)
    {
        PopUpHelper.ClosePopUp();
    }
}
