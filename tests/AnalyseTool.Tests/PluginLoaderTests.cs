using System;
using System.IO;
using AnalyseTool.Services;
using Xunit;

namespace AnalyseTool.Tests;

public class PluginLoaderTests
{
    /// <summary>
    /// Load creates the example plug-in from its built assembly and skips a file that is no
    /// assembly. The next step, LoadPages, turns the plug-in's PageData into PagesHost.PluginPages
    /// entries: that builds the example's WPF page and 001's PageData (WPF types), so it is not run
    /// here.
    /// </summary>
    [Fact]
    public void LoadCreatesThePluginAndSkipsAFileThatIsNoPlugin()
    {
        var folder = Directory.CreateTempSubdirectory("plugins").FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ExamplePlugin.dll"), Path.Combine(folder, "ExamplePlugin.dll"));
        File.WriteAllText(Path.Combine(folder, "NotAPlugin.dll"), "not an assembly");

        var plugins = PluginLoader.Load(folder);

        var plugin = Assert.Single(plugins);
        Assert.Equal("ExamplePlugin", plugin.Name);
        Assert.Contains(plugin, PluginLoader.Plugins);
    }
}
