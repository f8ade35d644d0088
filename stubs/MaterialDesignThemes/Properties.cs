// Stand-in for MaterialDesignThemes.Wpf: the XAML namespace the views import as xmlns:materialDesign.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]
