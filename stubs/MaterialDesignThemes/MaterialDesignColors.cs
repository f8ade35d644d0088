// Stand-in for MaterialDesignColors: SettingsPage.xaml.cs imports the namespace and uses nothing from it,
// so it holds no public type.
namespace MaterialDesignColors
{
    internal static class NamespaceMarker
    {
    }
}
