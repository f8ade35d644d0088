/*
 * Backs the order details view: it loads an order's info and operation flow into a details model,
 * then fills an integrations grid from one of two queries chosen by SelectedIntegrationType.
 * InitDataAsync is the entry point and skips work when the same order is already shown, while
 * RefreshDataAsync forces a reload by forgetting the remembered order. Loading a new order or
 * changing the integration type runs IntegrationsChanged, which reads the current Model, so Model
 * must be set first. A counter shared by overlapping reloads decides which result is kept, and the
 * constructor wires the grid's column filters and an export command.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.Logging;
using CodingSeb.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using AnalyseTool.Services;
using Application = System.Windows.Application;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    public class OrderDetailsPageViewModel : DataObjects.ViewModelBase
    {
        private OrderDetailsDataModel model;
        private bool isLoading;
        private List<OrderIntegrationViewModel> integrations;
        /// <summary>
        /// 0 selects all integrations of the order and 1 selects BOM integrations by material and
        /// work centers; any other value leaves the list unchanged when IntegrationsChanged runs.
        /// </summary>
        private int selectedIntegrationType;

        public OrderDetailsDataModel Model
        {
            get => model;
            set
            {
                model = value;
                OnPropertyChanged(nameof(Model));
            }
        }

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public List<OrderIntegrationViewModel> Integrations
        {
            get => integrations;
            set
            {
                integrations = value;
                OnPropertyChanged(nameof(Integrations));
            }
        }

        public int SelectedIntegrationType
        {
            get => selectedIntegrationType;
            set
            {
                // The equality check stops a repeated assignment of the same type from starting
                // another query; a real change always triggers a reload through
                // IntegrationsChanged.
                if (selectedIntegrationType == value) return;
                selectedIntegrationType = value;
                OnPropertyChanged(nameof(SelectedIntegrationType));
                IntegrationsChanged();
            }
        }

        public ICommand ExportIntegrationsButtonCommand { get; }

        public DataGridFilterSet<OrderIntegrationViewModel> IntegrationGridFilterSet { get; } = new();

        public OrderDetailsPageViewModel()
        {
            // Each key binds a grid column filter to the row property it matches; QTY is filtered
            // as text like the others.
            IntegrationGridFilterSet.RegisterText("ID", x => x.Step);
            IntegrationGridFilterSet.RegisterText("MATERIAL", x => x.Material);
            IntegrationGridFilterSet.RegisterText("TYPE", x => x.MaterialType);
            IntegrationGridFilterSet.RegisterText("DESCRIPTION", x => x.MaterialName);
            IntegrationGridFilterSet.RegisterText("GROUP", x => x.MaterialGroup);
            IntegrationGridFilterSet.RegisterText("QTY", x => x.Qty);

            ExportIntegrationsButtonCommand = new RelayCommand(dg =>
            {
                // The command parameter must be the grid to export; any other value makes the
                // command do nothing.
                if (dg is not DataGrid grid) return;

                var cols = new[]
                {
                    new PopUps.ExportColumnOption(0, Loc.Tr("Pages.OrderSearch.Info.IntegrationsGrid.Sequence", "Sorrend"))
                };
                // ContentFactory below builds a separate popup from the same key, grid and column
                // list, so both produce the same export view.
                var content = new PopUps.DataGridExportPopUp("ORDER_INFO_INTEGRATIONS", grid, cols);

                Services.PopUpHelper.ShowPopUp(new PopUps.InternalPopUpArgs
                {
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    ExternalWindowButtons = PopUps.PopUpExternalWindowButtons.All,
                    ExternalWindowHeight = 600,
                    ExternalWindowWidth = 900,
                    MinHeight = 600,
                    MinWidth = 600,
                    Content = content,
                    ContentFactory = () => new PopUps.DataGridExportPopUp("ORDER_INFO_INTEGRATIONS", grid, cols)
                });
            });
        }

        public void InitData(OrderInfo orderInfo, List<OrderStep> steps, List<OrderIntegration> integrations)
        {
            Model = new OrderDetailsDataModel(orderInfo, steps);
        }

        /// <summary>
        /// Fire-and-forget reload. Errors are logged and not rethrown. Only the latest call sets the
        /// list and clears IsLoading, so a slower earlier load cannot overwrite a newer one. Without
        /// a model or order number the list keeps its previous value.
        /// </summary>
        public async void IntegrationsChanged()
        {
            // Each call takes a new ticket; for example, if call 1 is still awaiting when call 2
            // starts, the counter becomes 2, so call 1 sees 1 != 2 after its query and returns
            // without touching Integrations.
            var load = ++_integrationsLoad;
            try
            {
                IsLoading = true;

                // Without a model or order number no query runs, but IsLoading is still cleared in
                // finally.
                if (Model != null && !string.IsNullOrWhiteSpace(Model.Order))
                {
                    switch (SelectedIntegrationType)
                    {
                        case 0:
                        {
                            var integrations = await new Query().GetOrderAllIntegrations(Model.Order);
                            if (load != _integrationsLoad) return;
                            // A null result, or one without Values, sets Integrations to null
                            // rather than an empty list.
                            Integrations = integrations?.Values?.ToList().Select(integration => new OrderIntegrationViewModel(integration)).ToList();
                            break;
                        }
                        case 1:
                        {
                            // BOM integrations are looked up by the order's material and the work
                            // center of every station, not by order number.
                            var integrations = await new Query().GetOrderBomIntegrations(Model.Material,
                                Model.Stations.Select(s => s.WorkCenter).ToArray());
                            if (load != _integrationsLoad) return;
                            Integrations = integrations?.Values?.ToList().Select(integration => new OrderIntegrationViewModel(integration)).ToList();
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.For("App").Error("OrderDetails", exception.Message);
            }
            finally
            {
                if (load == _integrationsLoad) IsLoading = false;
            }
        }

        private int _integrationsLoad;

        public async Task InitDataAsync(string order)
        {
            IsLoading = true;
            OrderInfoPageHelper.SetPageProgressIndicator(true);

            try
            {
                // Only a different order reloads; the same order number returns at once and keeps
                // the shown data, and RefreshDataAsync clears the remembered order to get past
                // this check.
                if (order != _order)
                {
                    // Clearing Model and all grid filters first keeps anything from the previous
                    // order off the view while the queries run.
                    Model = null;
                    IntegrationGridFilterSet.ClearAllFilters(true);

                    var orderInfo = await new Query().GetOrderInfo(order);
                    var steps = await new Query().GetOrderOperationFlow(order);
                    var integrations = await new Query().GetOrderAllIntegrations(order);

                    // Model has to be set here before the integration reload below, since
                    // IntegrationsChanged reads Model.Order, Material and Stations.
                    InitData(orderInfo, steps?.Values?.ToList(), integrations?.Values?.ToList());

                    // Each branch ends in exactly one integration reload: case 0 calls it
                    // directly, and other types go through the SelectedIntegrationType setter,
                    // whose change check passes because the value was not 0. The reload is not
                    // awaited.
                    switch (SelectedIntegrationType)
                    {
                        case 0:
                            IntegrationsChanged();
                            break;
                        case 1:
                            SelectedIntegrationType = 0;
                            break;
                        default:
                            SelectedIntegrationType = 0;
                            break;
                    }

                    // Remembered only after all queries succeed, so a failed load leaves the old
                    // value and the same order is fetched again on the next call.
                    _order = order;
                }
            }
            catch (Exception exception)
            {
                LogManager.For("App").Error("OrderDetails", exception.Message);
            }
            finally
            {
                // Cleared even when a query throws, so the loading flags never stay set.
                IsLoading = false;
                OrderInfoPageHelper.SetPageProgressIndicator(false);
            }
        }

        private string _order;

        public async Task RefreshDataAsync()
        {
            // Clearing the remembered order forces InitDataAsync past its same-order check; if
            // nothing was loaded yet, order is null and the call only toggles the loading flags.
            var order = _order;
            _order = null;
            await InitDataAsync(order);
        }
    }
}
