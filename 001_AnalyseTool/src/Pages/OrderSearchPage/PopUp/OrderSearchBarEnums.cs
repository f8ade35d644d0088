namespace AnalyseTool.Pages.OrderSearchPage.PopUp
{
    /// <summary>How the search bar text is matched; turned into a TextMatchMode by OrderSearchBarViewModel.</summary>
    public enum OrderSearchBarMode { Equal, StartsWith, Contains, EndsWith }

    /// <summary>Where the search bar looks for orders; turned into a QueryLocator by OrderSearchBarViewModel.</summary>
    public enum OrderSearchBarLocatorType { All, Online, History }
}
