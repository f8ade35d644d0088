/*
 * Closes the generic GraphX and QuickGraph types over DataVertex and DataEdge: a bidirectional
 * graph, the logic core that processes it, and the control area that displays it.
 */
using GraphX.Controls;
using GraphX.Logic.Models;
using QuickGraph;

namespace AnalyseTool.DataObjects
{
    public class OrderOperationFlowGraphArea : GraphArea<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>>
    {
    }

    public class OrderOperationFlowGraph : BidirectionalGraph<DataVertex, DataEdge>
    {
    }

    public class OrderOperationFlowLogicCore : GXLogicCore<DataVertex, DataEdge, BidirectionalGraph<DataVertex, DataEdge>>
    {
    }
}
