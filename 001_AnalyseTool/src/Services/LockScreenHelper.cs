/*
 * While ScreenTimeOutIgnore is true, keeps the display and system awake through the Windows
 * SetThreadExecutionState API; setting it false restores normal sleep behaviour.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace AnalyseTool.Services
{
    public static class LockScreenHelper
    {
        #region 黑屏不待機
        // 引入 SetThreadExecutionState 系統 API
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern uint SetThreadExecutionState(uint esFlags);

        // 定義 ES_CONTINUOUS、ES_DISPLAY_REQUIRED 和 ES_SYSTEM_REQUIRED 常數
        const uint ES_CONTINUOUS = 0x80000000;
        const uint ES_DISPLAY_REQUIRED = 0x00000002;
        const uint ES_SYSTEM_REQUIRED = 0x00000001;

        static bool _screenTimeOutIgnore = false;
        public static bool ScreenTimeOutIgnore
        {
            get => _screenTimeOutIgnore;
            set
            {
                _screenTimeOutIgnore = value;
                // The API is called on every assignment, even when the value does not change.
                SetScreenLock(value);
            }
        }

        private static void SetScreenLock(bool isLock)
        {
            if (isLock) // 黑屏不待機，維持螢幕保持顯示和系統喚醒
            {
                // ES_CONTINUOUS makes the request persist until the next call instead of only
                // resetting the idle timer once.
                SetThreadExecutionState(ES_CONTINUOUS | ES_DISPLAY_REQUIRED | ES_SYSTEM_REQUIRED);
            }
            else // 恢復預設螢幕睡眠和系統睡眠
            {
                // Passing ES_CONTINUOUS alone clears the display and system requirements set
                // earlier.
                SetThreadExecutionState(ES_CONTINUOUS);
            }
        }
        #endregion
    }
}
