// Stand-in for QuickGraph (the graph library GraphX builds on): the edge interface, the graph
// interface GraphX's generic constraints need, and BidirectionalGraph with the members AnalyseTool calls.
using System.Collections.Generic;

namespace QuickGraph
{
    public interface IEdge<TVertex>
    {
        TVertex Source { get; }
        TVertex Target { get; }
    }

    public interface IMutableBidirectionalGraph<TVertex, TEdge> where TEdge : IEdge<TVertex>
    {
        IEnumerable<TVertex> Vertices { get; }
        IEnumerable<TEdge> Edges { get; }
    }

    /// <summary>Holds vertices and edges in the order they were added; an edge's ends must be in the graph.</summary>
    public class BidirectionalGraph<TVertex, TEdge> : IMutableBidirectionalGraph<TVertex, TEdge> where TEdge : IEdge<TVertex>
    {
        private readonly List<TVertex> _vertices = new();
        private readonly HashSet<TVertex> _vertexSet = new();
        private readonly List<TEdge> _edges = new();

        public IEnumerable<TVertex> Vertices => _vertices;
        public IEnumerable<TEdge> Edges => _edges;

        public int AddVertexRange(IEnumerable<TVertex> vertices)
        {
            int count = 0;
            foreach (var v in vertices)
                if (_vertexSet.Add(v)) { _vertices.Add(v); count++; }
            return count;
        }

        public int AddEdgeRange(IEnumerable<TEdge> edges)
        {
            int count = 0;
            foreach (var e in edges)
            {
                if (!_vertexSet.Contains(e.Source) || !_vertexSet.Contains(e.Target))
                    throw new KeyNotFoundException("The edge's source or target is not a vertex of the graph.");
                _edges.Add(e);
                count++;
            }
            return count;
        }
    }
}
