// Stand-in for GraphX.Logic (GraphX graph-drawing library): the logic core and the algorithm
// parameters AnalyseTool sets. The stand-in holds these settings; it runs no layout algorithm.
using GraphX.Common.Enums;
using QuickGraph;

namespace GraphX.Logic.Models
{
    public class GXLogicCore<TVertex, TEdge, TGraph>
        where TEdge : class, IEdge<TVertex>
        where TGraph : class, IMutableBidirectionalGraph<TVertex, TEdge>
    {
        public TGraph Graph { get; set; }
        public LayoutAlgorithmTypeEnum DefaultLayoutAlgorithm { get; set; }
        public object DefaultLayoutAlgorithmParams { get; set; }
        public OverlapRemovalAlgorithmTypeEnum DefaultOverlapRemovalAlgorithm { get; set; }
        public object DefaultOverlapRemovalAlgorithmParams { get; set; }
        public EdgeRoutingAlgorithmTypeEnum DefaultEdgeRoutingAlgorithm { get; set; }
        public object DefaultEdgeRoutingAlgorithmParams { get; set; }
        public bool EnableParallelEdges { get; set; }
        public bool EdgeCurvingEnabled { get; set; }
        public int ParallelEdgeDistance { get; set; }
    }
}

namespace GraphX.Logic.Algorithms.LayoutAlgorithms
{
    public enum LayoutDirection { LeftToRight }
    public enum SpanningTreeGeneration { DFS }

    public class SimpleTreeLayoutParameters
    {
        public double ComponentGap { get; set; }
        public LayoutDirection Direction { get; set; }
        public double LayerGap { get; set; }
        public bool OptimizeWidthAndHeight { get; set; }
        public double VertexGap { get; set; }
        public double WidthPerHeight { get; set; }
        public SpanningTreeGeneration SpanningTreeGeneration { get; set; }
    }
}

namespace GraphX.Logic.Algorithms.EdgeRouting
{
    public class SimpleERParameters
    {
    }
}

namespace GraphX.Logic.Algorithms.OverlapRemoval
{
    public class OverlapRemovalParameters
    {
        public double HorizontalGap { get; set; }
        public double VerticalGap { get; set; }
    }
}
