/*
 * Backs a popup that lists the carriers found for a unit and the sub-units of the selected
 * carrier. InitContent fills Carriers and selects the first one. The view model's own
 * PropertyChanged handler reacts to that selection: it clears SubUnits and then either marks a
 * temporary carrier through TemporaryView or starts SearchSubUnits. Both loads share _cts and
 * _query, and each new load cancels the previous token source before replacing it. The stop
 * command cancels whatever is running, and IsBusy is raised when a load starts and cleared by the
 * finally blocks.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using AnalyseTool.ViewModels;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class CarrierPopUpViewModel : ViewModelBase
    {
        public ObservableCollection<CarrierSubUnitViewModel> SubUnits { get; } = new();

        /// <summary>
        /// Column filters for the sub-unit grid, keyed by the names registered in the constructor.
        /// The date columns filter on the DateTime values, not on the formatted text.
        /// </summary>
        public DataGridFilterSet<CarrierSubUnitViewModel> CarrierSubUnitsFilterSet { get; } = new();
        
        public ObservableCollection<CarrierInfoViewModel>? Carriers { get; } = new();

        private CarrierInfoViewModel _selectedCarrier;

        public CarrierInfoViewModel SelectedCarrier
        {
            get { return _selectedCarrier; }
            set
            {
                _selectedCarrier = value;
                OnPropertyChanged(nameof(SelectedCarrier));
            }
        }

        /// <summary>
        /// True while the selected carrier is temporary and its sub-units have not been requested.
        /// The selection handler sets it and the temporary load command clears it.
        /// </summary>
        private bool _temporaryView;

        public bool TemporaryView
        {
            get { return _temporaryView; }
            set
            {
                _temporaryView = value;

                OnPropertyChanged(nameof(TemporaryView));
            }
        }
        
        public ICommand TemporaryLoadButtonCommand { get; } 
       
        public ICommand StopSearchButtonCommand { get; } 
        
        public ICommand SubUnitDoubleClickCommand { get; }
        
        public ICommand? ExportToExcelCommand { get; }
        
        private bool _isBusy;
        
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Receives the UnitId of a double-clicked sub-unit; while it is null, double-clicks do
        /// nothing.
        /// </summary>
        public Action<string> SelectedUnitAction { get; set; }

        private Query? _query;

        /// <summary>
        /// Token source of the newest load. Each InitContent and SearchSubUnits call replaces it
        /// after cancelling the previous one, and the stop command cancels it.
        /// </summary>
        private CancellationTokenSource _cts;

        public CarrierPopUpViewModel()
        {
            CarrierSubUnitsFilterSet.RegisterText("POSITION", x => x.Position);

            // POSITION compares naturally, so position 2 sorts before 10 instead of after it as
            // plain text ordering would put it.
            CarrierSubUnitsFilterSet.EnableNaturalSort("POSITION");

            CarrierSubUnitsFilterSet.RegisterText("ID", x => x.UnitId);

            CarrierSubUnitsFilterSet.RegisterText("TYPE", x => x.UnitIdType);

            CarrierSubUnitsFilterSet.RegisterDateTime("CREATED", x => x.CreatedDate);

            CarrierSubUnitsFilterSet.RegisterDateTime("DELETED", x => x.DeletedOnDate);

            // Loads the sub-units of a temporary carrier on request, since selecting one only sets
            // TemporaryView. With no selected carrier the command does nothing.
            TemporaryLoadButtonCommand = new RelayCommand(_ =>
                                                          {
                                                              if (SelectedCarrier != null)
                                                              {
                                                                  SubUnits.Clear();
                                                                  TemporaryView = false;
                                                                  SearchSubUnits(SelectedCarrier.CarrierId,
                                                                                 SelectedCarrier.CarrierIdType);
                                                              }
                                                          });

            // Signals cancellation through the current token and clears IsBusy immediately. If no
            // carrier has been loaded, for example when stopped during InitContent, the popup is
            // closed.
            StopSearchButtonCommand = new RelayCommand(_ =>
                                                       {
                                                           _cts?.Cancel();
                                                           _query = null;
                                                           IsBusy = false;

                                                           if (Carriers is { Count: <= 0 })
                                                           {
                                                               PopUpHelper.ClosePopUp();
                                                           }
                                                       });

            // The command parameter must be a sub-unit row; any other argument is ignored.
            SubUnitDoubleClickCommand = new RelayCommand(arg =>
                                                       {
                                                           if (arg is CarrierSubUnitViewModel subUnitViewModel)
                                                           {
                                                               SelectedUnitAction?.Invoke(subUnitViewModel.UnitId);
                                                           }
                                                       });

            // Runs on every SelectedCarrier assignment, including the one made by InitContent, so
            // selecting a carrier is enough to start a sub-unit load. SubUnits is cleared first,
            // which drops the previous carrier's rows.
            PropertyChanged += (o, e) =>
                               {
                                   if (e.PropertyName == nameof(SelectedCarrier))
                                   {
                                       SubUnits.Clear();

                                       var carrier = SelectedCarrier;

                                       if (carrier != null)
                                       {
                                           if (SelectedCarrier.IsTemporary)
                                           {
                                               TemporaryView = true;
                                           }
                                           else
                                           {
                                               TemporaryView = false;

                                               SearchSubUnits(carrier.CarrierId, carrier.CarrierIdType);
                                           }
                                       }
                                   }
                               };

            
            // Expects the DataGrid itself as the command parameter. It opens that grid's export
            // popup in a modal 900 by 600 window, and ShowDialog blocks until the window closes.
            ExportToExcelCommand = new RelayCommand(dg =>
                                                    {
                                                        if (dg is not DataGrid dataGrid)
                                                            return;

                                                        var subUnitsPopUp = new DataGridExportPopUp("EVA_TEST_STEPS", dataGrid);

                                                        var externalWindow =
                                                            new ExternalWindow(new InternalPopUpArgs()
                                                                               {
                                                                                   VerticalContentAlignment
                                                                                       = VerticalAlignment.Stretch,
                                                                                   HorizontalContentAlignment
                                                                                       = HorizontalAlignment.Stretch,

                                                                                   ExternalModeEnabled = true,
                                                                                   IsExternal = true,
                                                                                   ExternalWindowButtons
                                                                                       = PopUpExternalWindowButtons.All,
                                                                                   ExternalWindowHeight = 600,
                                                                                   ExternalWindowWidth = 900,
                                                                                   MinHeight = 600,
                                                                                   MinWidth = 600,
                                                                                   Content = subUnitsPopUp,
                                                                               });

                                                        externalWindow.ShowDialog();
                                                    });
        }

        /// <summary>
        /// Async void, so callers cannot await it; exceptions from the query are caught and logged
        /// here instead of being thrown.
        /// </summary>
        public async void InitContent(string unitId)
        {
            IsBusy = true;

            try
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                _query = new Query(_cts.Token);

                var carriers = await new Query(_cts.Token).GetCarriersInfo(unitId);

                // A null or empty result adds no carriers. With no earlier entries,
                // SelectedCarrier becomes null below and the else branch in finally clears IsBusy.
                if (carriers?.Values is { Count: > 0 })
                {
                    foreach (var carrier in carriers.Values)
                    {
                        Carriers.Add(new CarrierInfoViewModel(carrier));
                    }
                }
                
                // This assignment runs the selection handler synchronously. For a non-temporary
                // carrier, that handler starts SearchSubUnits, which replaces _cts before
                // InitContent returns.
                SelectedCarrier = Carriers?.FirstOrDefault();
            }
            catch (Exception e)
            {
                // Logged to the App log under the CarrierInfo category; the finally block still
                // settles IsBusy.
                LogManager.For("App").Error("CarrierInfo", e.Message, e);
            }
            finally
            {
                // IsBusy is cleared here when the first carrier is temporary or there is no
                // carrier at all; otherwise the sub-unit load started by the selection clears it.
                if (Carriers?.Count > 0)
                {
                    // csak temporary-nál van busy, a többi esetnél belépéskor van SelectedCarrier setelés, ami az egészet végigsöpri
                    if (SelectedCarrier is { IsTemporary: true })
                    {
                        IsBusy = false;
                    }
                }
                else
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// IsBusy is cleared in finally, even after a null result or an error, unless a newer load
        /// has replaced this one's token source and is still running.
        /// </summary>
        private async void SearchSubUnits(string carrierId, string carrierIdType)
        {
            // Holds the token source created by this call so that finally can compare it with
            // _cts. It remains null if the try block fails before assigning it.
            IsBusy = true;
            CancellationTokenSource cts = null;

            try
            {
                SubUnits.Clear();
                
                // Signals cancellation to any earlier carrier or sub-unit query that is still
                // awaiting.
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                cts = _cts;
                _query = new Query(_cts.Token);

                ArrayResult<CarrierSubUnitInfo> subUnits  = await _query.GetCarrierSubUnitsInfo(carrierId, carrierIdType);

                // A null result returns early; finally still runs and clears IsBusy if this is
                // still the newest load.
                if (subUnits?.Values == null)
                    return;

                foreach (var item in subUnits?.Values)
                {
                    // Each item becomes a row view model that formats its own dates and derives
                    // its deleted flag.
                    SubUnits.Add(new CarrierSubUnitViewModel(item));
                }
            }
            catch (Exception e)
            {
                LogManager.For("App").Error("CarrierInfo", e.Message, e);
            }
            finally
            {
                if (cts == _cts)
                    IsBusy = false;
            }
        }
    }
}
