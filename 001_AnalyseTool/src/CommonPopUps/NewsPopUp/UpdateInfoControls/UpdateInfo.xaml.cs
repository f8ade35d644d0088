/*
 * Code-behind for a user control that only loads its XAML-defined content.
 */
using System.Windows.Controls;

namespace AnalyseTool.CommonPopUps.NewsPopUp.UpdateInfoControls;

public partial class UpdateInfo : UserControl
{
    public UpdateInfo()
    {
        InitializeComponent();
    }
}
