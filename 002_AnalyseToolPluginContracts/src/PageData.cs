/*
 * Describes one page a plugin contributes: the content object, display flags and an optional menu
 * entry, each raising PropertyChanged when set. The Invoke methods let a caller fire
 * MainThemeChanged, ShowPage and HidePage, because nothing inside the class raises them.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace AnalyseToolPluginContracts;

public class PageData : IAnalyseToolPluginContent
{
    /// <summary>
    /// Typed as DependencyObject, so any WPF element can be held here. Null means no content has
    /// been assigned yet.
    /// </summary>
    private DependencyObject? _pageContent = null;
    private bool _isExtendedPage = false;
    private bool _isOverlay = false;
    private MenuItemData? _menuItem = null;

    public string Name { get; set; }

    public DependencyObject? PageContent
    {
        get => _pageContent;
        set
        {
            _pageContent = value;
            PropertyChanged?.Invoke(this, new(nameof(PageContent)));
        }
    }

    public bool IsExtendedPage
    {
        get => _isExtendedPage;
        set
        {
            _isExtendedPage = value;
            PropertyChanged?.Invoke(this, new(nameof(IsExtendedPage)));
        }
    }

    public bool IsOverlay
    {
        get => _isOverlay;
        set
        {
            _isOverlay = value;
            PropertyChanged?.Invoke(this, new(nameof(IsOverlay)));
        }
    }

    public MenuItemData? MenuItem
    {
        get => _menuItem;
        set
        {
            _menuItem = value;
            PropertyChanged?.Invoke(this, new(nameof(MenuItem)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    public event EventHandler? MainThemeChanged;
    public event EventHandler<object>? ShowPage;
    public event EventHandler? HidePage;

    public void InvokeThemeChanged()
    {
        MainThemeChanged?.Invoke(this, EventArgs.Empty);
    }

    public void InvokeShowPage()
    {
        // ShowPage takes an object payload, and this call passes EventArgs.Empty as that payload,
        // so handlers receive no page-specific data.
        ShowPage?.Invoke(this, EventArgs.Empty);
    }

    public void InvokeHidePage()
    {
        HidePage?.Invoke(this, EventArgs.Empty);
    }
}
