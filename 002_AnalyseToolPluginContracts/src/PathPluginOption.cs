/*
 * Holds a named file path setting. Only Path raises PropertyChanged. FileFormats, InitialDirectory
 * and DialogTitle are plain values that send no notification.
 */
using System.ComponentModel;

namespace AnalyseToolPluginContracts;

public class PathPluginOption : IAnalyseToolPluginOption
{
    private string _path;

    public string Name { get; set; }

    public string VisualName { get; set; }

    public string Description { get; set; }

    public string Path
    {
        get => _path;
        set
        {
            _path = value;
            PropertyChanged?.Invoke(this, new(nameof(Path)));
        }
    }

    /// <summary>
    /// Stored as a single string whose format is not checked here.
    /// </summary>
    public string FileFormats { get; set; }

    public string InitialDirectory { get; set; }

    public string DialogTitle { get; set; }

    public bool IsVisible { get; set; } = true;

    public object? DefaultValue { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
