/*
 * Gives static access to one shared SnackBarState; both methods forward their arguments unchanged.
 */
namespace AnalyseTool.Services
{
    public enum SnackBarMessageType { None, Info }

    public static class SnackBarHelper
    {
        public static SnackBarState Instance { get; } = new SnackBarState();

        // 기존 코드 유지용 정적 래퍼(인스턴스 멤버로 위임)
        public static void ShowSnackBar(object sender, string message, SnackBarMessageType messageType = SnackBarMessageType.None, int seconds = 1)
            => Instance.ShowSnackBar(sender, message, messageType, seconds);

        /// <summary>
        /// A string argument binds to the text overload instead; every other content comes here.
        /// </summary>
        public static void ShowSnackBar(object sender, object customContent, SnackBarMessageType messageType = SnackBarMessageType.None, int seconds = 1)
            => Instance.ShowSnackBar(sender, customContent, messageType, seconds);
    }
}
