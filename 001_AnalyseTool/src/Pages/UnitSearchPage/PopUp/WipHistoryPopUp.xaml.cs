/*
 * Lists a unit's WIP history log in a popup grid, one row view model per log entry.
 * WipHistoryPopUp creates WipHistoryPopUpViewModel and, once loaded, calls SearchWipHistoryLog.
 * That method cancels any earlier search, queries the log with a fresh token and refills
 * WipHistoryLogs. Each WipHistoryLogViewModel derives its display from its log: a row-header
 * colour from the fail and loss quantities, an icon from the transaction type, and flags for which
 * orders and unit IDs are present or equal the base unit ID. Row commands take a clicked
 * TextBlock's text, open the unit or order search page on it and close the popup. The filter set
 * and the export command work on the grid as a whole.
 */
using AnalyseTool.Controls;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using AnalyseTool.Pages.OrderSearchPage;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public partial class WipHistoryPopUp : UserControl
    {
        public WipHistoryPopUp(string unitId)
        {
            InitializeComponent();

            DataContext = new WipHistoryPopUpViewModel();
            // The search starts once the control is loaded, on the view model assigned above. Each
            // Loaded event starts a new search.
            Loaded += (_, _) =>
            {
                WipHistoryPopUpViewModel viewModel = (WipHistoryPopUpViewModel)DataContext;
                viewModel.SearchWipHistoryLog(unitId);
            };
        }
    }

    public class WipHistoryPopUpViewModel : AnalyseTool.DataObjects.ViewModelBase
    {
        private bool _isBusy;
        private Query _query;
        private CancellationTokenSource _cts;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public ObservableCollection<WipHistoryLogViewModel> WipHistoryLogs { get; } = new();
        public DataGridFilterSet<WipHistoryLogViewModel> WipHistoryLogFilterSet { get; } = new();
        public ICommand StopSearchButtonCommand { get; }
        public ICommand SubUnitDoubleClickCommand { get; }
        public ICommand ExportToExcelCommand { get; }

        public WipHistoryPopUpViewModel()
        {
            // One filter per grid column key: text filters for the orders, process IDs, steps,
            // descriptions, unit IDs, operator and comment; number filters for the three
            // quantities; and a date filter for Created.
            WipHistoryLogFilterSet.RegisterText("T_TYPE", x => x.Log.TransactionType);
            WipHistoryLogFilterSet.RegisterText("SRC_JOB", x => x.Log.SrcOrder);
            WipHistoryLogFilterSet.RegisterText("SRC_PRC_ID", x => x.Log.SrcProcessId);
            WipHistoryLogFilterSet.RegisterText("SRC_PRC_STEP", x => x.Log.SrcProcessStep);
            WipHistoryLogFilterSet.RegisterText("SRC_PRC_STEP_DESC", x => x.Log.SrcStepDescription);
            WipHistoryLogFilterSet.RegisterText("DST_JOB", x => x.Log.DstOrder);
            WipHistoryLogFilterSet.RegisterText("DST_PRC_ID", x => x.Log.DstProcessId);
            WipHistoryLogFilterSet.RegisterText("DST_PRC_STEP", x => x.Log.DstProcessStep);
            WipHistoryLogFilterSet.RegisterText("DST_PRC_STEP_DESC", x => x.Log.DstStepDescription);
            WipHistoryLogFilterSet.RegisterText("UID_IN", x => x.Log.UnitIdIn);
            WipHistoryLogFilterSet.RegisterText("UID_OUT", x => x.Log.UnitIdOut);
            WipHistoryLogFilterSet.RegisterText("UID_IN_TYPE", x => x.Log.UnitIdInType);
            WipHistoryLogFilterSet.RegisterText("UID_OUT_TYPE", x => x.Log.UnitIdOutType);
            WipHistoryLogFilterSet.RegisterText("OPERATOR", x => x.Log.Operator);
            WipHistoryLogFilterSet.RegisterText("COMMENT", x => x.Log.Comment);
            WipHistoryLogFilterSet.RegisterNumber("QTY", x => x.Log.Qty);
            WipHistoryLogFilterSet.RegisterNumber("QTY_LOSS", x => x.Log.QtyLoss);
            WipHistoryLogFilterSet.RegisterNumber("QTY_FAIL", x => x.Log.QtyFail);
            WipHistoryLogFilterSet.RegisterDateTime("CREATED", x => x.Log.Created);

            // Cancels the token of the running query and closes the popup at once, clearing IsBusy
            // here instead of in the search's finally block.
            StopSearchButtonCommand = new RelayCommand((_) =>
            {
                _cts?.Cancel();
                _query = null;
                IsBusy = false;
                PopUpHelper.ClosePopUp();
            });
            SubUnitDoubleClickCommand = new RelayCommand((_) =>
            {
            });
            // Same export window as the unit ID history popup, but no column options are passed.
            ExportToExcelCommand = new RelayCommand((dg) =>
            {
                if (dg is not DataGrid dataGrid)
                    return;

                InternalPopUpArgs args = new()
                {
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    ExternalModeEnabled = true,
                    IsExternal = true,
                    ExternalWindowButtons = PopUpExternalWindowButtons.All,
                    ExternalWindowHeight = 600,
                    ExternalWindowWidth = 900,
                    Content = new DataGridExportPopUp("WIP_HISTORY_LOG", dataGrid),
                    MinHeight = 600,
                    MinWidth = 600,
                };
                ExternalWindow window = new(args);
                window.ShowDialog();
            });
        }

        /// <summary>
        /// async void, so the Loaded handler starts it without awaiting. Errors are logged under
        /// WipHistoryLog, and finally clears IsBusy on every path, including the early return.
        /// </summary>
        public async void SearchWipHistoryLog(string unitId)
        {
            IsBusy = true;
            try
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                _query = new(_cts.Token);

                ArrayResult<WipHistoryLog> wipHistoryLogs = await _query.GetWipHistoryLog(unitId);
                // The old rows are cleared only after the query returns, so they stay visible
                // while loading, and they stay in place if the query throws. A null result or an
                // empty list leaves the grid empty.
                WipHistoryLogs.Clear();

                if (wipHistoryLogs?.Values == null || wipHistoryLogs.Values.Count <= 0)
                    return;

                foreach (WipHistoryLog wipHistoryLog in wipHistoryLogs.Values)
                    WipHistoryLogs.Add(new(wipHistoryLog));
            }
            catch (Exception ex)
            {
                LogManager.For("App").Error("WipHistoryLog", ex.Message, ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    public class WipHistoryLogViewModel
    {
        public WipHistoryLog Log { get; set; }
        /// <summary>
        /// Fail takes precedence over loss. QtyFail 2 with QtyLoss 5 gives RedStatus, QtyFail 0
        /// with QtyLoss 3 gives RedOrangeStatus, and neither above zero gives Transparent.
        /// </summary>
        public Brush RowHeaderBrush => Log.QtyFail is > 0 
            ? StatusColorHelper.RedStatus
            : Log.QtyLoss is > 0
                ? StatusColorHelper.RedOrangeStatus
                : Brushes.Transparent;

        /// <summary>
        /// Computed once in the constructor, so assigning a new Log later does not update it. The
        /// properties below read Log on every get instead.
        /// </summary>
        public PackIconKind? TransactionIcon { get; }
        public bool HasSrcOrder => !string.IsNullOrWhiteSpace(Log.SrcOrder);
        public bool HasDstOrder => !string.IsNullOrWhiteSpace(Log.DstOrder);
        public bool HasSrcUnitId => !string.IsNullOrWhiteSpace(Log.UnitIdIn);
        /// <summary>
        /// Uses plain string equality, so IDs differing only in case count as different, and two
        /// nulls count as equal.
        /// </summary>
        public bool SrcUnitIdIsBase => Log.UnitIdIn == Log.BaseUnitId;
        public bool HasDstUnitId => !string.IsNullOrWhiteSpace(Log.UnitIdOut);
        public bool DstUnitIdIsBase => Log.UnitIdOut == Log.BaseUnitId;

        public ICommand OrderSearchCommand { get; }
        public ICommand UnitSearchCommand { get; }


        public WipHistoryLogViewModel(WipHistoryLog log)
        {
            Log = log;

            // The parameter must be the clicked TextBlock; its Text becomes the unit ID to search.
            // Anything else is ignored.
            UnitSearchCommand = new RelayCommand((u) =>
            {
                if (u is not TextBlock uTextBlock)
                    return;

                PopUpHelper.ClosePopUp();
                UnitSearchPageHelper.GoToPageAndSearch(uTextBlock.Text);
            });

            OrderSearchCommand = new RelayCommand((o) =>
            {
                if (o is not TextBlock oTextBlock)
                    return;

                // Navigates to OrderInfoPage with this row as sender, the order text as SrcTag and
                // PageIndex 1. Here the popup is closed after navigation, whereas
                // UnitSearchCommand closes it first.
                PagesHost.GoToPage(this, typeof(OrderInfoPage), new OrderPageArgContext()
                {
                    PageIndex = 1,
                    SrcTag = oTextBlock.Text
                });

                PopUpHelper.ClosePopUp();
            });

            // This must come after Log is assigned, because TransactionToIcon reads
            // Log.TransactionType.
            TransactionIcon = TransactionToIcon();
        }

        /// <summary>
        /// Checks whole-string, case-insensitive matches in order and returns the first hit. For
        /// example, "CHECKIN" gives Import, and "process_repeat" gives RepeatVariant.
        /// TransactionType must not be null, since Equals is called on it.
        /// </summary>
        private PackIconKind? TransactionToIcon()
        {
            if (Log.TransactionType.Equals("unit_change", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.SwapHorizontal;

            if (Log.TransactionType.Equals("remove_yield", StringComparison.OrdinalIgnoreCase) ||
                Log.TransactionType.Equals("delete_empty_subsets", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.Close;

            if (Log.TransactionType.Equals("move", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.ArrowUpLeftBold;

            if (Log.TransactionType.Equals("checkin", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.Import;

            if (Log.TransactionType.Equals("checkout", StringComparison.OrdinalIgnoreCase) || 
                Log.TransactionType.Equals("start_checkout", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.Export;

            if (Log.TransactionType.Equals("checkin_checkout", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.CheckboxMarkedOutline;

            if (Log.TransactionType.Equals("checkin_fail", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.MinusBoxOutline;

            if (Log.TransactionType.Equals("checkin_undo", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.UndoVariant;

            // Compound types match only as whole strings, so "checkin_fail;repeat" gets
            // RepeatVariant rather than the checkin_fail icon.
            if (Log.TransactionType.Equals("checkin_fail;repeat", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.RepeatVariant;

            if (Log.TransactionType.Equals("checkin;repeat", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.RepeatVariant;

            if (Log.TransactionType.Equals("process_start", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.ProgressDownload;

            if (Log.TransactionType.Equals("process_end", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.ProgressCheck;

            if (Log.TransactionType.Equals("process_repeat", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.RepeatVariant;

            if (Log.TransactionType.Equals("progress;repeat", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.RepeatVariant;

            if (Log.TransactionType.Equals("progress", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.ProgressHelper;

            if (Log.TransactionType.Equals("dst_subset_split", StringComparison.OrdinalIgnoreCase) ||
                Log.TransactionType.Equals("src_subset_split", StringComparison.OrdinalIgnoreCase))
                return PackIconKind.CallSplit;

            // Any unlisted transaction type, including an empty string, falls through to this
            // icon.
            return PackIconKind.TagOutline;
        }
    }
}
