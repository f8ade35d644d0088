// Stand-in for SessionManager, the client of the company's session and update server. That server cannot be
// had here, so every call that needs it fails the way an unreachable server does (HttpRequestException):
// no session is opened (SessionId stays null), no version, release note, token or download is given.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace SessionManager
{
    public class SessionOptions
    {
        public string BaseUrl { get; set; }

        public string AppId { get; set; }

        public string Version { get; set; }

        public DelegatingLogger Logger { get; set; }
    }

    /// <summary>Hands the client's log lines to the given delegates.</summary>
    public class DelegatingLogger
    {
        private readonly Action<string> _info;
        private readonly Action<string> _warn;
        private readonly Action<string, Exception> _error;

        public DelegatingLogger(Action<string> info, Action<string> warn, Action<string, Exception> error)
        {
            _info = info;
            _warn = warn;
            _error = error;
        }

        internal void Error(string message, Exception exception) => _error?.Invoke(message, exception);
    }

    public class VersionInfo
    {
        public int Id { get; set; }

        public string Version { get; set; }

        public DateTime ReleasedDate { get; set; }

        public int Released { get; set; }

        public int Snapshot { get; set; }
    }

    public class VersionsResponse
    {
        public List<VersionInfo> Versions { get; set; } = new();

        public int LatestId { get; set; }
    }

    public class TokenTestResponse
    {
        public string Token { get; set; }

        public string SessonId { get; set; }

        public string ApplicationId { get; set; }
    }

    public class DownloadProgressInfo
    {
        public long BytesReceived { get; set; }

        public long? TotalBytes { get; set; }

        public double? RateBytesPerSec { get; set; }

        /// <summary>0-100; 0 while the total size is unknown.</summary>
        public double Percent => TotalBytes > 0 ? BytesReceived * 100.0 / TotalBytes.Value : 0;
    }

    public class Session
    {
        private readonly SessionOptions _options;

        public Session(SessionOptions options)
        {
            _options = options;
        }

        /// <summary>Null until a session is opened, which never happens here.</summary>
        public string SessionId { get; private set; }

        public Task OpenAsync() => Task.FromException(Unreachable());

        public Task<VersionsResponse> GetVersionsAsync() => Task.FromException<VersionsResponse>(Unreachable());

        public Task<string> GetVersionMarkdownAsync(int versionId, string appId) => Task.FromException<string>(Unreachable());

        public Task<TokenTestResponse> TestTokenAsync() => Task.FromException<TokenTestResponse>(Unreachable());

        public Task DownloadVersionFileAsync(int versionId, string saveZipPath, string fileName, CancellationToken cancellationToken,
            IProgress<DownloadProgressInfo> progress) => Task.FromException(Unreachable());

        private HttpRequestException Unreachable()
        {
            var exception = new HttpRequestException($"The session server ({_options?.BaseUrl}) cannot be reached.");
            _options?.Logger?.Error(exception.Message, exception);
            return exception;
        }
    }
}
