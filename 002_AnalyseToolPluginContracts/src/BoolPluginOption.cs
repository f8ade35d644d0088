/*
 * Holds a named on/off setting for a plugin's Options list. Value raises PropertyChanged on every
 * assignment, even when the value is unchanged.
 */
using System.ComponentModel;

namespace AnalyseToolPluginContracts;

public class BoolPluginOption : IAnalyseToolPluginOption
{
    private bool _value;

    public string Name { get; set; }

    public string VisualName { get; set; }

    public string Description { get; set; }

    public bool Value
    {
        get => _value;
        set
        {
            _value = value;
            PropertyChanged?.Invoke(this, new(nameof(Value)));
        }
    }

    public bool IsVisible { get; set; } = true;

    /// <summary>
    /// This is a boxed false. Nothing here copies it into Value, which also starts false.
    /// </summary>
    public object? DefaultValue { get; set; } = false;

    public event PropertyChangedEventHandler? PropertyChanged;
}
