using System;
using System.Collections.Generic;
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
    /// DataContext is not the expected type, no search runs. The text is a unit ID already, so it
    /// skips the code schemas that the search box's text goes through.
    /// </summary>
    public static void GoToPageAndSearch(string text)
    {
        GoToPage(null);

        if (PagesHost.GetPage("UnitSearch").PageContent is not UnitSearchPage unitSearchPage)
            return;

        if (unitSearchPage.DataContext is not UnitSearchPageViewModel unitSearchPageViewModel)
            return;

        unitSearchPageViewModel.SearchUnit(text);
    }

    /// <summary>
    /// The code-schema step of a typed or scanned search text. With Application.CodeSchemaEnabled
    /// on, the text goes through CodeSchemaParser.Parse with the schemas of
    /// Application.CodeSchemaCollection in their stored order; otherwise it is searched as typed.
    /// </summary>
    public static CodeSchemaParseResult ParseSearchText(string text)
    {
        var application = Settings.Get["Application"];
        if (application?["CodeSchemaEnabled"]?.ToObject<bool>() != true)
            return new CodeSchemaParseResult { Success = true, ExtractedValue = text };

        return CodeSchemaParser.Parse(text, application["CodeSchemaCollection"]?.ToObject<List<CodeSchema>>());
    }
}
