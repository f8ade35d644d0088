/*
 * Holds a named free-text setting. Text raises PropertyChanged on every assignment and reads null
 * until first set, whatever DefaultValue holds.
 */
using System.ComponentModel;

namespace AnalyseToolPluginContracts;

public class StringPluginOption : IAnalyseToolPluginOption
{
    private string _text;

    public string Name { get; set; }

    public string VisualName { get; set; }

    public string Description { get; set; }

    public string Text
    {
        get => _text;
        set
        {
            _text = value;
            PropertyChanged?.Invoke(this, new(nameof(Text)));
        }
    }

    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// Stays null unless the plugin assigns it.
    /// </summary>
    public object? DefaultValue { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
