/*
 * Builds the navigation side bar from the page collections in PagesHost and routes clicks, plug-in
 * selection and GoToPageEvent requests into PageShift. The name and type overloads resolve an
 * index and call the index overload. It shows that page's content, marks it selected, stores any
 * argument as its tag and widens the content area as its PageView asks. _lastPage remembers the
 * page being left, so a lookup that yields -1 shows that page instead.
 */
using System;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.DataObjects;
using AnalyseTool.Services;

namespace AnalyseTool.Pages
{
    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();

            // The constructor runs on this control's own thread, so Invoke runs the block at once
            // and synchronously.
            this.Dispatcher.Invoke(() =>
            {
                foreach (PageData page in PagesHost.InternalPages)
                {
                    ListBoxItem lbi = new ListBoxItem();
                    // Each handler captures its own page, shows the page by its type, then tells
                    // the page it was clicked.
                    lbi.MouseLeftButtonUp += (sender, e) =>
                    {
                        PageShift(page.GetType());
                        page.PageOnClicked();
                    };
                    lbi.DataContext = page;
                    lbi.Content = page;
                    InternalPagesPanel.Children.Add(lbi);
                }

                foreach (PageData page in PagesHost.AppPages)
                {
                    ListBoxItem lbi = new ListBoxItem();
                    lbi.MouseLeftButtonUp += (sender, e) =>
                    {
                        PageShift(page.GetType());
                        page.PageOnClicked();
                    };
                    lbi.DataContext = page;
                    lbi.Content = page;
                    AppPagesPanel.Children.Add(lbi);
                }
                PluginListBox.ItemsSource = PagesHost.PluginPages;
                // A plug-in page that sets its content while it is shown (for example on ShowPage) shows the new content.
                foreach (PageData page in PagesHost.PluginPages)
                    page.PropertyChanged += (_, e) =>
                    {
                        // Only the plug-in page currently marked selected may replace the shown
                        // content.
                        if (e.PropertyName == nameof(PageData.PageContent) && page.Selected == true)
                            PageContent.Content = page.PageContent;
                    };
                // Shows the first page when the control is created.
                PageShift(0);

            });
            PagesHost.GoToPageEvent += (sender, s) =>
            {
                switch (s.EventType)
                {
                    case PageEventType.SrcName:
                        PageShift(s.PageName, s.ArgContext);
                        break;
                    case PageEventType.SrcType:
                        PageShift(s.PageType, s.ArgContext);
                        break;
                    case PageEventType.SrcIndex:
                        PageShift(s.PageIndex, s.ArgContext);
                        break;
                    default:
                        // Any event type other than the three handled here throws inside the event
                        // raiser's call.
                        throw new ArgumentOutOfRangeException();
                }
            };
        }

        public enum PageSelectorType
        {
            InternalPages,
            AppPages,
            PluginPages,
            None,
        }

        private PageSelectorType _lastPageType;
        /// <summary>
        /// -1 means no page has been left yet, so a failed lookup on the first shift does nothing.
        /// </summary>
        private int _lastPage = -1;

        private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Plug-in pages share one type, so they are shown by name. The selection is dropped
            // again, so the next click on the same entry shows the page too.
            if (PluginListBox.SelectedItem is PageData page)
            {
                PageShift(page.Name);
                page.PageOnClicked();
                PluginListBox.SelectedItem = null;
            }
        }

        private void PageShift(Type pageType, object args = null)
        {
            PageShift(PagesHost.GetPageIndex(pageType), args);
        }

        private void PageShift(string pageItemName, object args = null)
        {
            PageShift(PagesHost.GetPageIndex(pageItemName), args);
        }


        private void PageShift(int index, object args = null)
        {
            // Example: if a name lookup gives -1 after a switch from page 2 to page 5, _lastPage
            // is 2, so page 2 is shown.
            if (index == -1)
                index = _lastPage;

            if (index == -1)
                return;

            // Recorded before ClearSelection, so these describe the page being left, not the one
            // being shown.
            _lastPageType = PagesHost.GetSelected()?.PageSelectorType ?? PageSelectorType.None;
            _lastPage = PagesHost.GetPageIndex(PagesHost.GetSelected()?.Name);


            // Layout is reset to the default column first, so an Extended or FullWindow page does
            // not leave its layout for the next page.
            Grid.SetColumnSpan(PageContent, 1);
            Grid.SetColumn(PageContent, 1);
            SideBorder.Visibility = Visibility.Visible;
            PagesHost.ClearSelection();

            var pageView = PageViewType.Default;

            PageContent.Content = PagesHost.GetPage(index).PageContent;
            pageView = PagesHost.GetPage(index).PageView;
            PagesHost.GetPage(index).Selected = true;

            // A null argument leaves the page's earlier PageTag in place.
            if (args != null)
                PagesHost.GetPage(index).PageTag = args;
            switch (pageView)
            {
                // Extended spans both grid columns; FullWindow also hides the side border.
                case PageViewType.Extended:
                    Grid.SetColumnSpan(PageContent, 2);
                    Grid.SetColumn(PageContent, 0);
                    break;
                case PageViewType.FullWindow:
                    Grid.SetColumnSpan(PageContent, 2);
                    Grid.SetColumn(PageContent, 0);
                    SideBorder.Visibility = Visibility.Collapsed;
                    break;
                case PageViewType.Default:
                default:
                    break;
            }

            GC.Collect();
            // CompactOnce applies to the next blocking full collection, which is the second
            // Collect call, and then resets.
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }
    }
}
