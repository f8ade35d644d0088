/*
 * Supports the bulk unit search page. ListSearchUnitInfo wraps one numbered search result and
 * flattens its nested WIP, test-run and product-analysis data into display strings, with empty
 * text where data is missing. ListSearchDataGridVis holds one change-notifying flag per grid
 * column, all on by default. ListViewPageData registers the page under the name "ListSearch" with
 * a fresh view model. ListSearchPageHelper uses that same name to reach the page, toggle its busy
 * state, navigate to it and fill in ids for a search.
 */
using System.Linq;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Services;
using CodingSeb.Localization;
using MaterialDesignThemes.Wpf;

namespace AnalyseTool.Pages.ListSearchPage;

/// <summary>
/// Row model for the result grid. Every getter tolerates a null UnitInfo and is recomputed on each
/// read, so it reflects whatever the wrapped object holds at that moment.
/// </summary>
public class ListSearchUnitInfo
{
    public string Index { get; set; }
    public UnitInfo UnitInfo { get; set; }

    public ListSearchUnitInfo(int index, UnitInfo data)
    {
        Index = index.ToString();
        UnitInfo = data;
    }

    /// <summary>
    /// The ?? binds tighter than ?:, so a null unit or flag counts as false and gives the localized
    /// "No". The Hungarian text is the default used when no translation is found.
    /// </summary>
    public string OrderTerminated => (UnitInfo?.OrderIsTerminated ?? false ? Loc.Tr("App.Yes", "Igen") : Loc.Tr("App.No", "Nem")) ?? string.Empty;
    public string IsLocked => (UnitInfo?.IsLocked ?? false ? Loc.Tr("App.Yes", "Igen") : Loc.Tr("App.No", "Nem")) ?? string.Empty;
    /// <summary>
    /// Missing parts become empty, so a unit without WIP data shows just " - ".
    /// </summary>
    public string WipStation => (UnitInfo?.ActualWipInfo?.Equipment ?? string.Empty) + " - " + (UnitInfo?.ActualWipInfo?.StationDescription ?? string.Empty);
    /// <summary>
    /// A missing WIP entry makes the interpolation yield an empty string rather than throwing, and
    /// the same holds for the date below.
    /// </summary>
    public string WipResult => $"{UnitInfo?.ActualWipInfo?.Result:G}";
    public string WipDate => $"{UnitInfo?.ActualWipInfo?.Updated:yyyy-MM-dd HH:mm:ss}";
    /// <summary>
    /// This and EvaDateRaw are the typed counterparts of the formatted dates and give null when no
    /// entry exists.
    /// </summary>
    public System.DateTime? WipDateRaw => UnitInfo?.ActualWipInfo?.Updated;
    /// <summary>
    /// Only the first test-run entry is used. The Count &gt; 0 checks guard the [0] index, and an
    /// empty or null list gives " - ".
    /// </summary>
    public string EvaStation => (UnitInfo?.EvaInfo?.Count > 0 ? UnitInfo.EvaInfo[0].TestPlan : string.Empty) + " - " + (UnitInfo?.EvaInfo?.Count > 0 ? UnitInfo.EvaInfo[0]?.Station : string.Empty);
    public string EvaResult => UnitInfo?.EvaInfo?.Count > 0 ? UnitInfo.EvaInfo[0].Result.ToString("G") : string.Empty;
    public string EvaDate => UnitInfo?.EvaInfo?.Count > 0 ? $"{UnitInfo?.EvaInfo?[0]?.RunDate:yyyy-MM-dd HH:mm:ss}" : string.Empty;
    public System.DateTime? EvaDateRaw => UnitInfo?.EvaInfo?.FirstOrDefault()?.RunDate;
    /// <summary>
    /// The first test-run entry with at least one fail run is chosen, and its first fail run
    /// supplies the id; entries with a null or empty FailRuns list are skipped. The Last*
    /// properties below pick the last fail run of that same entry, so with a single fail run the
    /// first and last values are identical.
    /// </summary>
    public string FirstFailId => UnitInfo?.EvaInfo?.FirstOrDefault(x => x.FailRuns?.Count > 0)?.FailRuns?.FirstOrDefault()?.Id;
    public string FirstFailName => UnitInfo?.EvaInfo?.FirstOrDefault(x => x.FailRuns?.Count > 0)?.FailRuns?.FirstOrDefault()?.Description ?? string.Empty;
    public string FirstFailValue => $"{UnitInfo?.EvaInfo?.FirstOrDefault(x => x.FailRuns?.Count > 0)?.FailRuns?.FirstOrDefault()?.Value}";
    public string LastFailId => UnitInfo?.EvaInfo?.FirstOrDefault(x => x.FailRuns?.Count > 0)?.FailRuns?.LastOrDefault()?.Id;
    public string LastFailName => UnitInfo?.EvaInfo?.FirstOrDefault(x => x.FailRuns?.Count > 0)?.FailRuns?.LastOrDefault()?.Description ?? string.Empty;
    public string LastFailValue => $"{UnitInfo?.EvaInfo?.FirstOrDefault(x => x.FailRuns?.Count > 0)?.FailRuns?.LastOrDefault()?.Value}";
    /// <summary>
    /// Gives empty text when the list is null but "0" when it is empty, so the two cases read
    /// differently. The Int variant below gives null and 0 respectively.
    /// </summary>
    public string PaRecordsCount => $"{UnitInfo?.ProductAnalyzeInfo?.Count}";
    public int? PaRecordsCountInt => UnitInfo?.ProductAnalyzeInfo?.Count;
    /// <summary>
    /// The status and comment columns read only the first analysis record, even when the count
    /// shows several.
    /// </summary>
    public string PaRecordsStatus1 => UnitInfo?.ProductAnalyzeInfo?.FirstOrDefault()?.RecordStatus ?? string.Empty;
    public string PaRecordsStatus2 => UnitInfo?.ProductAnalyzeInfo?.FirstOrDefault()?.AnalyzeStatus ?? string.Empty;
    public string PaRecordsComment => UnitInfo?.ProductAnalyzeInfo?.FirstOrDefault()?.AnalyzeDescription ?? string.Empty;
}

/// <summary>
/// Visibility flags for the result grid columns, one per column, all true at start. Each setter
/// raises PropertyChanged on every assignment, even when the value is unchanged.
/// </summary>
public class ListSearchDataGridVis: ViewModelBase
{
    private bool _showIndex = true;
    public bool ShowIndex
    {
        get => _showIndex;
        set
        {
            _showIndex = value;
            OnPropertyChanged(nameof(ShowIndex));
        }
    }
    private bool _showId = true;
    public bool ShowId
    {
        get => _showId;
        set
        {
            _showId = value;
            OnPropertyChanged(nameof(ShowId));
        }
    }
    private bool _showDesc = true;
    public bool ShowDesc
    {
        get => _showDesc;
        set
        {
            _showDesc = value;
            OnPropertyChanged(nameof(ShowDesc));
        }
    }
    private bool _showType = true;
    public bool ShowType
    {
        get => _showType;
        set
        {
            _showType = value;
            OnPropertyChanged(nameof(ShowType));
        }
    }
    private bool _showMat = true;
    public bool ShowMat
    {
        get => _showMat;
        set
        {
            _showMat = value;
            OnPropertyChanged(nameof(ShowMat));
        }
    }
    private bool _showCarr = true;
    public bool ShowCarr
    {
        get => _showCarr;
        set
        {
            _showCarr = value;
            OnPropertyChanged(nameof(ShowCarr));
        }
    }
    private bool _showOrder = true;
    public bool ShowOrder
    {
        get => _showOrder;
        set
        {
            _showOrder = value;
            OnPropertyChanged(nameof(ShowOrder));
        }
    }
    private bool _showTerm = true;
    public bool ShowTerm
    {
        get => _showTerm;
        set
        {
            _showTerm = value;
            OnPropertyChanged(nameof(ShowTerm));
        }
    }
    private bool _showWm = true;
    public bool ShowWm
    {
        get => _showWm;
        set
        {
            _showWm = value;
            OnPropertyChanged(nameof(ShowWm));
        }
    }
    private bool _showLock = true;
    public bool ShowLock
    {
        get => _showLock;
        set
        {
            _showLock = value;
            OnPropertyChanged(nameof(ShowLock));
        }
    }

    private bool _showWipStation = true;
    public bool ShowWipStation
    {
        get => _showWipStation;
        set
        {
            _showWipStation = value;
            OnPropertyChanged(nameof(ShowWipStation));
        }
    }
    
    private bool _showWipValue = true;
    public bool ShowWipValue
    {
        get => _showWipValue;
        set
        {
            _showWipValue = value;
            OnPropertyChanged(nameof(ShowWipValue));
        }
    }
    
    private bool _showWipDate = true;
    public bool ShowWipDate
    {
        get => _showWipDate;
        set
        {
            _showWipDate = value;
            OnPropertyChanged(nameof(ShowWipDate));
        }
    }
    
    private bool _showEvaStation = true;
    public bool ShowEvaStation
    {
        get => _showEvaStation;
        set
        {
            _showEvaStation = value;
            OnPropertyChanged(nameof(ShowEvaStation));
        }
    }
    
    private bool _showEvaValue = true;
    public bool ShowEvaValue
    {
        get => _showEvaValue;
        set
        {
            _showEvaValue = value;
            OnPropertyChanged(nameof(ShowEvaValue));
        }
    }
    
    private bool _showEvaDate = true;
    public bool ShowEvaDate
    {
        get => _showEvaDate;
        set
        {
            _showEvaDate = value;
            OnPropertyChanged(nameof(ShowEvaDate));
        }
    }
    
    
    private bool _showFirstFail = true;
    public bool ShowFirstFail
    {
        get => _showFirstFail;
        set
        {
            _showFirstFail = value;
            OnPropertyChanged(nameof(ShowFirstFail));
        }
    }
    
    private bool _showFirstFailName = true;
    public bool ShowFirstFailName
    {
        get => _showFirstFailName;
        set
        {
            _showFirstFailName = value;
            OnPropertyChanged(nameof(ShowFirstFailName));
        }
    }
    
    private bool _showFirstFailValue = true;
    public bool ShowFirstFailValue
    {
        get => _showFirstFailValue;
        set
        {
            _showFirstFailValue = value;
            OnPropertyChanged(nameof(ShowFirstFailValue));
        }
    }
    
    private bool _showLastFail = true;
    public bool ShowLastFail
    {
        get => _showLastFail;
        set
        {
            _showLastFail = value;
            OnPropertyChanged(nameof(ShowLastFail));
        }
    }
    
    private bool _showLastFailName = true;
    public bool ShowLastFailName
    {
        get => _showLastFailName;
        set
        {
            _showLastFailName = value;
            OnPropertyChanged(nameof(ShowLastFailName));
        }
    }
    
    private bool _showLastFailValue = true;
    public bool ShowLastFailValue
    {
        get => _showLastFailValue;
        set
        {
            _showLastFailValue = value;
            OnPropertyChanged(nameof(ShowLastFailValue));
        }
    }
    
    private bool _showPaCount = true;
    public bool ShowPaCount
    {
        get => _showPaCount;
        set
        {
            _showPaCount = value;
            OnPropertyChanged(nameof(ShowPaCount));
        }
    }
    
    private bool _showPaStatus1 = true;
    public bool ShowPaStatus1
    {
        get => _showPaStatus1;
        set
        {
            _showPaStatus1 = value;
            OnPropertyChanged(nameof(ShowPaStatus1));
        }
    }
    
    private bool _showPaStatus2 = true;
    public bool ShowPaStatus2
    {
        get => _showPaStatus2;
        set
        {
            _showPaStatus2 = value;
            OnPropertyChanged(nameof(ShowPaStatus2));
        }
    }
    
    private bool _showPaComment = true;
    public bool ShowPaComment
    {
        get => _showPaComment;
        set
        {
            _showPaComment = value;
            OnPropertyChanged(nameof(ShowPaComment));
        }
    }
}

public static class ListSearchPageHelper
{
    /// <summary>
    /// Sets the busy flag on the page registered as "ListSearch". The lookup result is used
    /// directly, so the page must already be registered.
    /// </summary>
    public static void SetPageProgressIndicator(bool isVisible)
    {
        var page = PagesHost.GetPage("ListSearch");
        page.IsWorkingOn = isVisible;
    }
    
    /// <summary>
    /// Navigates to the page by its registered name and passes args through unchanged. The name
    /// must match the one set in ListViewPageData.
    /// </summary>
    public static void GoToPage(object args = null)
    {
        PagesHost.GoToPage(null, "ListSearch", args);
    }
    
    /// <summary>
    /// Navigation comes first so the page exists and is current before its view model receives the
    /// ids and searches them; if the content or DataContext is of another type the ids are silently
    /// dropped.
    /// </summary>
    public static void GoToPageAndSearch(string[] unitIds)
    {
        GoToPage();
        if(PagesHost.GetPage("ListSearch").PageContent is not ListSearchPage page) return;
        if(page.DataContext is not ListSearchPageViewModel viewModel) return;
        viewModel.SetSearchText(unitIds);
        // Executing the command with a null parameter runs the same search that the search button
        // would start.
        viewModel.SearchButtonCommand.Execute(null);
    }
}

/// <summary>
/// Descriptor of the bulk search page. Its Name is the key that ListSearchPageHelper uses to look
/// the page up, and the page gets its own view model here.
/// </summary>
public class ListViewPageData : PageData
{
    public ListViewPageData()
    {
        Name = "ListSearch";
        DisplayName = "Tömeges keresés";
        DisplayNameLocalizedPath = "Pages.ListSearch.PageTitle";
        MenuItemIcon = PackIconKind.TextSearch;
        PageContent = new ListSearchPage { DataContext = new ListSearchPageViewModel() };
    }

    /// <summary>
    /// Only fills the page's list text box and, unlike GoToPageAndSearch, starts no search. It does
    /// nothing when the content is not a ListSearchPage.
    /// </summary>
    public void SetListString(string[] list)
    {
        if (PageContent is not ListSearchPage page) return;
        page.SetListTextBox(list);
    }
}
