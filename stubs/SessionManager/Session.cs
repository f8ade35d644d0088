// Stand-in for SessionManager, the client of the company's session and update server. That server cannot be
// had here; the stand-in answers from a folder on this machine named by the environment variable SESSION_SERVER_DIR
// (read at every call, as MES_DB_CONNECTION names the MES database). The folder holds:
//   versions.json  the version list, as VersionsResponse:
//                  {"Versions":[{"Id":2,"Version":"1.1.0.0","ReleasedDate":"2025-05-01","Released":1,"Snapshot":0}],"LatestId":2}
//   <Id>.md        the release notes of version <Id> (GetVersionMarkdownAsync)
//   <Id>.zip       the update package of version <Id> (DownloadVersionFileAsync copies it to the asked path)
// OpenAsync opens a session (a new SessionId and token); TestTokenAsync answers for the open session. A file the folder
// lacks fails as the server's 404; without the variable, or when its folder does not exist, every call fails the way an
// unreachable server does (HttpRequestException) and no session is opened: the hosts in BaseUrl are never dialled.
// As over the network, a call answers or fails after it has returned its task (the pop-up that asked is shown by then).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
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

        private string _token;

        /// <summary>Null until OpenAsync has opened a session.</summary>
        public string SessionId { get; private set; }

        public Task OpenAsync() => Task.Run(() =>
        {
            ServerFolder();
            SessionId = Guid.NewGuid().ToString("N");
            _token = Guid.NewGuid().ToString("N");
        });

        public async Task<VersionsResponse> GetVersionsAsync()
        {
            await using var stream = File.OpenRead(await Task.Run(() => ServerFile("versions.json")));
            return await JsonSerializer.DeserializeAsync<VersionsResponse>(stream, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
        }

        /// <summary>The folder serves one application, so appId picks nothing here.</summary>
        public Task<string> GetVersionMarkdownAsync(int versionId, string appId) => Task.Run(() => File.ReadAllTextAsync(ServerFile($"{versionId}.md")));

        public Task<TokenTestResponse> TestTokenAsync() => Task.Run(() =>
        {
            ServerFolder();
            if (SessionId is null)
                throw Failed(new HttpRequestException("No session is open.", null, HttpStatusCode.Unauthorized));
            return new TokenTestResponse { Token = _token, SessonId = SessionId, ApplicationId = _options?.AppId };
        });

        /// <summary>Copies &lt;versionId&gt;.zip to saveZipPath (its folder made if missing); fileName is not used.</summary>
        public async Task DownloadVersionFileAsync(int versionId, string saveZipPath, string fileName, CancellationToken cancellationToken,
            IProgress<DownloadProgressInfo> progress)
        {
            var source = await Task.Run(() => ServerFile($"{versionId}.zip"), cancellationToken);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(saveZipPath))!);
            await using var input = File.OpenRead(source);
            await using var output = File.Create(saveZipPath);
            var clock = Stopwatch.StartNew();
            var buffer = new byte[81920];
            long received = 0;
            int read;
            while ((read = await input.ReadAsync(buffer, cancellationToken)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
                received += read;
                var seconds = clock.Elapsed.TotalSeconds;
                progress?.Report(new DownloadProgressInfo
                {
                    BytesReceived = received,
                    TotalBytes = input.Length,
                    RateBytesPerSec = seconds > 0 ? received / seconds : null
                });
            }
        }

        /// <summary>The folder SESSION_SERVER_DIR names; without it the server is unreachable.</summary>
        private string ServerFolder()
        {
            var folder = Environment.GetEnvironmentVariable("SESSION_SERVER_DIR");
            if (string.IsNullOrWhiteSpace(folder) || !Directory.Exists(folder))
                throw Unreachable();
            return folder;
        }

        private string ServerFile(string name)
        {
            var path = Path.Combine(ServerFolder(), name);
            if (!File.Exists(path))
                throw Failed(new HttpRequestException($"{name} was not found on the session server.", null, HttpStatusCode.NotFound));
            return path;
        }

        private HttpRequestException Unreachable() =>
            Failed(new HttpRequestException($"The session server ({_options?.BaseUrl}) cannot be reached."));

        private HttpRequestException Failed(HttpRequestException exception)
        {
            _options?.Logger?.Error(exception.Message, exception);
            return exception;
        }
    }
}
