/*
 * Keeps one static registry of the app's pages and passes navigation requests on. AllPage holds
 * five page entries, each tagged as an internal or an app page, and the lookups by name, type or
 * index all search that list; none of them read PluginPages. Selection is a Selected flag on each
 * entry. The GoToPage overloads only raise GoToPageEvent and leave the actual page switch to its
 * subscribers, so a request with no subscriber does nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AnalyseTool.DataObjects;
using AnalyseTool.Pages.ListSearchPage;
using static AnalyseTool.Pages.MainPage;
using AnalyseTool.Pages.OrderSearchPage;
using AnalyseTool.Pages.PluginsPage;
using AnalyseTool.Pages.SettingsPage;
using AnalyseTool.Pages.UnitSearchPage;

namespace AnalyseTool.Services;

public static class PagesHost
{
    /// <summary>
    /// List order fixes the indices that GetPage(int) and GetPageIndex use, and the order of
    /// InternalPages and AppPages; for example, the settings entry is index 4.
    /// </summary>
    public static List<PageData> AllPage { get; internal set; } =
    [
        new UnitSearchPageData
        {
            PageSelectorType = PageSelectorType.InternalPages
        },
        new ListViewPageData
        {
            PageSelectorType = PageSelectorType.InternalPages
        },
        new OrderPageData
        {
            ContentDataContext = new OrderInfoPageViewModel(),
            PageSelectorType = PageSelectorType.InternalPages
        },
        new PluginsPageData
        {
            ContentOpacity = 0.5,
            PageSelectorType = PageSelectorType.AppPages
        },
        new SettingsPageData
        {
            ContentOpacity = 0.5,
            PageSelectorType = PageSelectorType.AppPages
        }
    ];

    public static List<PageData> PluginPages { get; internal set; } = [];

    /// <summary>
    /// Builds a new filtered list on every read, so adding to or removing from the result leaves
    /// AllPage unchanged.
    /// </summary>
    public static List<PageData> InternalPages => AllPage
        .Where(page => page.PageSelectorType == PageSelectorType.InternalPages)
        .ToList();

    public static List<PageData> AppPages => AllPage
        .Where(page => page.PageSelectorType == PageSelectorType.AppPages)
        .ToList();

    public static void ClearSelection()
        => AllPage.ForEach(page => page.Selected = false);

    public static PageData GetSelected()
        => AllPage.FirstOrDefault(page => page.Selected == true);

    /// <summary>
    /// Matches either the entry's own type or its content's type, with the first match winning and
    /// null when none match; every entry checked needs a non-null PageContent.
    /// </summary>
    public static PageData GetPage(Type type)
        => AllPage.Find(x => x.GetType() == type || x.PageContent.GetType() == type);

    public static PageData GetPage(string name)
        => AllPage.FirstOrDefault(page => page.Name == name);

    public static PageData GetPage(int index)
        => index >= 0 && index < AllPage.Count ? AllPage[index] : null;

    public static int GetPageIndex(string name)
        => name != null ? AllPage.FindIndex(page => page.Name == name) : -1;

    public static int GetPageIndex(Type type)
        => type != null ? AllPage.FindIndex(page => page.GetType() == type
                                                    || page.PageContent.GetType() == type) : -1;

    /// <summary>
    /// Does not clear the other flags, so call ClearSelection first if only one page should be
    /// selected; GetSelected returns just the first flagged page.
    /// </summary>
    public static void SetSelected(string name)
    {
        var page = GetPage(name);
        if (page != null)
            page.Selected = true;
    }

    public static event EventHandler<GoToPageEventArgs> GoToPageEvent;

    public static void GoToPage(object sender, string pageName, object argContext = null)
        => GoToPageEvent?.Invoke(sender, new GoToPageEventArgs(pageName, argContext));

    public static void GoToPage(object sender, int pageIndex, object argContext = null)
        => GoToPageEvent?.Invoke(sender, new GoToPageEventArgs(pageIndex, argContext));

    public static void GoToPage(object sender, Type pageType, object argContext = null)
        => GoToPageEvent?.Invoke(sender, new GoToPageEventArgs(pageType, argContext));
}
