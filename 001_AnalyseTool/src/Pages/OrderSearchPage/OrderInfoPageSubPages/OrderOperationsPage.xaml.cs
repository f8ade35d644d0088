/*
 * Builds a left-to-right tree diagram of the view model's vertices and edges with GraphX whenever
 * the view model raises InitGraph. Edges are coloured from their own brushes, the vertices are
 * locked against dragging, and the view zooms to fit. The control tracks DataContext changes so
 * that only the current view model drives rebuilds. Clicking a node passes its DataVertex to the
 * view model's SelectVertex.
 */
using System;
using AnalyseTool.DataObjects;
using AnalyseTool.Services;
using CodingSeb.Localization;
using QuickGraph;
using GraphX.Common.Enums;
using GraphX.Controls;
using GraphX.Logic.Algorithms.EdgeRouting;
using GraphX.Logic.Algorithms.LayoutAlgorithms;
using GraphX.Logic.Algorithms.OverlapRemoval;
using GraphX.Logic.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    public partial class OrderOperationsPage : UserControl
    {
        public OrderOperationsPage()
        {
            this.InitializeComponent();

            // Each DataContext change moves the InitGraph subscription from the old model to the
            // new one; a value that is not the view model gets none.
            DataContextChanged += (s, a) =>
            {
                if (a.OldValue is OrderOperationsPageViewModel oldModel)
                    oldModel.InitGraph -= OnInitGraph;
                if (a.NewValue is OrderOperationsPageViewModel newModel)
                    newModel.InitGraph += OnInitGraph;
            };
        }

        void OnInitGraph(object sender, EventArgs e) => BuildGraph();

        OrderOperationsPageViewModel CurrentModel => DataContext as OrderOperationsPageViewModel;

        void BuildGraph()
        {
            // Without a view model nothing is rebuilt, and the area keeps whatever graph it last
            // showed.
            if (CurrentModel == null) return;

            BidirectionalGraph<DataVertex, DataEdge> graph = new BidirectionalGraph<DataVertex, DataEdge>();
            // Vertices go in first so that every edge's endpoints are already in the graph when
            // the edges are added.
            graph.AddVertexRange(CurrentModel.DataVertices);
            graph.AddEdgeRange(CurrentModel.DataEdges);

            // The tree uses a DFS spanning tree, with layers 65 apart and vertices 40 apart. FSA
            // overlap removal keeps 10-unit gaps, and parallel edges sit 20 apart without curving.
            var logicCore = new GXLogicCore<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>>
            {
                Graph = graph,

                DefaultLayoutAlgorithm = LayoutAlgorithmTypeEnum.Tree,
                DefaultLayoutAlgorithmParams = new SimpleTreeLayoutParameters
                {
                    ComponentGap = 0,
                    Direction = LayoutDirection.LeftToRight,
                    LayerGap = 65,
                    OptimizeWidthAndHeight = true,
                    VertexGap = 40,
                    WidthPerHeight = 0,
                    SpanningTreeGeneration = SpanningTreeGeneration.DFS
                },
                DefaultOverlapRemovalAlgorithm = OverlapRemovalAlgorithmTypeEnum.FSA,
                DefaultEdgeRoutingAlgorithm = EdgeRoutingAlgorithmTypeEnum.SimpleER,
                DefaultEdgeRoutingAlgorithmParams = new SimpleERParameters(),
                DefaultOverlapRemovalAlgorithmParams = new OverlapRemovalParameters
                {
                    HorizontalGap = 10,
                    VerticalGap = 10
                },
                EnableParallelEdges = true,
                EdgeCurvingEnabled = false,
                ParallelEdgeDistance = 20
            };

            // Each build assigns a fresh logic core, replacing the previous graph and its
            // settings.
            gg_Area.LogicCore = logicCore;
            gg_Area.EdgeLabelFactory = null;
            gg_Area.ShowAllEdgesLabels(false);
            gg_Area.FlowDirection = FlowDirection.LeftToRight;

            gg_Area.GenerateGraph(true, true);

            // EdgesList is filled by GenerateGraph, so colouring must come after it. An edge with
            // a null brush is drawn black.
            foreach (var pair in gg_Area.EdgesList)
            {
                DataEdge edge = pair.Key;
                EdgeControl ctrl = pair.Value;

                Brush brush = edge?.Brush ?? Brushes.Black;

                ctrl.Foreground = brush;
                ctrl.Background = brush;
                ctrl.BorderBrush = brush;
            }

            GraphHelper.ApplySCurves(gg_Area);

            // 禁用節點拖曳
            gg_Area.SetVerticesDrag(false, false);
            gg_Area.AllowDrop = false;
            // Zooming runs last so that it fits the finished, styled graph.
            ZoomCtrl.ZoomToFill();
        }

        void ExportGraph()
        {
            // Asks the user for a target through a dialog and saves a PNG at 96 DPI with quality
            // 100.
            gg_Area.ExportAsImageDialog
            (
                ImageType.PNG,
                false,
                96.0d,
                100
            );
        }
        
        private void ZoomCtrl_OnZoomAnimationCompleted(object sender, EventArgs e)
        {
        }

        private void NodeGridBase_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Fires in the tunnelling phase for clicks on a node. Elements whose DataContext is
            // not a DataVertex are ignored.
            if (!((sender as FrameworkElement)?.DataContext is DataVertex dataVertex)) 
                return;

            CurrentModel?.SelectVertex(dataVertex);
        }
    }
}
