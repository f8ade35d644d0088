/*
 * Models one menu entry as bindable state plus events. Each property setter stores the value and
 * raises PropertyChanged under the property's name on every assignment, with no equality check, so
 * repeating a value still notifies listeners. IsSelected also fires SelectedEvent or
 * UnselectedEvent after that notification, so listeners get both a binding update and a separate
 * callback. ClickEvent and MainThemeChanged have no source inside the class and fire only when a
 * caller runs InvokeClickEvent or InvokeThemeChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace AnalyseToolPluginContracts;

public class MenuItemData
{
    /// <summary>
    /// Set in the constructor and has no setter, so it stays fixed for the object's lifetime.
    /// </summary>
    public int MenuItemIndex { get; }

    /// <summary>
    /// Starts Collapsed, so the chip stays hidden until a caller changes it.
    /// </summary>
    private Visibility _chipVisibility = Visibility.Collapsed;
    private bool _isWorkingOn = false;
    private bool _isSelected = false;
    private string _menuItemText = string.Empty;
    private string _menuItemToolTip = string.Empty;
    private bool _isFixedStyle = false;

    public MenuItemData(int menuItemIndex)
    {
        MenuItemIndex = menuItemIndex;
    }

    public event EventHandler? ClickEvent;
    public event EventHandler? SelectedEvent;
    public event EventHandler? UnselectedEvent;

    public event EventHandler? MainThemeChanged;
    public event PropertyChangedEventHandler? PropertyChanged;

    public void InvokeClickEvent()
    {
        ClickEvent?.Invoke(this, EventArgs.Empty);
    }

    public void InvokeThemeChanged()
    {
        MainThemeChanged?.Invoke(this, EventArgs.Empty);
    }

    public Visibility ChipVisibility
    {
        get => _chipVisibility;
        set
        {
            _chipVisibility = value;
            PropertyChanged?.Invoke(this, new(nameof(ChipVisibility)));
        }
    }

    public bool IsWorkingOn
    {
        get => _isWorkingOn;
        set
        {
            _isWorkingOn = value;
            PropertyChanged?.Invoke(this, new(nameof(IsWorkingOn)));
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            PropertyChanged?.Invoke(this, new(nameof(IsSelected)));
            // Runs after PropertyChanged, so bound views already see the new IsSelected when the
            // selection handlers run. Setting true twice fires SelectedEvent twice.
            if (value)
            {
                SelectedEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                UnselectedEvent?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public string MenuItemText
    {
        get => _menuItemText;
        set
        {
            _menuItemText = value;
            PropertyChanged?.Invoke(this, new(nameof(MenuItemText)));
        }
    }

    public string MenuItemToolTip
    {
        get => _menuItemToolTip;
        set
        {
            _menuItemToolTip = value;
            PropertyChanged?.Invoke(this, new(nameof(MenuItemToolTip)));
        }
    }

    public bool IsFixedStyle
    {
        get => _isFixedStyle;
        set
        {
            _isFixedStyle = value;
            PropertyChanged?.Invoke(this, new(nameof(IsFixedStyle)));
        }
    }
}
