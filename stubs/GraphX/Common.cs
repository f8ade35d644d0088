// Stand-in for GraphX.Common (GraphX graph-drawing library): vertex and edge base classes and the
// enums AnalyseTool names.
using QuickGraph;

namespace GraphX.Common.Models
{
    public class VertexBase
    {
    }

    public class EdgeBase<TVertex> : IEdge<TVertex>
    {
        public EdgeBase(TVertex source, TVertex target, double weight)
        {
            Source = source;
            Target = target;
            Weight = weight;
        }

        public TVertex Source { get; set; }
        public TVertex Target { get; set; }
        public double Weight { get; set; }
    }
}

namespace GraphX.Common.Enums
{
    public enum LayoutAlgorithmTypeEnum { Tree }
    public enum OverlapRemovalAlgorithmTypeEnum { FSA }
    public enum EdgeRoutingAlgorithmTypeEnum { SimpleER }
    public enum ImageType { PNG }
}
