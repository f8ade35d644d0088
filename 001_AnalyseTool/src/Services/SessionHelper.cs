using AnalyseTool.Logging;
using SessionManager;

namespace AnalyseTool.Services;

/// <summary>
/// One shared session for the whole app, created when this type is first used. Every session log
/// line goes to the "App" logger with the "Session" source.
/// </summary>
public static class SessionHelper
{
    /// <summary>
    /// Используй методы объекта для сеанса.<br/>
    /// В основном GetSession.SetSecure() и GetSession.TryGetSecure() <br/>
    /// Вызывай GetSession.TouchAsync() для продления сеанса.
    /// </summary>
    public static Session GetSession { get; } = new(new SessionOptions
    {
        BaseUrl = "https://sessions.example/SessionManager",
        AppId = ApplicationHelper.AppId,
        Version = ApplicationHelper.Version,
        Logger = new DelegatingLogger(
            info: msg => LogManager.For("App").Info("Session", msg),
            warn: msg => LogManager.For("App").Warn("Session", msg),
            error: (msg, ex) => LogManager.For("App").Error("Session", msg, ex)
        )
    });
}
