/*
 * Loads one order's inventory units a page at a time into Rows, with grid header filters, a sort
 * order and a unit-state selector that narrow the query. InitDataAsync sets the order key. After
 * that, every change goes through ReloadPageAsync: a new filter or sort from the grid, a change of
 * SelectedUnitState, and each paging command. ReloadPageAsync builds the filter list, cancels any
 * earlier query by replacing the token source, and fetches one page. It then rebuilds Rows and the
 * paging labels and refreshes the paging commands' CanExecute. The row commands hand unit ids to
 * the list or unit search pages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using CodingSeb.Localization;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages;

public class OrderInventoryPageViewModel : ViewModelBase
{
    public ICommand NextPageCommand { get; }
    public ICommand LastPageCommand { get; }
    public ICommand PrevPageCommand { get; }
    public ICommand FirstPageCommand { get; }
    public ICommand ExportToExcelCommand { get; }
    public ICommand OpenInListSearchCommand { get; }
    public ICommand DoubleClickCommand { get; }

    private bool _loadingBar = false;
    public bool LoadingBar { get => _loadingBar; set { _loadingBar = value; OnPropertyChanged(nameof(LoadingBar)); } }

    private int _currentPage = 1;
    public int CurrentPage { get => _currentPage; set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }

    private int _maxPage = 1;
    public int MaxPage { get => _maxPage; set { _maxPage = value; OnPropertyChanged(nameof(MaxPage)); } }

    /// <summary>
    /// Rounds up, so with 1001 total rows and a page size of 500 this gives 3. With 0 rows it gives
    /// 0, so MaxPage can be 0.
    /// </summary>
    public int TotalPages => (int)Math.Ceiling((double)Page.TotalRows / Page.PageSize);

    /// <summary>
    /// Value 0 keeps units with any quantity other than "0", value 2 keeps units whose quantities
    /// are "0", and any other value adds no state filter.
    /// </summary>
    private int _selectedUnitState = 0;
    public int SelectedUnitState { get => _selectedUnitState; set { _selectedUnitState = value; OnPropertyChanged(nameof(SelectedUnitState)); } }

    private string _totalResultString = "0";
    public string TotalResultString { get => _totalResultString; set { _totalResultString = value; OnPropertyChanged(nameof(TotalResultString)); } }

    private string _pageViewString = "0 - 0";
    public string PageViewString { get => _pageViewString; set { _pageViewString = value; OnPropertyChanged(nameof(PageViewString)); } }

    public ObservableCollection<OrderInventoryUnitViewModel> Rows { get; } = new ObservableCollection<OrderInventoryUnitViewModel>();

    public RemoteGridFilterSet RemoteGridFilterSet { get; } = new RemoteGridFilterSet();

    public List<QueryFilter> Filters { get; set; } = new List<QueryFilter>();
    /// <summary>
    /// Sort used until the grid's filter set supplies one through ExecuteQueryAsync.
    /// </summary>
    public QueryOrder OrderBy { get; set; } = new QueryOrder { Column = "UPDATED", OrderType = QueryOrderType.Desc };

    /// <summary>
    /// PageIndex starts at 1 and PageSize stays 500. TotalRows holds the count from the last query,
    /// and the paging commands read and change these values.
    /// </summary>
    public GridPage Page { get; } = new GridPage { PageIndex = 1, PageSize = 500, TotalRows = 0 };

    /// <summary>
    /// Created on the first reload. Each later reload replaces it together with _cts, after
    /// cancelling the old token, so a query still running sees cancellation.
    /// </summary>
    private DataBase.Query.Query _queryBase;
    private CancellationTokenSource _cts = new CancellationTokenSource();

    /// <summary>
    /// Key of the loaded order. While it is null or empty, a reload clears the rows and queries
    /// nothing.
    /// </summary>
    private string _order;

    public OrderInventoryPageViewModel()
    {
        // Registers seven text columns and two date/time columns as grid header filters.
        RemoteGridFilterSet.RegisterText("UNIT_ID_IN", "UNIT_ID_IN");
        RemoteGridFilterSet.RegisterText("UNIT_ID_IN_TYPE", "UNIT_ID_IN_TYPE");
        RemoteGridFilterSet.RegisterText("PROCESS_STEP_ID", "PROCESS_STEP_ID");
        RemoteGridFilterSet.RegisterText("PROCESS_STEP", "PROCESS_STEP");
        RemoteGridFilterSet.RegisterText("EQUIPMENT", "EQUIPMENT");
        RemoteGridFilterSet.RegisterText("SUBSET_ID_L", "SUBSET_ID_L");
        RemoteGridFilterSet.RegisterText("USER_STR_DESCRIPT", "USER_STR_DESCRIPT");
        RemoteGridFilterSet.RegisterDateTime("CREATED", "CREATED");
        RemoteGridFilterSet.RegisterDateTime("UPDATED", "UPDATED");
        // Filter set errors are only logged.
        RemoteGridFilterSet.QueryErrorHandler = ex =>
        {
            LogManager.For("App").Error("QueryFilterSet", "Filter set exception", ex);
        };
        // Keeps the grid's filters and sort order for later reloads, including page changes. The
        // reload starts at page 1, since a narrower filter can leave fewer pages than the index.
        RemoteGridFilterSet.ExecuteQueryAsync = async (filters, orderBy) =>
        {
            OrderBy = orderBy;
            Filters = filters.ToList();
            await ReloadPageAsync(true);
        };
        // Does nothing unless the parameter is a DataGrid. The first popup instance is body, and
        // ContentFactory builds further instances with the same grid and columns.
        ExportToExcelCommand = new RelayCommand(dg =>
        {
            if (dg is not DataGrid dataGrid) return;
            var cols = new[]
            {
                new ExportColumnOption(0, Loc.Tr("Pages.OrderSearch.List.SearchOrdersGrid.Status", "Státusz"), null, true),
            };
            var body = new DataGridExportPopUp("ORDER_INVENTORY_LIST", dataGrid, cols);
            PopUpHelper.ShowPopUp(new InternalPopUpArgs
            {
                VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                ExternalWindowButtons = PopUpExternalWindowButtons.All,
                ExternalWindowHeight = 600,
                ExternalWindowWidth = 900,
                MinHeight = 600,
                MinWidth = 600,
                Content = body,
                ContentFactory = () => new DataGridExportPopUp("ORDER_INVENTORY_LIST", dataGrid, cols),
            });
        });
        // Only the units in Rows are sent, which means the current page of at most 500.
        OpenInListSearchCommand = new RelayCommand(_ =>
        {
            ListSearchPage.ListSearchPageHelper.GoToPageAndSearch(
                Rows.Select(x => x.UnitId).ToArray()
            );
        });
        DoubleClickCommand = new RelayCommand(arg =>
        {
            if (arg is OrderInventoryUnitViewModel unit)
                UnitSearchPage.UnitSearchPageHelper.GoToPageAndSearch(unit.UnitId);
        });

        // Enabled while rows remain past this page: index 2 with total 1200 gives 1000 < 1200, but
        // index 3 gives 1500, so it is off.
        NextPageCommand = new RelayCommand(async _ => { Page.PageIndex++; await ReloadPageAsync(); },
            _ => Page.PageIndex * Page.PageSize < Page.TotalRows);
        // The guard repeats the CanExecute check, so the index never drops below 1.
        PrevPageCommand = new RelayCommand(async _ => { if (Page.PageIndex > 1) { Page.PageIndex--; await ReloadPageAsync(); } },
            _ => Page.PageIndex > 1);
        // Uses the MaxPage set by the last reload. With 0 rows MaxPage is 0, and the command stays
        // disabled.
        LastPageCommand = new RelayCommand(async _ => { Page.PageIndex = MaxPage; await ReloadPageAsync(); },
            _ => Page.PageIndex < MaxPage);
        FirstPageCommand = new RelayCommand(async _ => { Page.PageIndex = 1; await ReloadPageAsync(); },
            _ => Page.PageIndex > 1);

        // Each change of SelectedUnitState reloads from page 1, since the old index may lie past
        // the new result.
        PropertyChanged += async (_, args) =>
        {
            if (args.PropertyName == nameof(SelectedUnitState))
                await ReloadPageAsync(true);
        };
    }

    /// <summary>
    /// Reloads only when the key changes, and keeps the current Page.PageIndex. Passing the same
    /// key again does nothing.
    /// </summary>
    public async Task InitDataAsync(string order)
    {
        if (_order != order)
        {
            _order = order;
            await ReloadPageAsync();
        }
    }

    /// <summary>
    /// Clearing _order first makes the key comparison in InitDataAsync fail, which forces a reload
    /// of the same order.
    /// </summary>
    public async Task RefreshDataAsync()
    {
        var order = _order;
        _order = null;
        await InitDataAsync(order);
    }

    /// <summary>
    /// With resetToFirst, the query starts at page 1. The method sets the loading flags and clears
    /// Rows before any await, so the grid is empty while a query runs.
    /// </summary>
    public async Task ReloadPageAsync(bool resetToFirst = false)
    {
        LoadingBar = true;
        OrderInfoPageHelper.SetPageProgressIndicator(true);
        Rows.Clear();

        if (resetToFirst)
            Page.PageIndex = 1;
        // Without an order it returns before querying and leaves Page.TotalRows and the labels as
        // they were.
        if (string.IsNullOrEmpty(_order))
        {
            LoadingBar = false;
            OrderInfoPageHelper.SetPageProgressIndicator(false);
            return;
        }

        // Works on a copy, so the state filters added below never build up in Filters across
        // reloads.
        var filters = new List<QueryFilter>(Filters);
        switch (SelectedUnitState)
        {
            // The group has UseOr set, so a unit passes when at least one of the four
            // text-compared quantities is not "0".
            case 0:
                filters.Add(
                    new QueryFilterGroup
                    {
                        Filters =
                        [
                            new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_CHECKIN", MatchMode = TextMatchMode.NotEquals, SrcText = "0" },
                            new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_YIELD", MatchMode = TextMatchMode.NotEquals, SrcText = "0" },
                            new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_LOSS", MatchMode = TextMatchMode.NotEquals, SrcText = "0" },
                            new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_FAIL", MatchMode = TextMatchMode.NotEquals, SrcText = "0" },
                        ],
                        UseOr = true,
                        SeparatedWhere = true
                    });
                break;
            // These are four separate filters, unlike the OR group in case 0, and each compares a
            // quantity with "0".
            case 2:
                filters.AddRange(
                    [
                        new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_CHECKIN", MatchMode = TextMatchMode.Equals, SrcText = "0" },
                        new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_YIELD", MatchMode = TextMatchMode.Equals, SrcText = "0" },
                        new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_LOSS", MatchMode = TextMatchMode.Equals, SrcText = "0" },
                        new OracleTextMatchQueryFilter { CaseSensitive = true, Column = "QTY_FAIL", MatchMode = TextMatchMode.Equals, SrcText = "0" },
                    ]);
                break;
        }
        var page = new QueryPage { PageIndex = Page.PageIndex, PageSize = Page.PageSize };

        // The first reload uses the initial token. Later ones cancel the previous query and wait
        // 100 ms. LoadingBar is then set again, because the earlier reload, ending in the catch
        // below, may have cleared it in the meantime.
        if (_queryBase == null) _queryBase = new DataBase.Query.Query(_cts.Token);
        else
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
            _queryBase = new DataBase.Query.Query(_cts.Token);
            await Task.Delay(100);
            LoadingBar = true;
        }

        int total;
        ArrayResult<OrderInventoryUnit> data;
        try
        {
            (total, data) = await _queryBase.GetOrderInventoryPageAsync(_order, filters, page, OrderBy);
        }
        catch (Exception ex)
        {
            // A failed or cancelled query shows no rows, as the query itself returns when it
            // ignores errors, and the loading state below is still cleared.
            LogManager.For("App").Error("OrderInventory", ex.Message, ex);
            (total, data) = (0, null);
        }

        // A failed query leaves total at 0, so Next is disabled and MaxPage becomes 0.
        Page.TotalRows = total;
        TotalResultString = $"{total}";
        // The start is the zero-based row offset. On page 2 with 320 rows this reads "500 - 820",
        // and a full page reads "500 - 1000". When data is null the comparison is false, so it
        // shows the full-page bound, for example "0 - 500".
        PageViewString = $"{Page.PageSize * (Page.PageIndex - 1)} - {(data?.Values?.Count < Page.PageSize ? (Page.PageSize * (Page.PageIndex - 1) + data?.Values?.Count).ToString() : (Page.PageSize * Page.PageIndex).ToString())}";
        // Cleared a second time because an overlapping reload that finished during the await may
        // have filled Rows. This leaves only this query's rows.
        Rows.Clear();
        if (data?.Values != null)
            foreach (var row in data.Values)
                Rows.Add(new OrderInventoryUnitViewModel(row));
        // MaxPage and CurrentPage are set only after the query, so the paging display and
        // LastPageCommand match the loaded result.
        MaxPage = TotalPages;
        CurrentPage = Page.PageIndex;
        OrderInfoPageHelper.SetPageProgressIndicator(false);
        // The paging commands' CanExecute is raised after this, because their checks depend on the
        // PageIndex, TotalRows and MaxPage just updated.
        LoadingBar = false;

        (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (FirstPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (LastPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }
}

/// <summary>
/// Flattens one OrderInventoryUnit into display strings for a grid row, plus the active flag and
/// the result.
/// </summary>
public class OrderInventoryUnitViewModel
{
    public string UnitId { get; set; }
    public string UnitIdType { get; set; }
    public string StepNum { get; set; }
    public string Description { get; set; }
    public string Equipment { get; set; }
    public string InternalId { get; set; }
    public string UserMessage { get; set; }
    public string Lock { get; set; }
    public string Created { get; set; }
    public string Updated { get; set; }
    public bool IsActive { get; set; }

    public UnitResult Result { get; set; }

    public OrderInventoryUnitViewModel(OrderInventoryUnit data)
    {
        UnitId = data.UnitId;
        UnitIdType = data.UnitIdType;
        StepNum = data.ProcessStepId;
        Description = data.ProcessStep;
        Equipment = data.Equipment;
        InternalId = data.SubsetId;
        UserMessage = data.UserStringId;
        // Null when the unit has no lock info.
        Lock = data.LockInfo?.Comment;
        // Dates use the "yyyy.MM.dd HH:mm:ss" format, and a missing date stays null.
        Created = data.Created?.ToString("yyyy.MM.dd HH:mm:ss");
        Updated = data.Updated?.ToString("yyyy.MM.dd HH:mm:ss");
        // True when any of the four quantities is above zero.
        IsActive = data.QtyFail > 0 || data.QtyYield > 0 || data.QtyLoss > 0 || data.QtyCheckIn > 0;
        Result = data.Result;
    }
}
