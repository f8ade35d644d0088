/*
 * Holds a named color setting for a plugin. Both SetColor overloads go through the Color setter,
 * so every change, including one made from a brush, raises PropertyChanged for Color.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace AnalyseToolPluginContracts;

public class ColorPluginOption : IAnalyseToolPluginOption
{
    private Color _color;

    public string Name { get; set; }

    public string VisualName { get; set; }

    public string Description { get; set; }

    public Color Color
    {
        get => _color;
        set
        {
            _color = value;
            PropertyChanged?.Invoke(this, new(nameof(Color)));
        }
    }

    public void SetColor(Color color)
    {
        Color = color;
    }

    /// <summary>
    /// Copies only the brush's current color, so later changes to the brush are not followed. The
    /// brush must not be null.
    /// </summary>
    public void SetColor(SolidColorBrush brush)
    {
        Color = brush.Color;
    }

    public bool IsVisible { get; set; } = true;

    public object? DefaultValue { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
