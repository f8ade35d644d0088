using System;

namespace AnalyseTool.DataBase.Query
{
    /// <summary>
    /// 서브 프로젝트(DBAssist 등)에서 내부 디버그/진단 메시지를 출력하기 위한 정적 허브입니다.
    /// <para>
    /// 본 클래스는 UI를 직접 알지 못하도록 분리되어 있으며,
    /// 상위 애플리케이션에서
    /// <see cref="Bind(Action{TerminalLevel, string, string, Exception})"/> 으로 포워딩 콜백을 등록하면
    /// 해당 콜백으로 메시지가 전달됩니다.
    /// 포워딩 콜백이 미등록 상태이거나 실패하면 콘솔(Console.WriteLine)로 폴백 출력합니다.
    /// </para>
    /// </summary>
    public static class DebugTerminal
    {
        /// <summary>상위 프로젝트에서 등록하는 터미널 출력 콜백(스레드 안전하게 1회 캡처 후 사용).</summary>
        private static volatile Action<TerminalLevel, string, string, Exception> _forward;

        /// <summary>전역 디버그 터미널 활성화 여부. false면 Info/Debug 메시지는 무시됩니다.</summary>
        public static bool IsEnabled { get; set; } = false;

        /// <summary>true면 콘솔 폴백 시 콘솔에 출력합니다.</summary>
        public static bool ConsoleWrite { get; set; } = false;

        /// <summary>true면 메시지 앞에 시각을 붙입니다.</summary>
        public static bool TimeVisible { get; set; } = false;

        /// <summary>콘솔 출력 실패 시 예외를 삼킬지 여부.</summary>
        public static bool IgnoreThrow { get; set; } = true;

        /// <summary>예외 정보 출력 옵션.</summary>
        public static bool ThrowInfo { get; set; } = false;

        /// <summary>
        /// 상위 계층에서 터미널 콘솔로의 포워딩 콜백을 등록합니다.
        /// 미등록 상태에서는 콘솔(Console.WriteLine)로 폴백 출력됩니다.
        /// </summary>
        /// <param name="forward">(level, category, message, ex) 콜백. null이면 연결 해제.</param>
        public static void Bind(Action<TerminalLevel, string, string, Exception> forward)
        {
            // Passing null has the same effect as Unbind.
            _forward = forward;
        }

        /// <summary>포워딩 콜백 연결을 해제합니다(콘솔 폴백으로 전환).</summary>
        public static void Unbind()
        {
            _forward = null;
        }

        /// <summary>일반 정보 메시지를 'General' 분류로 전송합니다.</summary>
        /// <param name="message">출력할 메시지 본문.</param>
        public static void Send(string message)
        {
            Log(TerminalLevel.Info, "General", message, null);
        }

        /// <summary>지정한 분류(탭 제목)로 정보 메시지를 전송합니다.</summary>
        /// <param name="sender">분류(탭) 식별자.</param>
        /// <param name="message">출력할 메시지 본문.</param>
        public static void Send(string sender, string message)
        {
            Log(TerminalLevel.Info, sender ?? "General", message, null);
        }

        /// <summary>SQL 실행/계획 진단 전용 경로(Debug 레벨). 'SQL' 분류로 전송합니다.</summary>
        /// <param name="message">SQL 관련 진단 메시지.</param>
        public static void Sql(string message)
        {
            Log(TerminalLevel.Debug, "SQL", message, null);
        }

        /// <summary>예외 발생 시 'General' 분류로 Error 메시지를 전송합니다(IsEnabled 무시, 항상 출력).</summary>
        /// <param name="message">표시할 오류 메시지.</param>
        /// <param name="ex">관련 예외(선택).</param>
        public static void Error(string message, Exception ex = null)
        {
            Log(TerminalLevel.Error, "General", message, ex);
        }

        /// <summary>
        /// 레벨/분류 인자가 있는 진단 출력 경로입니다(하위 호환).
        /// Info/Debug는 IsEnabled 게이트를 적용하고, Error/Warn은 항상 포워딩합니다.
        /// TimeVisible이면 메시지 앞에 시각을 붙입니다.
        /// </summary>
        /// <param name="level">메시지 레벨.</param>
        /// <param name="category">터미널 분류(탭) 식별자. null이면 General.</param>
        /// <param name="message">출력할 메시지 본문.</param>
        /// <param name="ex">관련 예외(선택).</param>
        public static void Log(TerminalLevel level, string category, string message, Exception ex = null)
        {
            // Info/Debug는 IsEnabled 게이트 적용.
            // Error/Warn은 항상 포워딩하여 항상 출력되도록 함.
            if (!IsEnabled && level < TerminalLevel.Warn)
            {
                // This compares enum values, so the gate depends on Info and Debug being declared
                // below Warn in TerminalLevel. Error and Warn pass even when IsEnabled is false.
                return;
            }

            // A null message becomes an empty string, so the timestamp format and the receiver
            // never see null.
            string text = message ?? "";

            // 메시지 앞에 시각을 붙입니다
            if (TimeVisible)
            {
                // Local time with milliseconds, for example "[14:03:27.051] - text".
                text = string.Format("[{0:HH:mm:ss.fff}] - {1}", DateTime.Now, text);
            }

            // Read the field once into a local so a concurrent Unbind between the null check and
            // the call cannot turn the invocation into a null call.
            var fwd = _forward;
            if (fwd != null)
            {
                try
                {
                    // A null, empty or whitespace category is sent as "General". The console path
                    // below ignores the category entirely.
                    fwd(level, string.IsNullOrWhiteSpace(category) ? "General" : category, text, ex);
                    // Returning here means a message that reached the receiver is never also
                    // written to the console.
                    return;
                }
                catch (Exception)
                {
                    // 포워딩 실패 시 아래 콘솔 폴백으로 진행합니다.
                }
            }

            // 포워딩이 없거나 실패하면 콘솔로 폴백
            try
            {
                // With ConsoleWrite false, a message with no receiver, or whose receiver threw, is
                // dropped silently.
                if (ConsoleWrite)
                {
                    Console.WriteLine(text);
                }
            }
            catch
            {
                // Only console failures can be rethrown here. A receiver exception is always
                // swallowed above, whatever IgnoreThrow says.
                if (!IgnoreThrow) throw;
            }
        }
    }
}
