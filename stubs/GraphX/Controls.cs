// Stand-in for GraphX.Controls (GraphX graph-drawing library, assembly GraphX.WPF.Controls): the
// graph area, vertex and edge controls and the zoom control AnalyseTool uses. It creates one
// control per vertex and edge, places vertices in simple layers (no GraphX algorithm), and draws
// only the edge paths set through SetEdgePathManually.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GraphX.Common.Enums;
using GraphX.Controls.Models;
using GraphX.Logic.Algorithms.LayoutAlgorithms;
using GraphX.Logic.Models;
using QuickGraph;

namespace GraphX.Controls.Models
{
    public class VertexPositionEventArgs : EventArgs
    {
        public VertexPositionEventArgs(Point position) { Position = position; }
        public Point Position { get; }
    }

    public delegate void VertexPositionChangedEH(object sender, VertexPositionEventArgs args);
}

namespace GraphX.Controls
{
    public class VertexControl : Control
    {
        public static readonly DependencyProperty VertexProperty =
            DependencyProperty.Register(nameof(Vertex), typeof(object), typeof(VertexControl));

        public object Vertex
        {
            get => GetValue(VertexProperty);
            set => SetValue(VertexProperty, value);
        }

        public event VertexPositionChangedEH PositionChanged;

        public Point GetPosition()
        {
            double x = Canvas.GetLeft(this), y = Canvas.GetTop(this);
            return new Point(double.IsNaN(x) ? 0 : x, double.IsNaN(y) ? 0 : y);
        }

        internal void SetPosition(Point p)
        {
            Canvas.SetLeft(this, p.X);
            Canvas.SetTop(this, p.Y);
            PositionChanged?.Invoke(this, new VertexPositionEventArgs(p));
        }
    }

    public class EdgeControl : Control
    {
        private PathGeometry _path;

        public VertexControl Source { get; set; }
        public VertexControl Target { get; set; }
        public bool ManualDrawing { get; set; }

        public void SetEdgePathManually(PathGeometry geometry)
        {
            _path = geometry;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (_path != null)
                dc.DrawGeometry(Foreground, new Pen(Foreground, 2), _path);
        }
    }

    public class GraphArea<TVertex, TEdge, TGraph> : Canvas
        where TVertex : class
        where TEdge : class, IEdge<TVertex>
        where TGraph : class, IMutableBidirectionalGraph<TVertex, TEdge>
    {
        public GXLogicCore<TVertex, TEdge, TGraph> LogicCore { get; set; }
        public object EdgeLabelFactory { get; set; }
        public IDictionary<TVertex, VertexControl> VertexList { get; } = new Dictionary<TVertex, VertexControl>();
        public IDictionary<TEdge, EdgeControl> EdgesList { get; } = new Dictionary<TEdge, EdgeControl>();

        /// <summary>The stand-in draws no edge labels, so there is nothing to show or hide.</summary>
        public void ShowAllEdgesLabels(bool show) { }

        /// <summary>The stand-in has no vertex dragging, so there is nothing to switch.</summary>
        public void SetVerticesDrag(bool isEnabled, bool updateEdgesOnMove) { }

        public void GenerateGraph(bool generateAllEdges, bool dataContextToDataItem)
        {
            Children.Clear();
            VertexList.Clear();
            EdgesList.Clear();
            var graph = LogicCore?.Graph;
            if (graph == null) return;

            foreach (var v in graph.Vertices)
            {
                var vc = new VertexControl { Vertex = v };
                if (dataContextToDataItem) vc.DataContext = v;
                VertexList[v] = vc;
                Children.Add(vc);
            }
            if (generateAllEdges)
                foreach (var e in graph.Edges)
                {
                    var ec = new EdgeControl { Source = VertexList[e.Source], Target = VertexList[e.Target] };
                    if (dataContextToDataItem) ec.DataContext = e;
                    EdgesList[e] = ec;
                    Children.Insert(0, ec);
                }

            // Layers by longest distance from a vertex without incoming edges (cycles stop after |V| passes).
            var layer = graph.Vertices.ToDictionary(v => v, v => 0);
            for (int pass = 0; pass < layer.Count; pass++)
                foreach (var e in graph.Edges)
                    if (!ReferenceEquals(e.Source, e.Target) && layer[e.Target] <= layer[e.Source])
                        layer[e.Target] = layer[e.Source] + 1;

            var p = LogicCore.DefaultLayoutAlgorithmParams as SimpleTreeLayoutParameters;
            double layerGap = p?.LayerGap ?? 50, vertexGap = p?.VertexGap ?? 20, x = 0;
            foreach (var group in layer.GroupBy(kv => kv.Value).OrderBy(g => g.Key))
            {
                double y = 0, width = 0;
                foreach (var kv in group)
                {
                    var vc = VertexList[kv.Key];
                    vc.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    vc.SetPosition(new Point(x, y));
                    y += vc.DesiredSize.Height + vertexGap;
                    width = Math.Max(width, vc.DesiredSize.Width);
                }
                x += width + layerGap;
            }
            InvalidateMeasure();
        }

        /// <summary>Reports the box around the vertices, so a zoom control can fit the graph.</summary>
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);
            double w = 0, h = 0;
            foreach (var vc in VertexList.Values)
            {
                var p = vc.GetPosition();
                w = Math.Max(w, p.X + vc.DesiredSize.Width);
                h = Math.Max(h, p.Y + vc.DesiredSize.Height);
            }
            return new Size(w, h);
        }

        /// <summary>Asks for a file name and saves the area as a PNG image at the given dpi.</summary>
        public void ExportAsImageDialog(ImageType itype, bool useZoomControlSurface, double dpi, int quality)
        {
            // itype, useZoomControlSurface and quality are ignored. The file is always PNG, sized
            // from the area's DesiredSize at dpi/96: for example, a 480 by 240 area at 192 dpi
            // gives 960 by 480 pixels. GraphX writes the chosen ImageType instead.
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "PNG image|*.png", DefaultExt = ".png" };
            if (dialog.ShowDialog() != true) return;
            var size = DesiredSize;
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width * dpi / 96), (int)Math.Ceiling(size.Height * dpi / 96), dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(this);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var stream = File.Create(dialog.FileName);
            encoder.Save(stream);
        }
    }

    public class ZoomControl : ContentControl
    {
        public event EventHandler ZoomAnimationCompleted;

        /// <summary>Scales the content to fit the control (no animation), then reports the zoom done.</summary>
        public void ZoomToFill()
        {
            if (Content is FrameworkElement content)
            {
                content.LayoutTransform = Transform.Identity;
                content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                var size = content.DesiredSize;
                if (size.Width > 0 && size.Height > 0 && ActualWidth > 0 && ActualHeight > 0)
                {
                    double scale = Math.Min(ActualWidth / size.Width, ActualHeight / size.Height);
                    content.LayoutTransform = new ScaleTransform(scale, scale);
                }
            }
            ZoomAnimationCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
