using System.Windows.Controls;

namespace ExamplePlugin;

public partial class ExamplePage : UserControl
{
    public ExamplePage()
    {
        InitializeComponent();
    }
}
