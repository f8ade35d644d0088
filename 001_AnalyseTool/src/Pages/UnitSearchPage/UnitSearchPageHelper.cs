using System;
using AnalyseTool.Services;
using AnalyseTool.ViewModels;

namespace AnalyseTool.Pages.UnitSearchPage;

public static class UnitSearchPageHelper
{
    /// <summary>
    /// Both events are raised with a null sender, and a handler stays referenced until it
    /// unsubscribes.
    /// </summary>
    public static event EventHandler<string> SearchBegin;

    public static event EventHandler<UnitInfoViewModel> SearchEnd;

    internal static void OnSearchBegin(string text)
    {
        SearchBegin?.Invoke(null, text);
    }

    internal static void OnSearchEnd(UnitInfoViewModel unitInfo)
    {
        SearchEnd?.Invoke(null, unitInfo);
    }

    public static void GoToPage(object args = null)
    {
        PagesHost.GoToPage(null, "UnitSearch", args);
    }

    /// <summary>
    /// Navigates first, then runs the search on the page's view model. If the page content or its
    /// DataContext is not the expected type, no search runs.
    /// </summary>
    public static void GoToPageAndSearch(string text)
    {
        GoToPage(null);

        if (PagesHost.GetPage("UnitSearch").PageContent is not UnitSearchPage unitSearchPage)
            return;

        if (unitSearchPage.DataContext is not UnitSearchPageViewModel unitSearchPageViewModel)
            return;

        unitSearchPageViewModel.SearchCommand.Execute(text);
    }
}
