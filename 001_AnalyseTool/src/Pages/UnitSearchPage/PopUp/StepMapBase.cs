/*
 * Pairs the node list and the arrow list of a flow diagram. The parameterless constructor chains
 * to the main one with two new empty lists, so neither list starts out null.
 */
using System.Collections.Generic;
using AnalyseTool.Controls;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class StepMapBase
    {
        public StepMapBase(List<FlowDiagramNode> nodes, List<FlowDiagramArrow> arrows)
        {
            Nodes = nodes;
            Arrows = arrows;
        }

        public StepMapBase() : this(new List<FlowDiagramNode>(), new List<FlowDiagramArrow>())
        {
        }

        public List<FlowDiagramNode> Nodes { get; set; }
        public List<FlowDiagramArrow> Arrows { get; set; }
    }
}
