/*
 * Carries a navigation request naming its target page by name, index or type, plus an optional
 * context object; EventType tells a handler which of PageName, PageIndex or PageType to read.
 */
using System;

namespace AnalyseTool.Services;

/// <summary>Which target a GoToPageEventArgs names; SrcName is 0, the default the name form leaves.</summary>
public enum PageEventType { SrcName, SrcType, SrcIndex }

public class GoToPageEventArgs(string pageName, object argContext = null) : EventArgs
{
    public string PageName { get; set; } = pageName;
    public int PageIndex { get; set; }
    public Type PageType { get; set; }
    public object ArgContext { get; set; } = argContext;

    public PageEventType EventType { get; set; }

    /// <summary>
    /// Chaining with a null name leaves PageName null for index and type requests.
    /// </summary>
    public GoToPageEventArgs(int pageIndex, object argContext = null) : this(pageName: null, argContext)
    {
        PageIndex = pageIndex;
        EventType = PageEventType.SrcIndex;
    }

    public GoToPageEventArgs(Type pageType, object argContext = null) : this(pageName: null, argContext)
    {
        PageType = pageType;
        EventType = PageEventType.SrcType;
    }
}
