using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using AnalyseTool.Services;
using SessionManager;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The update job on a session server folder (SESSION_SERVER_DIR) the test makes. The start's check runs in
/// MainWindowViewModel.Init beside its LoadingPage (WPF), so its lines are taken here as written there; the download
/// and extraction run through UpdateViewModel.RunAsync with the paths UpdateWindow hands it. SessionHelper.GetSession
/// can't be made here (ApplicationHelper.AppId reads attributes of 001 whose types are in PresentationCore), so the
/// session is made as SessionHelper makes it, without the AppId.
/// </summary>
public class UpdateJobTests
{
    private static readonly Version Current = Version.Parse(ApplicationHelper.Version);
    private readonly Session _session = new(new SessionOptions { Version = ApplicationHelper.Version });

    private static string ServerFolder(int latestId, params (int Id, Version Version)[] versions)
    {
        var dir = Directory.CreateTempSubdirectory("sessionsrv").FullName;
        var list = string.Join(",", versions.Select(v => $"{{\"Id\":{v.Id},\"Version\":\"{v.Version}\",\"ReleasedDate\":\"2025-05-0{v.Id}\",\"Released\":1,\"Snapshot\":0}}"));
        File.WriteAllText(Path.Combine(dir, "versions.json"), $"{{\"Versions\":[{list}],\"LatestId\":{latestId}}}");
        Environment.SetEnvironmentVariable("SESSION_SERVER_DIR", dir);
        return dir;
    }

    /// <summary>MainWindowViewModel.Init: open the session, then the version LatestId names if it is newer than this one.</summary>
    private async Task<VersionInfo> StartCheck()
    {
        await _session.OpenAsync();
        Assert.False(string.IsNullOrWhiteSpace(_session.SessionId));
        var vi = await _session.GetVersionsAsync();
        var latestVersion = vi.Versions.FirstOrDefault(x => x.Id == vi.LatestId);
        return latestVersion is not null && Version.Parse(latestVersion.Version) > Current ? latestVersion : null;
    }

    [Fact]
    public async Task NewerLatestVersionIsDownloadedAndExtractedWithItsUpdater()
    {
        var newer = new Version(Current.Major + 1, 0, 0, 0);
        var server = ServerFolder(2, (1, Current), (2, newer));
        using (var za = ZipFile.Open(Path.Combine(server, "2.zip"), ZipArchiveMode.Create))
        using (var w = new StreamWriter(za.CreateEntry("Updater.exe").Open()))
            w.Write(new string('u', 300000));
        var appData = Directory.CreateTempSubdirectory("appdata").FullName;
        UpdateResult completed = null;

        var found = await StartCheck();
        var vm = new UpdateViewModel();
        vm.Completed += (_, r) => completed = r;
        var result = await vm.RunAsync(_session, found.Id, Path.Combine(appData, "Update", "update.zip"), Path.Combine(appData, "Update"));

        Assert.Equal(newer.ToString(), found.Version);
        Assert.True(result.Success, result.Error?.ToString());
        Assert.Same(result, completed);
        Assert.Equal("Kész!", vm.PhaseTitle);
        Assert.Equal(new string('u', 300000), File.ReadAllText(Path.Combine(appData, "Update", "Updater.exe")));
    }

    [Fact]
    public async Task OlderLatestVersionIsNoUpdateThoughTheListHoldsANewerOne()
    {
        ServerFolder(2, (2, new Version(0, 9)), (3, new Version(Current.Major + 1, 0)));

        Assert.Null(await StartCheck());
    }
}
