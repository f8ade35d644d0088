/*
 * Drives an order search bar: it holds the chosen locator (all, online or history), the text match
 * mode and the typed text, and runs a short preview query when the text, locator or mode changes.
 * Typed text arrives through SrcRefresh, while locator and mode changes reach PreviewSearchAsync
 * through the object's own PropertyChanged handler. Each preview cancels the one before it through
 * a shared CancellationTokenSource, and only the newest call may publish rows into PreviewOrders.
 * Full searches, preview picks and refresh clicks are not run here but raised as events for the
 * owning page, together with the locator and match mode mapped to query types.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace AnalyseTool.Pages.OrderSearchPage.PopUp
{
    public class OrderSearchBarViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts on online orders with contains matching, so the matching Is... flags already read
        /// true, since they are derived from these fields.
        /// </summary>
        private OrderSearchBarLocatorType _locatorType = OrderSearchBarLocatorType.Online;
        private OrderSearchBarMode _mode = OrderSearchBarMode.Contains;
        private Visibility _previewVisibility = Visibility.Collapsed;
        private string _searchText = string.Empty;
        private string _lastSearchText = string.Empty;
        private object _selectedItem;
        /// <summary>
        /// Stays null until a preview returns at least one row, and is not cleared when a later
        /// preview finds nothing.
        /// </summary>
        private List<OrderSearchPreviewInfoViewModel> _previewOrders;
        /// <summary>
        /// _cts and _queryBase belong to the latest preview, and both are replaced at the start of
        /// every PreviewSearchAsync call.
        /// </summary>
        private CancellationTokenSource _cts;
        private AnalyseTool.DataBase.Query.Query _queryBase;

        public OrderSearchBarViewModel(string lastSearchText = null)
        {
            // Listens to its own notifications, so switching locator or mode reruns the preview
            // with the current SearchText, and picking a preview row raises OnPreviewSelect. The
            // handler is async void, so the setter that raised the change may return before the
            // query finishes.
            PropertyChanged += async (sender, args) =>
            {
                switch (args.PropertyName)
                {
                    case nameof(LocatorType):
                    case nameof(Mode):
                        await PreviewSearchAsync();
                        break;
                    case nameof(SelectedItem):
                        // Only preview rows are forwarded; a null or any other kind of selection
                        // raises nothing.
                        if (SelectedItem is OrderSearchPreviewInfoViewModel model)
                        {
                            InvokePreviewSelect(model);
                        }
                        break;
                }
            };
            // Runs after the handler is attached, but LastSearchText is not a watched name, so no
            // query starts here; a null argument stays null rather than becoming empty.
            LastSearchText = lastSearchText;

            // The command ignores its parameter and only raises OnRefresh.
            RefreshButtonCommand = new RelayCommand(_ =>
            {
                InvokeRefresh();
            });
        }

        public OrderSearchBarLocatorType LocatorType
        {
            get => _locatorType;
            set
            {
                _locatorType = value;
                OnPropertyChanged(nameof(LocatorType));
            }
        }

        /// <summary>
        /// Boolean views over LocatorType for radio buttons. The setter acts only on true, so
        /// unchecking a button leaves LocatorType as the newly checked button set it.
        /// </summary>
        public bool IsAllLocator
        {
            get => LocatorType == OrderSearchBarLocatorType.All;
            set { if (value) LocatorType = OrderSearchBarLocatorType.All; }
        }

        public bool IsOnlineLocator
        {
            get => LocatorType == OrderSearchBarLocatorType.Online;
            set { if (value) LocatorType = OrderSearchBarLocatorType.Online; }
        }

        public bool IsHistoryLocator
        {
            get => LocatorType == OrderSearchBarLocatorType.History;
            set { if (value) LocatorType = OrderSearchBarLocatorType.History; }
        }

        public OrderSearchBarMode Mode
        {
            get => _mode;
            set
            {
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Same pattern as the locator flags, applied to Mode.
        /// </summary>
        public bool IsEqualMode
        {
            get => Mode == OrderSearchBarMode.Equal;
            set { if (value) Mode = OrderSearchBarMode.Equal; }
        }

        public bool IsStartsWithMode
        {
            get => Mode == OrderSearchBarMode.StartsWith;
            set { if (value) Mode = OrderSearchBarMode.StartsWith; }
        }

        public bool IsContainsMode
        {
            get => Mode == OrderSearchBarMode.Contains;
            set { if (value) Mode = OrderSearchBarMode.Contains; }
        }

        public bool IsEndsWithMode
        {
            get => Mode == OrderSearchBarMode.EndsWith;
            set { if (value) Mode = OrderSearchBarMode.EndsWith; }
        }

        /// <summary>
        /// Set to Visible only when a preview returns rows, and to Collapsed otherwise.
        /// </summary>
        public Visibility PreviewVisibility
        {
            get => _previewVisibility;
            set
            {
                _previewVisibility = value;
                OnPropertyChanged(nameof(PreviewVisibility));
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;
                OnPropertyChanged(nameof(SearchText));
            }
        }

        public object SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
            }
        }

        public string LastSearchText
        {
            get => _lastSearchText;
            set
            {
                _lastSearchText = value;
                OnPropertyChanged(nameof(LastSearchText));
            }
        }

        public List<OrderSearchPreviewInfoViewModel> PreviewOrders
        {
            get => _previewOrders;
            set
            {
                _previewOrders = value;
                OnPropertyChanged(nameof(PreviewOrders));
            }
        }

        public ICommand RefreshButtonCommand { get; }

        /// <summary>
        /// Raised by InvokeSearch with the given text plus the current locator and match mode; this
        /// view model runs no full search itself.
        /// </summary>
        public event EventHandler<OrderSearchBarEventArgs> OnSearchExecute;

        public event EventHandler<OrderSearchPreviewInfoViewModel> OnPreviewSelect;

        public event EventHandler OnRefresh;

        /// <summary>
        /// Entry point for typed text. It stores the text in SearchText, whose notification the
        /// handler ignores, then runs the preview directly. Callers cannot await it.
        /// </summary>
        public async void SrcRefresh(string text)
        {
            SearchText = text;
            await PreviewSearchAsync();
        }

        private async Task PreviewSearchAsync()
        {
            // A non-null _queryBase means an earlier preview exists, so that preview's token is
            // cancelled. _cts is assigned before _queryBase, so it is never null here.
            if (_queryBase != null)
            {
                _cts.Cancel();
            }

            _cts = new CancellationTokenSource();
            _queryBase = new AnalyseTool.DataBase.Query.Query(_cts.Token);
            // A single OR group: a row matches when any of the four columns matches SearchText
            // under the current mode, with case ignored. For example, with Contains and the text
            // ab, an ORDER_NUMBER of XAB1 matches even if JOB does not.
            var filters = new QueryFilter[] {
                new QueryFilterGroup
                {
                    UseOr = true,
                    Filters = new QueryFilter[]
                    {
                        new OracleTextMatchQueryFilter
                        {
                            Column = "JOB",
                            SrcText = SearchText,
                            MatchMode = GetMode(),
                            CaseSensitive = false
                        },
                        new OracleTextMatchQueryFilter
                        {
                            Column = "ORDER_NUMBER",
                            SrcText = SearchText,
                            MatchMode = GetMode(),
                            CaseSensitive = false
                        },
                        new OracleTextMatchQueryFilter
                        {
                            Column = "PRODUCT_DEFINITION",
                            SrcText = SearchText,
                            MatchMode = GetMode(),
                            CaseSensitive = false
                        },
                        new OracleTextMatchQueryFilter
                        {
                            Column = "PRODUCT_VERSION",
                            SrcText = SearchText,
                            MatchMode = GetMode(),
                            CaseSensitive = false
                        }
                    }
                }
            };

            // Newest UPDATED first, so the preview shows the most recently updated matches.
            var order = new QueryOrder
            {
                Column = "UPDATED",
                OrderType = QueryOrderType.Desc
            };
            // Pages of six rows with PageIndex 1 keep the preview short.
            var page = new QueryPage
            {
                PageSize = 6,
                PageIndex = 1
            };
            // The token is captured before the await because, by the time the query returns, _cts
            // may belong to a newer call. The stale check must therefore use this call's own
            // token.
            var token = _cts.Token;
            (_, ArrayResult<OrderInfo> results) = await _queryBase.GetOrderInfoPageAsync(filters, page, order, GetLocator());
            // A newer preview cancelled this one while it ran, so its results are stale.
            if (token.IsCancellationRequested) return;
            // The null-conditional steps turn a missing result or value list into null, which
            // falls into the collapse branch below.
            var list = results?.Values?.Select(x => new OrderSearchPreviewInfoViewModel(x)).ToList();
            if (list != null && list.Count > 0)
            {
                PreviewOrders = list;
                PreviewVisibility = Visibility.Visible;
            }
            else
            {
                // PreviewOrders keeps its previous rows here; only the visibility hides them.
                PreviewVisibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Maps the bar's mode to the query's TextMatchMode; any unknown value falls back to
        /// Contains, the same as the field's default.
        /// </summary>
        private TextMatchMode GetMode()
        {
            switch (_mode)
            {
                case OrderSearchBarMode.Equal:
                    return TextMatchMode.Equals;

                case OrderSearchBarMode.StartsWith:
                    return TextMatchMode.StartsWith;

                case OrderSearchBarMode.Contains:
                    return TextMatchMode.Contains;

                case OrderSearchBarMode.EndsWith:
                    return TextMatchMode.EndsWith;

                default:
                    return TextMatchMode.Contains;
            }
        }

        /// <summary>
        /// Maps the locator the same way, but an unknown value becomes QueryLocator.None rather
        /// than a default locator.
        /// </summary>
        private QueryLocator GetLocator()
        {
            switch (_locatorType)
            {
                case OrderSearchBarLocatorType.All:
                    return QueryLocator.All;

                case OrderSearchBarLocatorType.Online:
                    return QueryLocator.Online;

                case OrderSearchBarLocatorType.History:
                    return QueryLocator.History;

                default:
                    return QueryLocator.None;
            }
        }

        /// <summary>
        /// Uses the text passed in, not SearchText, so the caller decides which text is searched.
        /// </summary>
        public void InvokeSearch(string text)
        {
            OnSearchExecute?.Invoke(this, new OrderSearchBarEventArgs(text, GetLocator(), GetMode()));
        }

        /// <summary>
        /// Also called from the SelectedItem handler whenever a preview row is selected.
        /// </summary>
        public void InvokePreviewSelect(OrderSearchPreviewInfoViewModel model)
        {
            OnPreviewSelect?.Invoke(this, model);
        }

        public void InvokeRefresh()
        {
            OnRefresh?.Invoke(this, EventArgs.Empty);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises a notification only when the value actually changes, and reports whether it did;
        /// the properties above assign and notify unconditionally instead.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }

    /// <summary>
    /// Carries one search request: the text plus the locator and match mode as they were when
    /// InvokeSearch ran.
    /// </summary>
    public class OrderSearchBarEventArgs : EventArgs
    {
        public OrderSearchBarEventArgs(string srcText, QueryLocator locator, TextMatchMode matchMode)
        {
            SrcText = srcText;
            Locator = locator;
            MatchMode = matchMode;
        }

        public string SrcText { get; set; }

        public QueryLocator Locator { get; set; }

        public TextMatchMode MatchMode { get; set; }
    }

    /// <summary>
    /// A display-only row for the preview list, with dates and quantities preformatted as strings.
    /// </summary>
    public class OrderSearchPreviewInfoViewModel
    {
        public OrderSearchPreviewInfoViewModel()
        {
        }

        public OrderSearchPreviewInfoViewModel(OrderInfo orderInfo)
        {
            Order = orderInfo.Job;
            OrderId = orderInfo.OrderNumber;
            OrderType = orderInfo.JobType;
            Material = orderInfo.Material;
            MaterialGroup = orderInfo.MaterialGroup;
            MaterialType = orderInfo.MaterialType;
            MaterialVersion = orderInfo.MaterialVersion;
            // Null timestamps stay null. The Terminated string later decides IsTerminated, so it
            // must be set before the brush checks below.
            Created = orderInfo.Created?.ToString("yyyy-MM-dd HH:mm:ss");
            Updated = orderInfo.Updated?.ToString("yyyy-MM-dd HH:mm:ss");
            Terminated = orderInfo.Terminated?.ToString("yyyy-MM-dd HH:mm:ss");
            // An order counts as locked only when LockId has non-blank content other than "0".
            IsLocked = !string.IsNullOrWhiteSpace(orderInfo.LockId) && orderInfo.LockId != "0";
            IsOnline = !orderInfo.IsHistory;
            QtyAll = orderInfo.QtyTotal.ToString();
            // Remaining quantity is total minus (started + received - removed), with missing
            // counts taken as zero. Example: total 100, started 60, received 10 and removed 5 give
            // 100 - 65 = 35, so QtyString reads "100 (35)".
            var left = orderInfo.QtyTotal - ((orderInfo.QtyStarted ?? 0) + (orderInfo.QtyReceived ?? 0) - (orderInfo.QtyRemoved ?? 0));
            // A negative result, such as 120 started out of 100, is shown as 0.
            LeftQty = left >= 0 ? left.ToString() : "0";
            // Each later check overwrites the brush, so precedence is locked, then terminated,
            // then history or online. A locked, terminated history order therefore gets the
            // RedStatus brush.
            if (IsOnline)
            {
                OrderColorBrush = StatusColorHelper.GreenStatus;
            }

            if (!IsOnline)
            {
                OrderColorBrush = StatusColorHelper.YellowStatus;
            }

            if (IsTerminated)
            {
                OrderColorBrush = StatusColorHelper.OrangeStatus;
            }

            if (IsLocked)
            {
                OrderColorBrush = StatusColorHelper.RedStatus;
            }
        }

        public string Order { get; set; }

        public string OrderId { get; set; }

        public string OrderType { get; set; }

        public string Material { get; set; }

        public string MaterialVersion { get; set; }

        public string MaterialType { get; set; }

        public string MaterialGroup { get; set; }

        public string Created { get; set; }

        public string Updated { get; set; }

        public string Terminated { get; set; }

        public string QtyAll { get; set; }

        public string LeftQty { get; set; }

        public string QtyString => $"{QtyAll} ({LeftQty})";

        public bool IsTerminated => !string.IsNullOrEmpty(Terminated);

        public bool IsLocked { get; set; }

        public bool IsOnline { get; set; }

        /// <summary>
        /// Only instances made with the parameterless constructor keep LimeGreen; the other
        /// constructor always assigns one of the status brushes.
        /// </summary>
        public System.Windows.Media.Brush OrderColorBrush { get; set; } = System.Windows.Media.Brushes.LimeGreen;
    }
}
