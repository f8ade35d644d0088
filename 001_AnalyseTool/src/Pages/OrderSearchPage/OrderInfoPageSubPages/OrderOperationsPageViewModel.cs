/*
 * Loads one order's operation flow as vertices and edges for a graph view, and tracks the selected
 * vertex and the loading state. InitDataAsync queries the steps, WIP integrations, material and
 * BOM integrations. It builds one vertex per step and coloured edges from each step's flows, then
 * raises InitGraph so the view can redraw. The _order field caches the last loaded order so
 * repeated calls for it do nothing, and RefreshDataAsync clears that cache to force a reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    public class OrderOperationsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// InitDataAsync clears and refills these lists in place, so their setters do not notify.
        /// The view learns of new contents through InitGraph instead.
        /// </summary>
        private List<DataVertex> _dataVertices = new List<DataVertex>();
        private List<DataEdge> _dataEdges = new List<DataEdge>();
        private DataVertex _selectedVertex;
        private bool _loadingBar = false;
        /// <summary>
        /// Set only after an order with at least one step has been built, so an order with no steps
        /// is queried again on every call.
        /// </summary>
        private string _order;

        public List<DataVertex> DataVertices
        {
            get => _dataVertices;
            set
            {
                _dataVertices = value;
                OnPropertyChanged(nameof(DataVertices));
            }
        }


        public List<DataEdge> DataEdges
        {
            get => _dataEdges;
            set
            {
                _dataEdges = value;
                OnPropertyChanged(nameof(DataEdges));
            }
        }

        public DataVertex SelectedVertex
        {
            get => _selectedVertex;
            set
            {
                if (_selectedVertex == value) return;
                _selectedVertex = value;
                OnPropertyChanged(nameof(SelectedVertex));
                // HasSelectedVertex is derived from SelectedVertex, so it must be notified
                // alongside it.
                OnPropertyChanged(nameof(HasSelectedVertex));
            }
        }

        public bool HasSelectedVertex => SelectedVertex != null;

        /// <summary>
        /// Raised after a new order was processed, even when it returned no steps. It is not raised
        /// for a repeated order or when a query throws.
        /// </summary>
        public event EventHandler InitGraph;

        public bool LoadingBar
        {
            get => _loadingBar;
            set
            {
                _loadingBar = value;
                OnPropertyChanged(nameof(LoadingBar));
            }

        }

        public ICommand ClearSelectedVertexCommand { get; }

        public OrderOperationsPageViewModel()
        {
            ClearSelectedVertexCommand = new RelayCommand(_ => SelectedVertex = null);
        }
 

        public async Task InitDataAsync(string order)
        {
            LoadingBar = true;
            OrderInfoPageHelper.SetPageProgressIndicator(true);

            ArrayResult<OrderStep> steps;
            ArrayResult<OrderIntegration> wipIntegrations;
            StringResult materialResult;
            ArrayResult<OrderIntegration> bomIntegrations;

            try
            {
                // A call for the order already loaded skips the queries, the rebuild and InitGraph
                // entirely.
                if(_order != order)
                { 
                    DataVertices.Clear();
                    DataEdges.Clear();
                    SelectedVertex = null;
                    steps = await new Query().GetOrderOperationFlow(order);
                    wipIntegrations = await new Query().GetOrderAllIntegrations(order);
                    materialResult = await new Query().GetOrderMaterial(order);
                    // The BOM query needs the material result and the equipment of every step, so
                    // it has to run after the step and material queries.
                    bomIntegrations = await new Query().GetOrderBomIntegrations(materialResult.Value, steps.Values.Select(s=>s.Equipment).ToArray());

                    if (steps.Values is { Count: > 0 })
                    {
                        // Missing quantities show as "0" and a missing StepIndex becomes 0. The
                        // integration flags are true when any integration's ProcessStep matches
                        // the step's StepId.
                        foreach (var step in steps.Values
                                     .Select(step => new DataVertex
                                     {
                                         StepId = step.StepId,
                                         StepName = step.StepName,
                                         FinishedCount = step.QtyYieldTotal?.ToString() ?? "0",
                                         IsVirtual = step.IsOptionalStep,
                                         StartedCount = step.QtyProcessStart?.ToString() ?? "0",
                                         StepIndex = step.StepIndex ?? 0,
                                         StepBase = step,
                                         WorkCenter = step.Equipment,
                                         WipIntegrations =
                                             wipIntegrations.Values.Find(x => x.ProcessStep == step.StepId) != null,
                                         BomIntegrations =
                                             bomIntegrations.Values.Find(x => x.ProcessStep == step.StepId) != null
                                     }))
                        {
                            step.LineIcon = step.AutoLineIcon();
                            DataVertices.Add(step);
                        }

                        // For each vertex, flows are taken in descending NextStep order, and
                        // YieldAndFail and None flows are dropped. Each remaining flow links the
                        // vertex to the vertex whose StepIndex equals NextStep, coloured green for
                        // Yield, red for Fail and yellow for any other type.
                        foreach (var edge in DataVertices.SelectMany(vertex => vertex.StepBase.Flow
                                     .OrderByDescending(x => x.NextStep)
                                     .Where(flow => flow.FlowType is not OrderStepFlowType.YieldAndFail and not OrderStepFlowType.None)
                                     .Select(flow =>
                                         new DataEdge(vertex, DataVertices.Find(x => x.StepIndex == flow.NextStep), 1)
                                         {
                                             Brush = flow.FlowType switch
                                             {
                                                 OrderStepFlowType.Yield => Brushes.LimeGreen,
                                                 OrderStepFlowType.Fail => Brushes.Red,
                                                 _ => Brushes.Yellow
                                             }
                                         })))
                        {
                            DataEdges.Add(edge);
                        }

                        _order = order;
                    }

                    InitGraph?.Invoke(this, EventArgs.Empty);
                }
            }
            catch (Exception exception)
            {
                // Only the message is logged and the exception is swallowed, so the awaiting
                // caller completes normally.
                LogManager.For("App").Error("OrderOperations", exception.Message);
            }
            finally
            {
                // Reset even when a query throws, so the progress indicators never stay on.
                OrderInfoPageHelper.SetPageProgressIndicator(false);

                LoadingBar = false;
            }
        }

        public async Task RefreshDataAsync()
        {
            // Clearing _order makes the cache check in InitDataAsync fail, so the same order is
            // queried again. If nothing was loaded yet, null is passed on.
            var order = _order;
            _order = null;
            await InitDataAsync(order);
        }


        public void SelectVertex(DataVertex selectedVertex)
        {
            if (DataVertices == null)
            {
                SelectedVertex = null;
                return;
            }

            foreach (var dataVertex in DataVertices)
            {
                // Every vertex's Selected flag is rewritten, so at most the matching vertex stays
                // selected, and passing null deselects all of them.
                dataVertex.Selected = dataVertex == selectedVertex;
            }
            // A vertex that is not in the list leaves SelectedVertex null.
            SelectedVertex = DataVertices.FirstOrDefault(vertex => vertex == selectedVertex);
        }





    }
}
