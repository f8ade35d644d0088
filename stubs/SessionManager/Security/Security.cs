// Stand-in for SessionManager.Security (the client's secure value storage): LoadingPage.xaml.cs imports the
// namespace and uses nothing from it, so it holds no public type.
namespace SessionManager.Security
{
    internal static class NamespaceMarker
    {
    }
}
