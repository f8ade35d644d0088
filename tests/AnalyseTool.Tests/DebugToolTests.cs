/*
 * Drives the debug console end to end: each test feeds typed lines through a redirected
 * Console.In, lets DebugToolHost.Run dispatch them to the registered commands, and then checks the
 * captured Console.Out text and the DebugOptions values the commands left behind. The constructor
 * points storage at a fresh temporary folder and clears DebugOptions, so each test starts with no
 * options and no saved presets. Run returns when the input ends, on exit, or once start hands over
 * to the UI.
 */
using System;
using System.IO;
using System.Linq;
using AnalyseTool.DebugTooling;
using Xunit;

namespace AnalyseTool.Tests;

/// <summary>
/// The -debugtool console: DebugToolHost.Run reads typed lines and runs them through the commands
/// CommandRegistry.CreateDefault registers. Console and DebugOptions are process-wide, so these run
/// one after another, with the other start-up tests.
/// </summary>
[Collection("Startup")]
public class DebugToolTests
{
    /// <summary>
    /// xUnit makes one instance per test, so each test gets its own folder and saved presets never
    /// carry over.
    /// </summary>
    private readonly string _appData = Directory.CreateTempSubdirectory("debugtool").FullName;

    public DebugToolTests()
    {
        // DebugToolStorage keeps its files under the user's ApplicationData, on Linux $XDG_CONFIG_HOME.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _appData);
        // Options are process-wide, so clearing them keeps earlier tests' keys out of the asserts,
        // such as the empty Values check at the end.
        DebugOptions.Clear();
        // ConsoleRuntime.Enable calls kernel32, which Linux lacks; the first call still marks the
        // console enabled, so Run finds it done and reads the redirected Console.In.
        try { ConsoleRuntime.Enable(); } catch (DllNotFoundException) { }
    }

    private static string Run(string[] args, Action startUi, params string[] lines)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        // The lines are joined into one reader; when it runs out, Run sees end of input and stops.
        Console.SetIn(new StringReader(string.Join("\n", lines)));
        DebugToolHost.Run(args, startUi);
        return output.ToString();
    }

    private static string Type(params string[] lines) => Run(["-debugtool"], null, lines);

    [Fact]
    public void RegistryHoldsEveryCommandByNameIgnoringCase()
    {
        var registry = CommandRegistry.CreateDefault(null);
        // Seventeen commands in all; the lower-case "misloc" finds the command typed as MisLoc
        // elsewhere, which shows that names ignore case.
        Assert.Equal(17, registry.Count);
        Assert.IsType<AnalyseTool.DebugTooling.Commands.LocalizationCommand>(registry["misloc"]);
        Assert.Contains(" [exit]> exit -> Exit without UI", Type("help"));
    }

    [Fact]
    public void SetShowToggleRemoveChangeDebugOptions()
    {
        // Both "Key Value" and "Key=Value" set a value, with only the first '=' splitting, so Conn
        // gets "a=b"; toggle on an unset key gives "True"; the second remove of Gone reports the
        // missing key.
        var output = Type("set Title My Tool", "set Conn=a=b", "toggle Flag", "set Gone 1", "remove Gone", "remove Gone", "show");

        Assert.Equal("My Tool", DebugOptions.GetString("Title"));
        Assert.Equal("a=b", DebugOptions.GetString("Conn"));
        Assert.Equal("True", DebugOptions.GetString("Flag"));
        Assert.False(DebugOptions.TryGet("Gone", out _));
        Assert.Contains("OK", output);
        Assert.Contains("There is no such key.", output);
        Assert.Contains("Title = My Tool", output);
    }

    [Fact]
    public void ProfileAppliesItsPreset()
    {
        var output = Type("profile dev-query-sql", "profiles apply nope");

        Assert.Equal("Sql", DebugOptions.GetString("Log.Query.Mes.Detail"));
        Assert.Equal("Debug", DebugOptions.GetString("Log.MinLevel"));
        Assert.Contains("Unknown profile: nope", output);
        Assert.Contains(" - silent", output);
    }

    [Fact]
    public void SaveSavesLoadAndDelKeepPresetsInStorageFiles()
    {
        // save writes debugtool.dev.json under DebugStorage in the temporary folder; load then
        // brings back K=v over the later w.
        var output = Type("set K v", "save dev", "set K w", "saves", "load dev");
        Assert.True(File.Exists(Path.Combine(_appData, "AnalyseTool", "DebugStorage", "debugtool.dev.json")));
        Assert.Contains(" - debugtool.dev", output);
        Assert.Equal("v", DebugOptions.GetString("K"));

        // After del, a load and a second del both fail with their messages.
        output = Type("del dev", "load dev", "del dev");
        Assert.Contains("Deleted: ", output);
        Assert.Contains("Load failed (file not found or invalid).", output);
        Assert.Contains("Delete failed (not found).", output);
    }

    [Fact]
    public void LogQAndMisLocSetTheOptionsTheirReadersUse()
    {
        // log level accepts lower case and stores "Warn"; a negative maxlen is refused with usage
        // and leaves 50 in place.
        var output = Type("log level warning", "log ui on", "q mes on", "q mesdetail timing", "q maxlen 50", "q maxlen -1", "MisLoc on", "log show");

        // LogBootstrap reads Log.*, and hands Log.Query.* to QueryLogging; App.StartUi reads Log.MisLoc.
        Assert.Equal("Warn", DebugOptions.GetString("Log.MinLevel"));
        Assert.True(DebugOptions.GetBool("Log.Ui"));
        Assert.True(DebugOptions.GetBool("Log.Query.Mes"));
        Assert.Equal("Timing", DebugOptions.GetString("Log.Query.Mes.Detail"));
        Assert.Equal(50, DebugOptions.GetInt("Log.Query.MaxSqlLen"));
        Assert.Contains("Usage: q maxlen <N>  (N >= 0)", output);
        Assert.True(DebugOptions.GetBool("Log.MisLoc"));
        // An unset Log.Api shows the default LogBootstrap applies.
        Assert.Contains("Log.Api       = False", output);
    }

    [Fact]
    public void OptsListsTheFilteredOptions()
    {
        var output = Type("set Alpha 1", "set Beta 2", "opts alp");

        Assert.Contains("Alpha = 1", output);
        Assert.DoesNotContain("Beta = 2", output);
        Assert.Contains("-- 1 option(s) (filter: alp) --", output);
    }

    [Fact]
    public void StartUpArgumentsApplyOnceAndStartHandsOverOnce()
    {
        // App_Startup applies the arguments, then hands them to Run. (The typed "start" first runs
        // LogBootstrap.Apply, whose CrashReporter reads WPF's Application.Current, so "-start" is used.)
        string[] args = ["-debugtool", "-toggle", "K", "-start"];
        // This stands for App_Startup's own pass; if Run applied -toggle again, K would flip back
        // to False.
        DebugOptionsArgs.Apply(args);
        int started = 0;

        Run(args, () => started++, "set After 1");

        Assert.Equal("True", DebugOptions.GetString("K"));
        Assert.Equal(1, started);
        // -start hands over to the UI once, so the typed line after it is never read.
        Assert.False(DebugOptions.TryGet("After", out _));
    }

    [Fact]
    public void ExitAndEndOfInputStopWithoutStartingTheUi()
    {
        int started = 0;
        var output = Run(["-debugtool"], () => started++, "exit", "set After 1");
        Assert.Contains("Exiting.", output);
        Assert.False(DebugOptions.TryGet("After", out _));

        // Input that ends at once stops Run just as exit does; neither run calls startUi.
        Run(["-debugtool"], () => started++);
        Assert.Equal(0, started);
    }

    [Fact]
    public void UnknownCommandsAndMissingArgumentsAnswerWithUsage()
    {
        var output = Type("frob", "toggle", "set", "set Key", "q mes", "log level", "MisLoc", "del");

        Assert.Contains("Unknown command", output);
        Assert.Contains("Use: toggle Key", output);
        Assert.Contains("Use: set Key Value   or: set Key=Value", output);
        Assert.Contains("Invalid set command.", output);
        Assert.Contains("Usage: q mes on/off", output);
        Assert.Contains("Usage: log level <trace|debug|info|warn|error|critical>", output);
        Assert.Contains("Use: MisLoc on|off", output);
        Assert.Contains("Usage: del <name>", output);
        // None of the malformed commands may leave an option behind.
        Assert.Empty(DebugOptions.Values);
    }
}
