/*
 * Holds a three-state setting whose Value may be true, false or null. Unlike BoolPluginOption,
 * both Value and DefaultValue start as null here.
 */
using System.ComponentModel;
using System.Windows;

namespace AnalyseToolPluginContracts;

public class NullBoolPluginOption : IAnalyseToolPluginOption
{
    private bool? _value;

    public string Name { get; set; }

    public string VisualName { get; set; }

    public string Description { get; set; }

    /// <summary>
    /// Raises PropertyChanged even when Value is set to null or to its current value.
    /// </summary>
    public bool? Value
    {
        get => _value;
        set
        {
            _value = value;
            PropertyChanged?.Invoke(this, new(nameof(Value)));
        }
    }

    public bool IsVisible { get; set; } = true;

    public object? DefaultValue { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
