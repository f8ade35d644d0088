/*
 * Describes a theme a plugin contributes: a light or dark base plus optional brush dictionaries
 * keyed by name. ThemeBrushCollection is null when no brushes are supplied.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace AnalyseToolPluginContracts;

public enum ThemeBaseType
{
    Light,
    Dark
}

public class ThemeData : IAnalyseToolPluginContent
{
    public string Name { get; set; }
    public ThemeBaseType ThemeType { get; set; }
    public IEnumerable<Dictionary<string, Brush>>? ThemeBrushCollection { get; set; } = null;
}
