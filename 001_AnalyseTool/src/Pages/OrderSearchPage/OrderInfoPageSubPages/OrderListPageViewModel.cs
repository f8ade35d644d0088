/*
 * Backs a paged order list: every change of filters, sort order, search text, locator or page goes
 * through ReloadPageAsync. That method builds one query from the stored header filters plus an
 * optional search-bar group, fetches a single page of OrderInfo rows, and refreshes the paging
 * counters and labels. The header filter set reports its changes through its ExecuteQueryAsync
 * callback, while the paging commands move Page.PageIndex before reloading. Each reload cancels
 * the token of the previous reload's query, and LoadingBar gates every paging command while a load
 * runs.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using CodingSeb.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    public sealed class OrderListPageViewModel : ViewModelBase
    {
        // State

        public bool LoadingBar { get => _loadingBar; set { _loadingBar = value; OnPropertyChanged(nameof(LoadingBar)); } }
        public int CurrentPage { get => _currentPage; set { _currentPage = value; OnPropertyChanged(nameof(CurrentPage)); } }
        public int MaxPage { get => _maxPage; set { _maxPage = value; OnPropertyChanged(nameof(MaxPage)); } }


        /// <summary>
        /// Rounds up so a partial last page counts: 450 rows at 200 per page gives 2.25, hence 3
        /// pages; no rows gives 0.
        /// </summary>
        public int TotalPages => (int)Math.Ceiling(Page.TotalRows / (double)Page.PageSize);

        public bool PageSelectorEnabled { get => _pageSelectorEnabled; set { _pageSelectorEnabled = value; OnPropertyChanged(nameof(PageSelectorEnabled)); } }
        public int SelectedLocator { get => _selectedLocator; set { _selectedLocator = value; OnPropertyChanged(nameof(SelectedLocator)); } }
        public string TotalResultString { get => _totalResultString; set { _totalResultString = value; OnPropertyChanged(nameof(TotalResultString)); } }
        public string PageViewString { get => _pageViewString; set { _pageViewString = value; OnPropertyChanged(nameof(PageViewString)); } }


        // Commands

        public ICommand NextPageCommand { get; }
        public ICommand LastPageCommand { get; }
        public ICommand PrevPageCommand { get; }
        public ICommand FirstPageCommand { get; }

        public ICommand ExportToExcelCommand { get; }

        // Data

        public ObservableCollection<OrderInfoViewModel> Rows { get; } = new ObservableCollection<OrderInfoViewModel>();
        public RemoteGridFilterSet RowsFilterSet { get; } = new RemoteGridFilterSet();

        public List<QueryFilter> Filters { get; set; } = new List<QueryFilter>();
        /// <summary>
        /// Default order is newest UPDATED first, but InitializeAsync replaces it with the filter
        /// set's current order before the first load.
        /// </summary>
        public QueryOrder OrderBy { get; set; } = new QueryOrder { Column = "UPDATED", OrderType = QueryOrderType.Desc };

        /// <summary>
        /// PageIndex is 1-based and is the single source for the page being requested; CurrentPage
        /// and MaxPage are only copied from it after each load.
        /// </summary>
        public GridPage Page { get; } = new GridPage
        {
            PageIndex = 1,
            PageSize = 200,
            TotalRows = 0
        };


        private int _currentPage = 1;
        private int _maxPage = 1;
        private bool _pageSelectorEnabled = true;
        private int _selectedLocator = 1;
        private string _totalResultString = "0";
        private string _pageViewString = "0 - 0";

        // Query handling
        private System.Threading.CancellationTokenSource _cts = new System.Threading.CancellationTokenSource();

        private bool _loadingBar;
        private Query? _queryBase;

        // SearchBar

        public ICommand SearchBarTextClearCommand { get; }

        private QueryFilterGroup? _searchBarFilter;
        public bool SearchBarFilterEnabled { get => _searchBarFilterEnabled; set {  _searchBarFilterEnabled = value; OnPropertyChanged(nameof(SearchBarFilterEnabled)); } }
        private bool _searchBarFilterEnabled;
        public string SearchBarText { get => _searchBarText; set { _searchBarText = value; OnPropertyChanged(nameof(SearchBarText)); } }
        private string _searchBarText = "";

        public OrderListPageViewModel()
        {
            // Each header column is registered under the same key and database column name, as
            // text or date-time; the search bar covers only some of these text columns.
            RowsFilterSet.RegisterText("JOB", "JOB", true);
            RowsFilterSet.RegisterText("JOB_TYPE", "JOB_TYPE", true);
            RowsFilterSet.RegisterText("ORDER_NUMBER", "ORDER_NUMBER", true);
            RowsFilterSet.RegisterText("PRODUCT_DEFINITION", "PRODUCT_DEFINITION", true);
            RowsFilterSet.RegisterText("PRODUCT_TYPE", "PRODUCT_TYPE", true);
            RowsFilterSet.RegisterText("PRODUCT_GROUP", "PRODUCT_GROUP", true);
            RowsFilterSet.RegisterText("PRODUCT_VERSION", "PRODUCT_VERSION", true);
            RowsFilterSet.RegisterDateTime("UPDATED", "UPDATED", true);
            RowsFilterSet.RegisterDateTime("CREATED", "CREATED", true);
            RowsFilterSet.RegisterDateTime("TERMINATED", "TERMINATED", true);
            RowsFilterSet.RegisterDateTime("PROCESS_START", "PROCESS_START", true);
            RowsFilterSet.RegisterDateTime("PROCESS_END", "PROCESS_END", true);

            RowsFilterSet.QueryErrorHandler = ex => { LogManager.For("App").Error("QueryFilterSet", "Filter set exception", ex); };
            // Header filter or sort changes replace both stored values and reload from the first
            // page, since a narrower filter can leave fewer pages than the current index.
            RowsFilterSet.ExecuteQueryAsync = async (filters, orderBy) =>
            {
                OrderBy = orderBy;
                Filters = filters.ToList();
                await ReloadPageAsync(true);
            };

            SearchBarTextClearCommand = new RelayCommand(async p =>
            {
                SearchBarText = "";
                _searchBarFilter = null;
                SearchBarFilterEnabled = false;
                await ReloadPageAsync();
            });

            // The command parameter must be the DataGrid itself; any other value does nothing.
            ExportToExcelCommand = new RelayCommand(dg =>
            {
                if (dg is not DataGrid grid)
                    return;

                var cols = new[]
                {
                    new ExportColumnOption(0, Loc.Tr("Pages.OrderSearch.List.SearchOrdersGrid.Status", "Státusz"),   null, true),
                };

                var popup = new DataGridExportPopUp("ORDER_SRC_LIST", grid, cols);
                PopUpHelper.ShowPopUp(new InternalPopUpArgs
                {
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    ExternalWindowButtons = PopUpExternalWindowButtons.All,

                    ExternalWindowHeight = 600,
                    ExternalWindowWidth = 900,

                    MinHeight = 600,
                    MinWidth = 600,

                    Content = popup,
                    ContentFactory = () => new DataGridExportPopUp("ORDER_SRC_LIST", grid, cols)
                });
            });

            NextPageCommand = new RelayCommand(async _ =>
            {
                Page.PageIndex++;
                await ReloadPageAsync();
            }, _ => Page.PageIndex * Page.PageSize < Page.TotalRows && !LoadingBar);

            PrevPageCommand = new RelayCommand(async _ =>
            {
                if (Page.PageIndex > 1)
                {
                    Page.PageIndex--;
                    await ReloadPageAsync();
                }
            }, _ => Page.PageIndex > 1 && !LoadingBar);

            LastPageCommand = new RelayCommand(async _ =>
            {
                // MaxPage comes from the last completed reload, so the jump targets the page count
                // known at that time.
                Page.PageIndex = MaxPage;
                await ReloadPageAsync();
            }, _ => Page.PageIndex < MaxPage && !LoadingBar);

            FirstPageCommand = new RelayCommand(async _ =>
            {
                Page.PageIndex = 1;
                await ReloadPageAsync();
            }, _ => Page.PageIndex > 1 && !LoadingBar);

            // A change of locator from the UI reloads from page one, unless ReloadPageBySearchBar
            // set the locator itself and raised locSetInternal so that only its own reload runs.
            PropertyChanged += async (sender, args) =>
            {
                if (args.PropertyName == nameof(SelectedLocator))
                {
                    if (locSetInternal)
                    {
                        locSetInternal = false;
                    }
                    else
                    {
                        await ReloadPageAsync(true);
                    }
                }
            };
        }

        /// <summary>
        /// Stays true for exactly one SelectedLocator change, which the handler above consumes and
        /// resets.
        /// </summary>
        private bool locSetInternal = false;

        public async Task InitializeAsync()
        {
            // An already filled list is kept as it is, so returning to the page does not reset its
            // page or results.
            if (Rows is not null && Rows.Count > 0)
            {
                return;
            }

            // Copies the filter set's present filters and order, so the first query matches what
            // the grid headers show.
            Filters = RowsFilterSet.GetCurrentFilters().ToList();
            OrderBy = RowsFilterSet.GetCurrentOrder();

            await ReloadPageAsync(true);
        }

        public async Task ReloadPageAsync(bool resetToFirst = false)
        {
            //  Query starting-state
            PageSelectorEnabled = false;
            // Raising CanExecuteChanged right after setting LoadingBar makes every paging command
            // report disabled during the load.
            LoadingBar = true;
            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (FirstPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (LastPageCommand as RelayCommand)?.RaiseCanExecuteChanged();

            OrderInfoPageHelper.SetPageProgressIndicator(true);
            // Rows is cleared again after the await below, since an overlapping reload may have
            // added rows in the meantime.
            Rows.Clear();

            if (resetToFirst)
                Page.PageIndex = 1;

            // SelectedLocator holds the enum as an int for binding and is cast back here.
            var locator = (QueryLocator)SelectedLocator;
            // Works on a copy, so adding the search group does not touch the stored Filters;
            // otherwise each reload would append another group. Within this class the enabled flag
            // is set only after the group is built and is cleared together with it.
            var filters = new List<QueryFilter>(Filters);

            if (SearchBarFilterEnabled)
            {
                filters.Add(_searchBarFilter!);
            }

            var page = new QueryPage
            {
                PageIndex = Page.PageIndex,
                PageSize = Page.PageSize
            };

            // Query handler reset if it's already in use.
            if (_queryBase is null)
            {
                _queryBase = new Query(_cts.Token);
            }
            else
            {
                // Cancelling the old token targets the Query made by the previous reload, whose
                // call then ends in the catch below.
                _cts.Cancel();
                _cts = new System.Threading.CancellationTokenSource();
                _queryBase = new Query(_cts.Token);

                // The pause lets a superseded reload run its remaining steps, which set LoadingBar
                // to false, so it is set back to true here for the load still running.
                await Task.Delay(100);
                LoadingBar = true;
            }

            int total;
            ArrayResult<OrderInfo> result;
            try
            {
                (total, result) = await _queryBase.GetOrderInfoPageAsync(filters, page, OrderBy, locator);
            }
            catch (Exception ex)
            {
                // A failed or cancelled query shows no rows, as the query itself returns when it
                // ignores errors, and the load state below is still cleared.
                LogManager.For("App").Error("OrderList", ex.Message, ex);
                (total, result) = (0, null);
            }

            Page.TotalRows = total;
            TotalResultString = $"{total}";
            // Shows the row range of this page: page 3 with 50 rows gives 400 - (50 < 200, so 400
            // + 50) = "400 - 450", while a full page gives "400 - 600".
            PageViewString = $"{Page.PageSize * (Page.PageIndex - 1)} - {(result?.Values?.Count < Page.PageSize ? Page.PageSize * (Page.PageIndex - 1) + (result?.Values?.Count ?? 0) : Page.PageSize * Page.PageIndex)}";

            Rows.Clear();
            if (result?.Values is not null)
            {
                foreach (var v in result.Values)
                {
                    Rows.Add(new OrderInfoViewModel(v));
                }

            }

            // With no rows MaxPage becomes 0, which leaves LastPageCommand disabled because
            // PageIndex stays at least 1.
            MaxPage = TotalPages;
            CurrentPage = Page.PageIndex;

            LoadingBar = false;
            OrderInfoPageHelper.SetPageProgressIndicator(false);

            (PrevPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (NextPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (FirstPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            (LastPageCommand as RelayCommand)?.RaiseCanExecuteChanged();
            // The page selector is re-enabled only after all counters are updated, so it never
            // shows values from the previous query.
            PageSelectorEnabled = true;
        }

        // SearchBar
        public async Task ReloadPageBySearchBar(string srcText, QueryLocator locator, TextMatchMode matchMode)
        {
            // Any one of the four columns matching the text, ignoring case, is enough for a row to
            // pass, because the group joins its filters with OR.
            _searchBarFilter = new QueryFilterGroup
            {
                UseOr = true,
                SeparatedWhere = true,
                Filters =
                [
                    new OracleTextMatchQueryFilter
                    {
                        Column  = "JOB",
                        SrcText = srcText,
                        MatchMode = matchMode,
                        CaseSensitive = false
                    },

                    new OracleTextMatchQueryFilter
                    {
                        Column  = "ORDER_NUMBER",
                        SrcText = srcText,
                        MatchMode = matchMode,
                        CaseSensitive = false
                    },

                    new OracleTextMatchQueryFilter
                    {
                        Column  = "PRODUCT_DEFINITION",
                        SrcText = srcText,
                        MatchMode = matchMode,
                        CaseSensitive = false
                    },

                    new OracleTextMatchQueryFilter
                    {
                        Column  = "PRODUCT_VERSION",
                        SrcText = srcText,
                        MatchMode = matchMode,
                        CaseSensitive = false
                    }
                ]
            };

            SearchBarFilterEnabled = true;
            SearchBarText = srcText;

            // The locator is written only when it differs; no PropertyChanged is raised otherwise,
            // and setting the flag then would swallow the next real change by the user.
            if (SelectedLocator != (int)locator)
            {
                locSetInternal = true;
                SelectedLocator = (int)locator;
            }

            // A single reload from page one applies both the new search group and the locator.
            await ReloadPageAsync(true);
        }
    }
}
