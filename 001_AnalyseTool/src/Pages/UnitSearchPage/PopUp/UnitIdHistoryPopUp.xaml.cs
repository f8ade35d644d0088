/*
 * Shows, in a popup grid, the unit ID change records returned for a unit by GetAfterAllUnitId and
 * GetBeforeAllUnitId. UnitIdHistoryPopUp creates its view model and, once loaded, calls
 * InitSearch. InitSearch awaits both queries one after the other and appends the rows to
 * UnitIdChanges, tagging each with IsAfterId. The filter set maps grid column keys to fields of a
 * row. Double-clicking a row opens the unit search page on one of its IDs, the stop command
 * cancels the query and closes the popup, and the export command opens the grid in a separate
 * export window.
 */
using AnalyseTool.Controls;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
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
    public partial class UnitIdHistoryPopUp : UserControl
    {
        public UnitIdHistoryPopUp(string unitId)
        {
            InitializeComponent();

            DataContext = new UnitIdHistoryPopUpViewModel();
            // The search starts on Loaded rather than in the constructor, using the DataContext
            // set just above. Each Loaded event calls InitSearch again.
            Loaded += (_, _) =>
            {
                UnitIdHistoryPopUpViewModel viewModel = (UnitIdHistoryPopUpViewModel)DataContext;
                viewModel.InitSearch(unitId);
            };
        }
    }

    public class UnitIdHistoryPopUpViewModel : AnalyseTool.DataObjects.ViewModelBase
    {
        private bool _isBusy;
        private CancellationTokenSource _cts;
        private Query _query;
        public ObservableCollection<UnitIdHistoryItemViewModel> UnitIdChanges { get; } = new();
        public DataGridFilterSet<UnitIdHistoryItemViewModel> UnitIdHistoryFilterSet { get; } = new();
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        public ICommand StopSearchButtonCommand { get; }
        public ICommand ExportToExcelCommand { get; }
        public ICommand RowDoubleClickCommand { get; }

        public UnitIdHistoryPopUpViewModel()
        {
            // Each column key is paired with a selector that reads the value to filter on from a
            // row: text filters for the four ID fields and a date filter for Created.
            UnitIdHistoryFilterSet.RegisterText("IN_UID", x => x.ChangeInfo.InUnitId);
            UnitIdHistoryFilterSet.RegisterText("IN_UID_TYPE", x => x.ChangeInfo.InUnitIdType);
            UnitIdHistoryFilterSet.RegisterText("OUT_UID", x => x.ChangeInfo.OutUnitId);
            UnitIdHistoryFilterSet.RegisterText("OUT_UID_TYPE", x => x.ChangeInfo.OutUnitIdType);
            UnitIdHistoryFilterSet.RegisterDateTime("CREATED", x => x.ChangeInfo.Created);

            // Cancels the running query's token and closes the popup immediately. IsBusy is
            // cleared here instead of waiting for InitSearch's finally block.
            StopSearchButtonCommand = new RelayCommand((_) =>
            {
                _cts?.Cancel();
                _query = null;
                IsBusy = false;
                PopUpHelper.ClosePopUp();
            });

            RowDoubleClickCommand = new RelayCommand((row) =>
            {
                // The parameter must be a row item; anything else, including null, is ignored.
                if (row is not UnitIdHistoryItemViewModel item)
                    return;

                // Rows from the after query open their OutUnitId, and rows from the before query
                // open their InUnitId.
                UnitSearchPageHelper.GoToPageAndSearch(item.IsAfterId ? item.ChangeInfo.OutUnitId : item.ChangeInfo.InUnitId);
                PopUpHelper.ClosePopUp();
            });

            ExportToExcelCommand = new RelayCommand((dg) =>
            {
                if (dg is not DataGrid dataGrid)
                    return;

                // The export opens as a modal 900x600 external window. Options for column indexes
                // 0 and 3 mark those two grid columns as neither exported nor viewable.
                InternalPopUpArgs args = new()
                {
                    VerticalContentAlignment = VerticalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    ExternalModeEnabled = true,
                    IsExternal = true,
                    ExternalWindowButtons = PopUpExternalWindowButtons.All,
                    ExternalWindowHeight = 600,
                    ExternalWindowWidth = 900,
                    Content = new DataGridExportPopUp("UNIT_ID_CHANGE_LOG", dataGrid, new ExportColumnOption[]
                    {
                        new(0)
                        {
                            ExportEnabled = false,
                            Viewable = false
                        },
                        new(3)
                        {
                            ExportEnabled = false,
                            Viewable = false
                        },
                    }),
                    MinHeight = 600,
                    MinWidth = 600,
                };
                ExternalWindow window = new(args);
                window.ShowDialog();
            });
        }

        /// <summary>
        /// Any earlier search is cancelled first, so only the newest Query holds a live token.
        /// </summary>
        public async void InitSearch(string unitId)
        {
            IsBusy = true;

            try
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                _query = new(_cts.Token);

                // Rows are added only after both awaits return, so if either query throws, nothing
                // is added and the error goes to the App log.
                ArrayResult<UnitIdChangeInfo> beforeIds = await _query.GetBeforeAllUnitId(unitId);
                ArrayResult<UnitIdChangeInfo> afterIds = await _query.GetAfterAllUnitId(unitId);

                // After rows go in first with true, then before rows with false. The tag decides
                // which ID a double-click opens.
                foreach (UnitIdChangeInfo item in afterIds.Values)
                    UnitIdChanges.Add(new(true, item));

                foreach (UnitIdChangeInfo item in beforeIds.Values)
                    UnitIdChanges.Add(new(false, item));
            }
            catch (Exception ex)
            {
                LogManager.For("App").Error("UnitIdHistory", ex.Message, ex);
            }
            finally
            {
                IsBusy = false;
            }
        }
    }

    /// <summary>
    /// Pairs one change record with a flag telling which of the two queries returned it.
    /// </summary>
    public class UnitIdHistoryItemViewModel
    {
        public UnitIdHistoryItemViewModel(bool isAfterId, UnitIdChangeInfo changeInfo)
        {
            ChangeInfo = changeInfo;
            IsAfterId = isAfterId;
        }

        public UnitIdChangeInfo ChangeInfo { get; set; }
        public bool IsAfterId { get; set; }
    }
}
