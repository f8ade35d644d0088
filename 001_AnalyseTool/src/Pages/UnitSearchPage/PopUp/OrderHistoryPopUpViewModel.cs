/*
 * Searches the order history of one unit and lists it in a filterable grid. SearchOrderHistory
 * cancels any earlier search, runs GetOrderUnitHistory under a fresh token and replaces
 * OrderHistory with one row view model per result. A double-clicked row opens the order info page
 * for that row's job and closes the pop-up. The Stop command cancels the running search and closes
 * the pop-up. The export command opens a modal export window for a given DataGrid.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using CodingSeb.Localization;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using AnalyseTool.Pages.OrderSearchPage;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class OrderHistoryPopUpViewModel : ViewModelBase
    {
        private bool _isBusy;
        private Query _query;
        /// <summary>
        /// Token source of the newest search. SearchOrderHistory compares it with its own local
        /// source to tell whether it is still the latest search.
        /// </summary>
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

        public DataGridFilterSet<OrderUnitHistoryViewModel> OrderHistoryFilterSet { get; } = [];
        public ObservableCollection<OrderUnitHistoryViewModel> OrderHistory { get; } = [];
        public ICommand RowDoubleClickCommand { get; }
        public ICommand ExportToExcelCommand { get; }
        public ICommand StopSearchButtonCommand { get; }

        public OrderHistoryPopUpViewModel()
        {
            // Each key is bound to a selector on the row's Model. The Text, Number and DateTime
            // registrations choose which kind of filter the key gets.
            OrderHistoryFilterSet.RegisterText("JOB", x => x.Model.Job);
            OrderHistoryFilterSet.RegisterText("TYPE", x => x.Model.IdType);
            OrderHistoryFilterSet.RegisterText("MATERIAL", x => x.Model.Material);
            OrderHistoryFilterSet.RegisterText("STATION_GROUP", x => x.Model.StationGroup);
            OrderHistoryFilterSet.RegisterText("STATION", x => x.Model.Station);
            OrderHistoryFilterSet.RegisterText("STATION_NAME", x => x.Model.StationName);
            OrderHistoryFilterSet.RegisterNumber("CHECKIN", x => x.Model.CheckIn);
            OrderHistoryFilterSet.RegisterNumber("PASS", x => x.Model.Pass);
            OrderHistoryFilterSet.RegisterNumber("FAIL", x => x.Model.Fail);
            OrderHistoryFilterSet.RegisterNumber("SCRAP", x => x.Model.Scrap);
            OrderHistoryFilterSet.RegisterDateTime("CREATED", x => x.Model.Created);
            OrderHistoryFilterSet.RegisterDateTime("UPDATED", x => x.Model.Updated);
            OrderHistoryFilterSet.RegisterDateTime("TERMINATED", x => x.Model.Terminated);
            OrderHistoryFilterSet.RegisterText("LOCK", x => x.Model.LockComment);

            // Ignores parameters that are not a row view model. Otherwise it navigates to
            // OrderInfoPage with PageIndex 1 and the row's job as SrcTag, then closes this pop-up.
            RowDoubleClickCommand = new RelayCommand(src =>
            {
                if (src is not OrderUnitHistoryViewModel ctx) return;
                PagesHost.GoToPage(this, typeof(OrderInfoPage), new OrderPageArgContext
                {
                    PageIndex = 1,
                    SrcTag = ctx.Model.Job
                });
                PopUpHelper.ClosePopUp();
            });

            ExportToExcelCommand = new RelayCommand(dg =>
            {
                if (dg is not DataGrid grid) return;
                // Only column 0 gets an ExportColumnOption. Its header comes from Loc.Tr, which
                // falls back to the given text when the key has no translation.
                var columOption = new ExportColumnOption[]
                {
                    new(0, Loc.Tr("Pages.OrderSearch.List.SearchOrdersGrid.Status", "Státusz"), null, true)
                };
                var exportWindowPopUp = new DataGridExportPopUp("ORDER_UNIT_HISTORY", grid, columOption);
                var exportPopUp = new InternalPopUpArgs
                {
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    ExternalModeEnabled = true,
                    IsExternal = true,
                    ExternalWindowButtons = PopUpExternalWindowButtons.All,
                    ExternalWindowHeight = 600,
                    ExternalWindowWidth = 900,
                    MinHeight = 600,
                    MinWidth = 600,
                    Content = exportWindowPopUp,
                    Title = "Export"
                };
                var externalWindow = new ExternalWindow(exportPopUp);
                externalWindow.ShowDialog();
            });

            // Does not replace _cts, so the cancelled search still finds itself newest. Its
            // finally then clears IsBusy again, and its catch stays silent because its token was
            // cancelled.
            StopSearchButtonCommand = new RelayCommand(_ =>
            {
                _cts?.Cancel();
                _query = null;
                IsBusy = false;
                PopUpHelper.ClosePopUp();
            });
        }

        /// <summary>
        /// This is async void, so every failure is handled here. A failed or null result is logged
        /// and the pop-up closes; a search cancelled by Stop or by a newer search is not.
        /// </summary>
        public async void SearchOrderHistory(string unitId)
        {
            IsBusy = true;
            // Created before the try, so the catch and finally can still check this search's own
            // source after _cts has moved on to a newer search.
            var cts = new CancellationTokenSource();
            try
            {
                // If the older search then fails, its catch finds its own token cancelled and
                // neither logs nor closes the pop-up.
                _cts?.Cancel();
                _cts = cts;
                _query = new Query(_cts.Token);

                var pList = await _query.GetOrderUnitHistory(unitId);

                // The rows of an earlier search are replaced, not added to.
                OrderHistory.Clear();
                foreach (var item in pList.Values)
                {
                    OrderHistory.Add(new(item));
                }
            }
            catch (Exception e)
            {
                // Checks the local cts rather than _cts, because _cts may already belong to a
                // newer search.
                if (!cts.IsCancellationRequested)
                {
                    LogManager.For("App").Error("OrderHistory", e.Message, e);
                    PopUpHelper.ClosePopUp();
                }
            }
            finally
            {
                // A newer search still running keeps the busy overlay.
                if (_cts == cts) IsBusy = false;
            }
        }
    }
}
