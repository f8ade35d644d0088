/*
 * Tests the process-wide startup services. These are the logger LogBootstrap builds from debug
 * options, with its sinks, level and category filters and last-lines ring. They also cover
 * Settings.Initialize with defaults, version migration, XML import and path access, and the
 * embedded language packs LangService loads. All three test classes share one collection with
 * parallel runs switched off, because logging, settings and localization are single shared
 * instances that several tests reconfigure and then reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AnalyseTool.DebugTooling;
using AnalyseTool.Languages;
using AnalyseTool.Logging;
using AnalyseTool.Services;
using AnalyseTool.Workers;
using CodingSeb.Localization;
using CodingSeb.Localization.Loaders;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>Logging, settings and languages are process-wide, so these run alone, one after another.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public class StartupCollection { public const string Name = "Startup"; }

/// <summary>The logging App_Startup sets up through LogBootstrap, and its rules.</summary>
[Collection(StartupCollection.Name)]
public class LoggingTests
{
    /// <summary>
    /// Test sink that records each formatted line, or throws IOException on every write when fail
    /// is set, and counts its Flush and Shutdown calls.
    /// </summary>
    private sealed class ListSink(bool fail = false) : ILogSink
    {
        public List<string> Lines { get; } = new();
        public int Flushed, ShutDown;
        public void Write(LogEvent e, string formattedLine) { if (fail) throw new IOException(); Lines.Add(formattedLine); }
        public void Flush() => Flushed++;
        public void Shutdown() => ShutDown++;
    }

    [Fact]
    public void LogBootstrapWritesTheDailyFileUnderAppDataAndFlushWritesItOut()
    {
        // On Unix .NET takes the application-data folder from XDG_CONFIG_HOME, so the log file
        // lands in a fresh temporary folder.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("applog").FullName);
        DebugOptions.Clear();
        DebugOptions.Set("Log.MinLevel", "warn");
        // The crash hooks reach WPF's Application, which is absent here: mark them installed.
        typeof(LogBootstrap).GetField("_crashInstalled", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, true);

        // Apply builds the logger from the options; of the three lines below only the Error
        // passes, because Info is under warn and UI is a category that is off by default.
        LogBootstrap.Apply();
        "App".For().Info("General", "below the level");
        "App".For().Warn("UI", "UI category is off by default");
        "App".For().Error("General", "kept line", new InvalidOperationException("boom"));
        // The file is read only after the flush, since lines may stay buffered until then.
        LogManager.FlushAndShutdown();

        // There is one file per day, named by the local date as yyyy-MM-dd.log inside a Logs
        // folder.
        var file = Path.Combine(ApplicationDirectories.AppDataFolder, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
        var text = File.ReadAllText(file);
        Assert.Contains("[ERR][General][App] kept line", text);
        Assert.Contains("InvalidOperationException: boom", text);
        Assert.DoesNotContain("below the level", text);
        Assert.DoesNotContain("UI category", text);
        DebugOptions.Clear();
    }

    [Fact]
    public void AFailingSinkStopsNoOtherAndTheRingKeepsTheLastLines()
    {
        var bad = new ListSink(fail: true);
        var good = new ListSink();
        LogManager.Configure(cfg =>
        {
            cfg.MinLevel = LogLevel.Trace;
            // The ring keeps only the last two lines written, so the snapshot checked below holds
            // "two" and "three".
            cfg.KeepLastEvents = 2;
            // Query is switched off, so the Debug line logged under it never reaches a sink.
            cfg.SetCategory("Query", false);
            cfg.Sinks.Add(bad);
            cfg.Sinks.Add(good);
        });

        var log = "Worker".For();
        log.Trace("General", "one");
        log.Debug("Query", "switched off");
        // A null category is written as General, as the expected line for "two" shows.
        log.Info(null, "two");
        log.Critical("General", "three");
        LogManager.FlushAndShutdown();

        // Three lines reach the good sink even though the bad sink throws before it on every
        // write.
        Assert.Equal(3, good.Lines.Count);
        Assert.EndsWith("[INF][General][Worker] two", good.Lines[1]);
        Assert.Equal(good.Lines.Skip(1), LogManager.GetLastLinesSnapshot());
        // The throwing sink is still flushed and shut down once each.
        Assert.Equal((1, 1), (bad.Flushed, bad.ShutDown));
        Assert.Equal((1, 1), (good.Flushed, good.ShutDown));
        LogManager.Configure(null);
    }

    [Fact]
    public void ADisabledLogWritesNothing()
    {
        var sink = new ListSink();
        // With Enabled set to false, even a Critical event is dropped.
        LogManager.Configure(cfg => { cfg.Enabled = false; cfg.Sinks.Add(sink); });
        "App".For().Critical("General", "lost");
        Assert.Empty(sink.Lines);
        LogManager.Configure(null);
    }
}

/// <summary>
/// Settings.Initialize as MainWindowViewModel calls it: handlers first, then the file, its
/// migration or the import of the old XML file, and the replay of every Application setting.
/// </summary>
[Collection(StartupCollection.Name)]
public class SettingsTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own folder, change list and
    /// handlers.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("settings").FullName;
    private readonly List<string> _changed = new();
    private readonly EventHandler<SettingsChangedEventArgs> _onChanged;
    /// <summary>
    /// Replays every Application setting after a load, as MainWindowViewModel does, so _changed
    /// records the loaded values.
    /// </summary>
    private readonly EventHandler<Settings.SettingsLoadedEventArgs> _onLoaded = (_, _) => Settings.ReplayAllChanged("Application");
    private readonly List<int> _migratedFrom = new();

    public SettingsTests()
    {
        _onChanged = (_, a) => _changed.Add($"{a.Path}={a.NewValue}");
        Settings.Changed += _onChanged;
        Settings.Loaded += _onLoaded;
    }

    public void Dispose()
    {
        // The Settings events are static, so the handlers must be removed or they would keep
        // firing in later tests.
        Settings.Changed -= _onChanged;
        Settings.Loaded -= _onLoaded;
    }

    private string File(string name) => Path.Combine(_dir, name);

    /// <summary>
    /// The arguments in order are the file, current version 6, the defaults, the migration from an
    /// older version, and the old XML file with its importer; the tests below show each of these
    /// roles.
    /// </summary>
    private void Initialize() => Settings.Initialize(File("settings.json"), 6,
        () => JObject.FromObject(new { Application = new { Theme = "Light", Language = "hu-HU@default" } }),
        (oldVersion, data) =>
        {
            _migratedFrom.Add(oldVersion);
            ((JObject)data["Application"])?.Remove("CodeShema");
            return data;
        },
        File("Settings.xml"),
        xml => JObject.FromObject(new { Application = new { Theme = xml.Descendants("Theme").First().Value } }));

    [Fact]
    public void ANewFileTakesTheDefaultsAndReplaysThem()
    {
        Initialize();

        Assert.Equal(6, (int)JObject.Parse(System.IO.File.ReadAllText(File("settings.json")))["header"]["version"]);
        // The replay follows the property order of the default object.
        Assert.Equal(new[] { "Application.Theme=Light", "Application.Language=hu-HU@default" }, _changed);
        Assert.Empty(_migratedFrom);
    }

    [Fact]
    public void AnOldXmlFileIsImportedAndABrokenOneFallsBackToTheDefaults()
    {
        new XDocument(new XElement("Settings", new XElement("Theme", "Dark"))).Save(File("Settings.xml"));
        Initialize();
        Assert.Equal("Dark", (string)Settings.Get["Application"]["Theme"]);

        // Deleting the JSON makes the next Initialize import the XML again; this time the XML is
        // broken, so the defaults are used.
        System.IO.File.Delete(File("settings.json"));
        System.IO.File.WriteAllText(File("Settings.xml"), "<Settings>");
        Initialize();
        Assert.Equal("Light", (string)Settings.Get["Application"]["Theme"]);
    }

    [Fact]
    public void AnOlderFileIsMigratedOnceAndANewerOneIsKept()
    {
        System.IO.File.WriteAllText(File("settings.json"),
            """{ "header": { "version": 5 }, "data": { "Application": { "Theme": "Dark", "CodeShema": "x" } } }""");
        Initialize();
        // The second call finds version 6 already stored, so the migration delegate runs only
        // once.
        Initialize();

        Assert.Equal(new[] { 5 }, _migratedFrom);
        Assert.Null(Settings.Get["Application"]["CodeShema"]);
        Assert.Contains("Application.Theme=Dark", _changed);
        Assert.Equal(6, (int)JObject.Parse(System.IO.File.ReadAllText(File("settings.json")))["header"]["version"]);

        System.IO.File.WriteAllText(File("settings.json"), """{ "header": { "version": 9 }, "data": { } }""");
        // A file newer than version 6 is not passed to the migration.
        Initialize();
        Assert.Equal(new[] { 5 }, _migratedFrom);
    }

    [Fact]
    public void TheSetIndexerWritesValuesAndMissingPathsAreReadAndRemovedWithoutBeingMade()
    {
        Initialize();
        Settings.Set["Application"]["Theme"] = "Dark";
        // Setting index 1 of a Recent array that does not exist yet creates the array as needed.
        Settings.Set["Application"]["Recent"][1] = 7;
        Assert.Equal("Dark", (string)Settings.GetToken("Application.Theme"));
        Assert.Equal(7, (int)Settings.GetToken("Application.Recent[1]"));

        var before = System.IO.File.ReadAllText(File("settings.json"));
        Assert.Null(Settings.GetToken("Plugins.Example.Enabled"));
        Assert.Null(Settings.GetToken("Application.Recent[0].Name"));
        // Reading or removing paths that don't exist must leave the file unchanged byte for byte.
        Settings.RemovePath("Plugins.Example.Enabled");
        Assert.Equal(before, System.IO.File.ReadAllText(File("settings.json")));
    }

    [Fact]
    public void ABareFileNameIsKeptInTheCurrentFolder()
    {
        var current = Environment.CurrentDirectory;
        Environment.CurrentDirectory = _dir;
        // A bare file name is resolved against the current folder, which is restored in finally.
        try { Settings.Initialize("settings.json", 6); }
        finally { Environment.CurrentDirectory = current; }
        Assert.True(System.IO.File.Exists(File("settings.json")));
    }
}

/// <summary>The built-in translations LangService.Init reads from the program's embedded files.</summary>
[Collection(StartupCollection.Name)]
public class LanguageTests
{
    [Fact]
    public void EveryEmbeddedLanguageIsLoadedAndTranslatesEveryId()
    {
        LangService.Init();
        // The packs appear in this order, with the Hungarian default first.
        Assert.Equal(new[] { "hu-HU@default", "hu-HU@old", "en-US@default", "de-DE@default" }, LangService.Packages.Keys);

        // What LangService.Apply loads before it sets the language (its grid refresh needs WPF).
        foreach (var pkg in LangService.Packages.Values)
            new JsonFileLoader { LangIdDecoding = JsonFileLoaderLangIdDecoding.InFileNameBeforeExtension }
                .LoadFromString(pkg.RawAppJson, LocalizationLoader.Instance, $"app.{pkg.Meta.LanguageId}.loc.json");

        // The ids are the leaf paths of the Hungarian default pack, and every language must
        // translate all of them.
        var ids = JObject.Parse(LangService.Packages["hu-HU@default"].RawAppJson)
            .Descendants().OfType<JValue>().Select(v => v.Path).ToList();
        foreach (var language in LangService.Packages.Keys)
        {
            Loc.Instance.CurrentLanguage = language;
            Assert.All(ids, id => Assert.NotNull(Loc.Tr(id, null)));
        }

        // The loop left the current language at de-DE@default, the last key.
        Assert.Equal("Ja", Loc.Tr("App.Yes", "Igen"));
        Loc.Instance.CurrentLanguage = "en-US@default";
        Assert.Equal("Loading application", Loc.Tr("App.OnLoadMsg.LoadApplication", "Alkalmazás betöltése"));
        // An unknown id returns the default text given.
        Assert.Equal("Nincs ilyen", Loc.Tr("App.NoSuchId", "Nincs ilyen"));
        Loc.Instance.CurrentLanguage = "hu-HU@default";
        Assert.Equal("Igen", Loc.Tr("App.Yes", "Yes"));
    }
}
