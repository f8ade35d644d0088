/*
 * Graph edge between two DataVertex nodes, carrying a brush that is black unless set and a label
 * that ToString returns.
 */
using System.Windows;
using AnalyseTool.DataObjects;
using GraphX.Common.Models;
using System.Windows.Media;

namespace AnalyseTool.DataObjects
{
    public class DataEdge : EdgeBase<DataVertex>
    {
        public Brush Brush { get; set; } = Brushes.Black;

        public DataEdge(DataVertex source, DataVertex target, double weight = 1) : base(source, target, weight)
        {
        }

        /// <summary>
        /// Leaves both endpoints null with weight 1.
        /// </summary>
        public DataEdge() : base(null, null, 1)
        {
        }


        public string Text { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
