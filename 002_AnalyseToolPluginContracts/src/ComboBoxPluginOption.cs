/*
 * Holds a named choice from a list. Items supplies the choices and SelectedItem holds the current
 * one, and each setter raises PropertyChanged under its own property name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace AnalyseToolPluginContracts;

public class ComboBoxPluginOption : IAnalyseToolPluginOption
{
    private IEnumerable<object>? _items = null;
    private object? _selectedItem = null;

    public string Name { get; set; }

    public string VisualName { get; set; }

    public string Description { get; set; }

    public IEnumerable<object>? Items
    {
        get => _items;
        set
        {
            _items = value;
            PropertyChanged?.Invoke(this, new(nameof(Items)));
        }
    }

    /// <summary>
    /// SelectedItem is not checked against Items. Replacing Items leaves it unchanged, so it can
    /// name an object that is no longer in the list. Null means no selection.
    /// </summary>
    public object? SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            PropertyChanged?.Invoke(this, new(nameof(SelectedItem)));
        }
    }

    public bool IsVisible { get; set; } = true;

    public object? DefaultValue { get; set; }

    public event PropertyChangedEventHandler? PropertyChanged;
}
