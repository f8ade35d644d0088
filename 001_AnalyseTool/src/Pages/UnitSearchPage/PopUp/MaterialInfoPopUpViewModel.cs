/*
 * Loads and shows the material details of one order in a pop-up. LoadData fetches the order, its
 * WIP and SAP material info, its ingredient materials and the installations of its material, and
 * fills the bound properties and collections. After that first load, a change of
 * SelectedIngredientIndex or SelectedInstallationIndex reloads the matching grid through the
 * PropertyChanged handler set up in the constructor, using the order id kept in _job and the
 * material in WipMaterialInfo. LoadData and the ingredient reloads share _cts and _query, while
 * the installation reloads use _installationCts. The Stop command cancels both token sources and
 * closes the pop-up, and the export command opens a modal export window for a DataGrid.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using AnalyseTool.PopUps;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    /// <summary>
    /// Exposes two filterable grids, ingredients and installations. Each grid has a selector index,
    /// and a change of that index replaces the grid's rows with the result of a different query.
    /// </summary>
    public class MaterialInfoPopUpViewModel : ViewModelBase
    {
        private WipMaterialInfo _wipMaterialInfo;
        private SapMaterialInfo _sapMaterialInfo;
        private bool _isBusy;
        /// <summary>
        /// Query of the latest LoadData or ingredient reload. The installation reloads build their
        /// own Query inline and never store it here.
        /// </summary>
        private Query _query;
        /// <summary>
        /// Cancelled and replaced at the start of LoadData and of each ingredient reload, and
        /// cancelled by Stop.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// The installation reloads have their own token source, so they cancel only each other
        /// and not an ingredient reload.
        /// </summary>
        private CancellationTokenSource _installationCts;
        /// <summary>
        /// Both indices start at 0 without raising PropertyChanged. The first grid contents
        /// therefore come from LoadData, which calls the same query methods as the index-0 cases.
        /// </summary>
        private int? _selectedIngredientIndex = 0;
        private int? _selectedInstallationIndex = 0;
        /// <summary>
        /// Order id saved by LoadData. The ingredient reloads query with it, so they depend on
        /// LoadData having run first.
        /// </summary>
        private string _job;

        public ICommand ExportToExcelCommand { get; }
        public ICommand StopSearchButtonCommand { get; }

        public WipMaterialInfo WipMaterialInfo
        {
            get => _wipMaterialInfo;
            set
            {
                _wipMaterialInfo = value;
                OnPropertyChanged(nameof(WipMaterialInfo));
            }
        }
        public SapMaterialInfo SapMaterialInfo
        {
            get => _sapMaterialInfo;
            set
            {
                _sapMaterialInfo = value;
                OnPropertyChanged(nameof(SapMaterialInfo));
            }
        }
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        /// <summary>
        /// Rows are added one at a time, so a bound grid updates through the ObservableCollection
        /// notifications. The filter set next to each collection gets text filters on Material,
        /// PartName and PartType in the constructor.
        /// </summary>
        public ObservableCollection<MaterialInfoBase> IngredientMaterials { get; } = [];
        public DataGridFilterSet<MaterialInfoBase> IngredientMaterialsFilterSet { get; } = [];

        /// <summary>
        /// The setter raises PropertyChanged even when the value is unchanged. Once _firstLock is
        /// false, assigning the same index again starts another reload.
        /// </summary>
        public int? SelectedIngredientIndex
        {
            get => _selectedIngredientIndex;
            set
            {
                _selectedIngredientIndex = value;
                OnPropertyChanged(nameof(SelectedIngredientIndex));
            }
        }

        public ObservableCollection<MaterialInfoBase> InstallationMaterials { get; } = [];
        public DataGridFilterSet<MaterialInfoBase> InstallationMaterialsFilterSet { get; } = [];

        public int? SelectedInstallationIndex
        {
            get => _selectedInstallationIndex;
            set
            {
                _selectedInstallationIndex = value;
                OnPropertyChanged(nameof(SelectedInstallationIndex));
            }
        }

        /// <summary>
        /// Stays true until LoadData finishes, whether it succeeds or fails. While it is true, the
        /// handler ignores index changes, so no reload can start before _job and WipMaterialInfo
        /// are set.
        /// </summary>
        private bool _firstLock = true;

        public MaterialInfoPopUpViewModel()
        {
            IngredientMaterialsFilterSet.RegisterText("MATERIAL", x => x.Material);
            IngredientMaterialsFilterSet.RegisterText("DESC", x => x.PartName);
            IngredientMaterialsFilterSet.RegisterText("TYPE", x => x.PartType);

            InstallationMaterialsFilterSet.RegisterText("MATERIAL", x => x.Material);
            InstallationMaterialsFilterSet.RegisterText("DESC", x => x.PartName);
            InstallationMaterialsFilterSet.RegisterText("TYPE", x => x.PartType);

            // Does nothing unless the command parameter is a DataGrid. Otherwise it shows that
            // grid in a DataGridExportPopUp inside a resizable external window that opens at 900
            // by 600.
            ExportToExcelCommand = new RelayCommand(dg =>
            {
                if (dg is not System.Windows.Controls.DataGrid grid) return;
                var exportWindowPopUp = new DataGridExportPopUp("MATERIAL_INFO", grid);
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
                // ShowDialog blocks until the export window is closed.
                externalWindow.ShowDialog();
            });

            // Cancels both the ingredient and the installation token sources, drops the current
            // query, clears the busy flag and closes the pop-up.
            StopSearchButtonCommand = new RelayCommand(_ =>
            {
                _cts?.Cancel();
                _installationCts?.Cancel();
                _query = null;
                IsBusy = false;
                PopUpHelper.ClosePopUp();
            });

            // The handler is an async void lambda, so each load catches its own exceptions. The
            // filter and collection clears run before the try blocks, so the grid empties at once,
            // before any await.
            PropertyChanged += async (o, s) =>
            {
                switch (s.PropertyName)
                {
                    case "SelectedIngredientIndex" when !_firstLock:
                        IngredientMaterialsFilterSet.ClearAllFilters(true);
                        IngredientMaterials.Clear();
                        // Only 0 and 1 load anything. With null or any other index, the grid stays
                        // empty after the clears above.
                        switch (SelectedIngredientIndex)
                        {
                            case 0:
                                try
                                {
                                    // The ingredient loads and LoadData share one token source, so
                                    // this cancels the token handed to whichever of them ran last.
                                    _cts?.Cancel();
                                    _cts = new CancellationTokenSource();
                                    _query = new Query(_cts.Token);

                                    // The null-conditional Values and the Count pattern leave the
                                    // grid empty when the result is null or has no items.
                                    var result = (await _query.GetOrderAllIntegrations(_job))?.Values;
                                    if (result is { Count: > 0 })
                                    {
                                        foreach (var item in result)
                                        {
                                            // The target-typed new builds a MaterialInfoBase from
                                            // each query item. Installation items further down are
                                            // added as returned, without this step.
                                            IngredientMaterials.Add(new(item));
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogManager.For("App").Error("MaterialInfo", e.Message, e);
                                }
                                break;
                            case 1:
                                try
                                {
                                    _cts?.Cancel();
                                    _cts = new CancellationTokenSource();
                                    _query = new Query(_cts.Token);

                                    // Values is read without a null check here, so a null flow
                                    // result throws. The catch below logs that exception and
                                    // leaves the grid empty.
                                    var steps = (await _query.GetOrderOperationFlow(_job)).Values;

                                    // The equipment of every operation step goes to the BOM query
                                    // in one array. If the step list is null, equipments is null
                                    // too.
                                    var equipments = steps?.Select(x => x.Equipment).ToArray();

                                    // Reads WipMaterialInfo.Material, so WipMaterialInfo must be
                                    // set by LoadData. If it is null, the exception is logged by
                                    // the catch below.
                                    var result = (await _query.GetOrderBomIntegrations(WipMaterialInfo.Material, equipments))?.Values;
                                    if (result is { Count: > 0 })
                                    {
                                        foreach (var item in result)
                                        {
                                            IngredientMaterials.Add(new(item));
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogManager.For("App").Error("MaterialInfo", e.Message, e);
                                }
                                break;
                        }
                        break;
                    case "SelectedInstallationIndex" when !_firstLock:
                        {
                            InstallationMaterialsFilterSet.ClearAllFilters(true);
                            InstallationMaterials.Clear();
                            switch (SelectedInstallationIndex)
                            {
                                case 0:
                                    try
                                    {
                                        _installationCts?.Cancel();
                                        _installationCts = new CancellationTokenSource();

                                        // This Query is not kept in _query, so Stop reaches it
                                        // only through _installationCts.
                                        var result = (await new Query(_installationCts.Token).GetMaterialInstallations(WipMaterialInfo.Material))?.Values;
                                        if (result is { Count: > 0 })
                                        {
                                            foreach (var item in result)
                                            {
                                                InstallationMaterials.Add(item);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        LogManager.For("App").Error("MaterialInfo", e.Message, e);
                                    }
                                    break;
                                case 1:
                                    try
                                    {
                                        _installationCts?.Cancel();
                                        _installationCts = new CancellationTokenSource();

                                        // Same load as case 0, except that
                                        // GetMaterialInstallations gets true as its second
                                        // argument.
                                        var result = (await new Query(_installationCts.Token).GetMaterialInstallations(WipMaterialInfo.Material, true))?.Values;
                                        if (result is { Count: > 0 })
                                        {
                                            foreach (var item in result)
                                            {
                                                InstallationMaterials.Add(item);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        LogManager.For("App").Error("MaterialInfo", e.Message, e);
                                    }
                                    break;
                            }
                            break;
                        }
                }
            };
        }

        /// <summary>
        /// Runs as async void, so all failures are handled inside. The order comes first because
        /// its Material feeds the SAP and installation queries. Any exception, including one from a
        /// null order, is logged and closes the pop-up.
        /// </summary>
        public async void LoadData(string orderId)
        {
            IsBusy = true;
            // Stored before the first await, so any ingredient reload that runs after this load
            // uses this order.
            _job = orderId;
            try
            {
                _cts?.Cancel();
                _cts = new CancellationTokenSource();
                _query = new Query(_cts.Token);

                var order = await _query.GetOrderInfo(orderId);

                var wmiRaw = await _query.GetWipMaterialInfo(orderId);
                var smiRaw = await _query.GetSapMaterialInfo(order.Material);

                // Both infos are assigned only after both fetches succeed. A failure in either
                // fetch leaves the previous values in place.
                WipMaterialInfo = wmiRaw;
                SapMaterialInfo = smiRaw;

                var ingredients = (await _query.GetOrderAllIntegrations(orderId))?.Values;
                // A repeated LoadData (Loaded fires again) replaces the rows instead of adding to them.
                IngredientMaterials.Clear();

                if (ingredients is { Count: > 0 })
                {
                    foreach (var item in ingredients)
                    {
                        IngredientMaterials.Add(new(item));
                    }
                }

                var installations = (await _query.GetMaterialInstallations(order.Material))?.Values;
                InstallationMaterials.Clear();

                if (installations is { Count: > 0 })
                {
                    foreach (var item in installations)
                    {
                        InstallationMaterials.Add(item);
                    }
                }
            }
            catch (Exception e)
            {
                // A failed load closes the pop-up instead of showing partial data. Rows added
                // before the failure are left in the collections.
                LogManager.For("App").Error("MaterialInfo", e.Message, e);
                PopUpHelper.ClosePopUp();
            }
            finally
            {
                // Cleared even after a failure, so later index changes do reload.
                _firstLock = false;
                IsBusy = false;
            }
        }
    }
}
