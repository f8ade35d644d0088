/*
 * Describes one page of the tabbed main window: its name and display name, the menu entry's icon,
 * text or custom content, and the page's own content element. It also holds view-state flags such
 * as PageView, IsWorkingOn, Selected and PageIndex. Many settable properties raise PropertyChanged
 * on every set, even for an unchanged value, so bindings refresh whenever a value is assigned.
 * Listeners learn of selection and theme changes through SelectedEvent and ThemeChanged. The page
 * content's data context is reachable here whenever PageContent is a FrameworkElement.
 */
using static AnalyseTool.Pages.MainPage;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows;

namespace AnalyseTool.DataObjects
{
    /// <summary>Default: menu beside the page; Extended: the page spans the menu column; FullWindow: the menu is hidden.</summary>
    public enum PageViewType { Default, Extended, FullWindow }

    /// <summary>
    /// Defines display data for items in the tab control.
    /// </summary>
    public class PageData : System.ComponentModel.INotifyPropertyChanged
    {
        public string Name { get; set; }   
        public string DisplayName { get { return _displayName; } set { _displayName = value; PropertyChanged?.Invoke(this,new System.ComponentModel.PropertyChangedEventArgs("DisplayName")); } }
        public string DisplayNameLocalizedPath { get; set; }
       
        public PackIconKind? MenuItemIcon { get; set; }
        public string MenuItemText { get; set; }
        public DependencyObject MenuItemContent { get; set; }
        public DependencyObject PageContent { get; set; }
       
        private string _displayName;
        private object _pageTag;
        private  bool _isWorkingOn;
        private PageViewType _pageView;
        private bool _enabledExternalPage;
        private PageSelectorType _pageSelectorType;

        /// <summary>
        /// Raised on the calling thread with EventArgs.Empty; handlers run in subscription order.
        /// </summary>
        public event EventHandler SelectedEvent;
        public void SelectedInvoke() { SelectedEvent?.Invoke(this, EventArgs.Empty); }

        public event EventHandler<BaseTheme> ThemeChanged;
        public void ThemeChangedInvoke(BaseTheme theme) { ThemeChanged?.Invoke(this, theme); }

  


        public object PageTag { get { return _pageTag; } set { _pageTag = value; OnPropertyChanged("PageTag"); } }
        /// <summary>
        /// These three are computed from the menu fields on each read and raise no change
        /// notification, so a binding shows the state from when it first read them unless something
        /// else refreshes it.
        /// </summary>
        public Visibility IsMenuIconShow { get { if (MenuItemIcon != null) return Visibility.Visible; else return Visibility.Collapsed; } }
        public Visibility IsMenuTextShow { get { if (MenuItemText != null) return Visibility.Visible; else return Visibility.Collapsed; } }
        public Visibility IsMenuContentShow { get { if (MenuItemContent != null) return Visibility.Visible; else return Visibility.Collapsed; } }


        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public Visibility ChipVisibility { get { return _chipVisibility; } set { _chipVisibility = value; OnPropertyChanged("ChipVisibility"); } }
        /// <summary>
        /// Starts Collapsed, so the chip stays hidden until a caller sets it visible.
        /// </summary>
        private Visibility _chipVisibility = System.Windows.Visibility.Collapsed;

        public double ContentOpacity { get { return _contentOpacity; } set { _contentOpacity = value; OnPropertyChanged("ContentOpacity"); } }
        private double _contentOpacity = 1;
        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }


        public bool IsWorkingOn { get { return _isWorkingOn; } set { _isWorkingOn = value; OnPropertyChanged("IsWorkingOn"); } }
        public PageViewType PageView { get { return _pageView; } set { _pageView = value; OnPropertyChanged("PageView"); } }
        public bool EnabledExternalPage { get { return _enabledExternalPage; } set { _enabledExternalPage = value; OnPropertyChanged("EnabledExternalPage"); } }
        public bool EnabledExternalMultyView { get { return _enabledExternalMultyView; } set { _enabledExternalMultyView = value; OnPropertyChanged("EnabledExternalMultyView"); } }
        private bool _enabledExternalMultyView = true;

        /// <summary>
        /// Nullable, so it allows a third, indeterminate state; it starts as false.
        /// </summary>
        public bool? Selected { get { return _selected; } set { _selected = value; OnPropertyChanged("Selected"); } }
        private bool? _selected = false;

        // check box in left menu page.
        public void PageOnClicked()
        {
            SelectedInvoke();
        }

       
        /// <summary>
        /// Starts at -1 until a position is assigned; the setter is internal, so only code in this
        /// assembly can change it.
        /// </summary>
        public int PageIndex { get { return _pageIndex; } internal set { _pageIndex = value; OnPropertyChanged("PageIndex"); } }
        private int _pageIndex = -1;

        public PageSelectorType PageSelectorType { get { return _pageSelectorType; } internal set { _pageSelectorType = value; OnPropertyChanged("PageSelectorType"); } }

        /// <summary>
        /// Does nothing when PageContent is null or not a FrameworkElement, like the
        /// ContentDataContext setter; in that case the getter returns null.
        /// </summary>
        public void SetContentDataContext(Object dataContext)
        {
            if (PageContent is FrameworkElement element)
            {
                element.DataContext = dataContext;
            }
        }
        public Object ContentDataContext
        {
            set
            {
                if (PageContent is FrameworkElement element)
                {
                    element.DataContext = value;
                }
            }
            get
            {
                if (PageContent is FrameworkElement element)
                {
                    return element.DataContext;
                }
                return null;
            }

        }




    }
}
