/*
 * Holds a named folder setting. Only Directory raises PropertyChanged when set. InitialDirectory
 * and DialogTitle are plain values that send no notification.
 */
using System.ComponentModel;

namespace AnalyseToolPluginContracts;

public class DirectoryPluginOption : IAnalyseToolPluginOption
{
    /// <summary>
    /// Stays unset until assigned, so Directory reads null before its first assignment.
    /// </summary>
    private string _directory;

    public string Name { get; set; }

    public string VisualName { get; set; }

    public string Description { get; set; }

    public string Directory
    {
        get => _directory;
        set
        {
            _directory = value;
            PropertyChanged?.Invoke(this, new(nameof(Directory)));
        }
    }

    public string InitialDirectory { get; set; }

    public string DialogTitle { get; set; }

    public bool IsVisible { get; set; } = true;

    public object? DefaultValue { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
