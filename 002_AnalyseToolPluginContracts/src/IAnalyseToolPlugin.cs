/*
 * Defines the contract a plugin implements: descriptive metadata, the content it contributes and
 * its configurable options. PageData and ThemeData implement IAnalyseToolPluginContent, and the
 * option classes in this namespace implement IAnalyseToolPluginOption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace AnalyseToolPluginContracts;

public interface IAnalyseToolPlugin
{
    string Name { get; }
    string Description { get; }
    Uri? IconUri { get; }
    IEnumerable<IAnalyseToolPluginContent> Contents { get; }
    string Author { get; }
    string Contact { get; }
    string VersionApply { get; }
    IEnumerable<IAnalyseToolPluginOption> Options { get; }

    void LanguageChange(Dictionary<string, string> keys);
}

public interface IAnalyseToolPluginContent
{
    string Name { get; }
}

public interface IAnalyseToolPluginOption
{
    string Name { get; }
    string VisualName { get; }
    string Description { get; }
    event PropertyChangedEventHandler? PropertyChanged;
    bool IsVisible { get; }
    /// <summary>
    /// Untyped, so each implementation picks its own boxed type. BoolPluginOption defaults to false
    /// and the other option classes default to null.
    /// </summary>
    object? DefaultValue { get; }
}
