/*
 * Draws a left-to-right flow of step panels on a Canvas and joins them with curved, coloured
 * arrows. DrawInternal turns each FlowDiagramNode into a Grid panel inside a horizontal StackPanel
 * and names the presenter FlowNode{Id}, then queues DrawArrows at Render priority. DrawArrows
 * spreads arrow ends along node edges using pin counts from DrawInternal and call counters it
 * advances itself, both stored on the node objects. OrderFlowInfoViewModel is the usual node
 * content: it holds step quantities, picks an icon from the step name and gets hover and selection
 * state from the panels.
 */
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Workers;

using MaterialDesignThemes.Wpf;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Shapes = System.Windows.Shapes;
using Size = System.Windows.Size;

namespace AnalyseTool.Controls
{
    /// <summary>
    /// Node description read by FlowDiagram.DrawInternal; arrows reach a node only through its Id
    /// and the presenter name FlowNode{Id}, so two nodes sharing an Id cannot be told apart.
    /// </summary>
    public class FlowDiagramNode
    {
        /// <summary>
        /// When true, DrawInternal puts the content only in the lower grid row, aligned to the top,
        /// so it starts at the panel's midline instead of being centred over both rows.
        /// </summary>
        public bool LineStartAlign { get; set; } = false;

        public Brush Background { get; set; } = Brushes.White;

        public Brush BorderBrush { get; set; } = Brushes.DarkSlateGray;

        public double BorderThickness { get; set; } = 1;

        public double CornerRadius { get; set; } = 15;

        /// <summary>
        /// Arrows choose a pin side by comparing Ids, while panels are laid out in list order, so
        /// pins face the correct neighbour only when Ids rise along Nodes.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Shown through a ContentPresenter; when it is an OrderFlowInfoViewModel the panel also
        /// sets its MouseHover and Selected flags.
        /// </summary>
        public object Content { get; set; }

        public object DataContext { get; set; }

        /// <summary>
        /// Recomputed by DrawInternal on every draw: arrows coming in from a lower Id plus arrows
        /// going out to a lower Id. RightPinoutCount does the same for higher Ids.
        /// </summary>
        public int LeftPinoutCount { get; set; }

        public int RightPinoutCount { get; set; }

        /// <summary>
        /// Rotating slot counter advanced by DrawArrows once per arrow on that edge; DrawInternal
        /// does not clear it, and DrawArrows wraps it to zero when it reaches the matching count.
        /// </summary>
        public int LeftPinoutCall { get; set; }

        public int RightPinoutCall { get; set; }
    }

    public class FlowDiagramArrow
    {
        /// <summary>
        /// Ids of the source and target nodes; an arrow whose node has no presenter is skipped when
        /// drawing.
        /// </summary>
        public int From { get; set; }

        public int To { get; set; }

        public double Round { get; set; } = 10;

        /// <summary>
        /// Used for the curve's stroke, the filled head and the start ring.
        /// </summary>
        public Brush Color { get; set; }

        public bool Virtual { get; set; }
    }

    /// <summary>
    /// 作业步骤流信息的视图模型
    /// </summary>
    public class OrderFlowInfoViewModel : ViewModelBase
    {
        private bool _mouseHover = false;

        public string StepName { get; set; }

        /// <summary>
        /// 治具/设备
        /// </summary>
        public string WorkCenter { get; set; }

        /// <summary>
        /// 步骤ID，为 "WorkCenter--StepIndex"
        /// </summary>
        public string StepId { get; set; }

        /// <summary>
        /// 开始数量，对应 qtystart_total
        /// </summary>
        public string StartedCount { get; set; }

        /// <summary>
        /// 输出数量，对应 qtyyield_total
        /// </summary>
        public string FinishedCount { get; set; }

        public PackIconKind LineIcon { get; set; }

        /// <summary>
        /// 鼠标悬浮
        /// </summary>
        public bool MouseHover
        {
            get
            {
                return _mouseHover;
            }
            set
            {
                _mouseHover = value;
                OnPropertyChanged(nameof(MouseHover));
            }
        }

        /// <summary>
        /// 选中
        /// </summary>
        public bool Selected { get; set; }

        public bool IsVirtual { get; set; } = false;

        /// <summary>
        /// Leaves every property at its default, with StepName null and LineIcon the enum default;
        /// PreGenerate uses it for placeholder nodes.
        /// </summary>
        public OrderFlowInfoViewModel()
        {
        }

        /// <summary>
        /// 初始化实例
        /// </summary>
        /// <param name="step">作业步骤信息</param>
        public OrderFlowInfoViewModel(OrderStep step)
        {
            StepName = step.StepName;
            WorkCenter = step.Equipment;
            StepId = step.StepId;
            // Quantities are kept as text, fixed at construction.
            StartedCount = step.QtyStartTotal.ToString();
            FinishedCount = step.QtyYieldTotal.ToString();
            this.IsVirtual = step.IsOptionalStep;
            // Must run after StepName is assigned, since the icon is chosen from that property
            // alone.
            AutoLineIcon();
        }

        /// <summary>
        /// Chooses the icon by case-insensitive substring tests taken in order; the first match
        /// wins, and a name matching none gets RobotIndustrial.
        /// </summary>
        private void AutoLineIcon()
        {
            // Order matters: "Unloader Station" passes every earlier test, then matches "Unloader"
            // before the "Loader" test and gets Export. "EOL Test" stops at the EOL test and gets
            // DesktopClassic.
            if (StepName.AsSpan().Contains("Analyse", StringComparison.OrdinalIgnoreCase) ||
                StepName.AsSpan().Contains("Analysis", StringComparison.OrdinalIgnoreCase) ||
                StepName.AsSpan().Contains("Analyzis", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.DeathStarVariant;
            else if (StepName.AsSpan().Contains("Packing", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.PackageVariant;
            else if (StepName.AsSpan().Contains("Backflush", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.DatabaseSync;
            else if (StepName.AsSpan().Contains("EOL", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("TLC", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.DesktopClassic;
            else if (StepName.AsSpan().Contains("Screwing", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.ScrewMachineFlatTop;
            else if (StepName.AsSpan().Contains("AOI", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("PinCheck", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Pin Check", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Camera", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Camera;
            else if (StepName.AsSpan().Contains("Label", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.StickerText;
            else if (StepName.AsSpan().Contains("Laser", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Asterisk;
            else if (StepName.AsSpan().Contains("Qgate", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Q-gate", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.EyeCheck;
            else if (StepName.AsSpan().Contains("Unloader", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Export;
            else if (StepName.AsSpan().Contains("Loader", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Loading", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Import;
            else if (StepName.AsSpan().Contains("Dispensing", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Printer3dNozzle;
            else if (StepName.AsSpan().Contains("Depaneling", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.ScissorsCutting;
            else if (StepName.AsSpan().Contains("Place", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.SelectPlace;
            else if (StepName.AsSpan().Contains("ICT", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Flesh", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Flash", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Chip;
            else if (StepName.AsSpan().Contains("Packing", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Packaging", StringComparison.OrdinalIgnoreCase) || StepName.AsSpan().Contains("Semicheck", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.PackageVariant;
            else if (StepName.AsSpan().Contains("Leak", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Submarine;
            else if (StepName.AsSpan().Contains("Oven", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Stove;
            else if (StepName.AsSpan().Contains("MES", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.DatabaseArrowUp;
            else if (StepName.AsSpan().Contains("Assembly", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Tools;
            else if (StepName.AsSpan().Contains("Coating", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.Printer3dNozzle;
            else if (StepName.AsSpan().Contains("Press", StringComparison.OrdinalIgnoreCase))
                LineIcon = PackIconKind.ArrowCollapseVertical;
            else
                LineIcon = PackIconKind.RobotIndustrial;
        }
    }

    /// <summary>
    /// Nodes and Arrows are plain lists with no change notification, so edits show only after the
    /// next DrawInternal, which runs from SafeDraw, Loaded or a size change.
    /// </summary>
    public class FlowDiagram : Canvas
    {
        /// <summary>
        /// Colour faded into a panel background on hover; only a SolidColorBrush's colour is used,
        /// and any other brush makes the fade end at transparent.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundProperty =
            DependencyProperty.Register(nameof(HoverBackground), typeof(Brush), typeof(FlowDiagram), new PropertyMetadata(Brushes.LightGray));
        public Brush HoverBackground
        {
            get => (Brush)GetValue(HoverBackgroundProperty);
            set => SetValue(HoverBackgroundProperty, value);
        }

        /// <summary>
        /// Horizontal row of node panels built by the last DrawInternal.
        /// </summary>
        private StackPanel _panel;

        public FlowDiagram()
        {
            // Nodes is already an empty list when the constructor body runs, so this test passes
            // and the control starts with PreGenerate's six nodes and seven arrows until a caller
            // assigns its own lists.
            if (Nodes?.Count <= 0)
            {
                PreGenerate();
            }
            this.Loaded += (s, e) =>
            {
                // Waits for Loaded because DrawInternal sizes every panel from ActualHeight, which
                // is zero before layout.
                this.Dispatcher.BeginInvoke(DrawInternal, DispatcherPriority.Loaded);
            };
        }

        public List<FlowDiagramNode> Nodes { get; set; } = new List<FlowDiagramNode>();
        public List<FlowDiagramArrow> Arrows { get; set; } = new List<FlowDiagramArrow>();
        /// <summary>
        /// Fixed width of each node panel; content is capped at this minus twice BasePanelPadding.
        /// </summary>
        public double MaxBasePanelWidth { get; set; } = 350;
        public double MinBasePanelWidth { get; set; } = 200;

        /// <summary>
        /// 基础面板的边距，会分两边
        /// </summary>
        public double BasePanelPadding { get; set; } = 40;

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // A resize changes ActualHeight, which DrawInternal copies into every panel, so the
            // whole diagram is rebuilt after the base handler runs.
            base.OnRenderSizeChanged(sizeInfo);

            // 安排布局
            this.Dispatcher.BeginInvoke(DrawInternal, DispatcherPriority.Loaded);
        }

        /// <summary>
        /// Rebuilds from scratch: removes all children, including arrows drawn before, adds one
        /// Grid per node in Nodes order, recomputes pin counts, sizes the canvas, then schedules
        /// DrawArrows.
        /// </summary>
        private void DrawInternal()
        {
            this.Children.Clear();
            _panel = new StackPanel()
            {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                Height = this.ActualHeight,
                VerticalAlignment = VerticalAlignment.Stretch
            };

            // 创建所有基础面板
            foreach (var node in Nodes)
            {
                // With the defaults each panel is 350 wide, and its content sits inside a 40
                // margin at most 270 wide (350 − 2×40). The Transparent background, unlike a null
                // one, makes the whole panel receive mouse events.
                var basePanel = new Grid()
                {
                    Width = MaxBasePanelWidth,
                    Height = this.ActualHeight,
                    Background = Brushes.Transparent,
                    RowDefinitions =
                    {
                        new RowDefinition(){Height=new GridLength(1,GridUnitType.Star) },
                        new RowDefinition(){Height=new GridLength(1,GridUnitType.Star) },
                    }
                };

                // 设置鼠标悬浮动画(背景色: 透明->HoverBackground, 持续0.1s)
                basePanel.MouseEnter += (_, _) =>
                {
                    // A new storyboard on each enter fades from transparent to the hover colour
                    // over 0.1 s.
                    var sb = new Storyboard();
                    var animation = new ColorAnimation
                    {
                        From = Colors.Transparent,
                        To = (HoverBackground as SolidColorBrush)?.Color ?? Colors.Transparent,
                        Duration = TimeSpan.FromSeconds(0.1)
                    };
                    Storyboard.SetTargetProperty(animation, new PropertyPath("(Panel.Background).(SolidColorBrush.Color)"));
                    Storyboard.SetTarget(animation, basePanel);
                    sb.Children.Add(animation);
                    sb.Begin();
                    if (node.Content is OrderFlowInfoViewModel hovered)
                    {
                        hovered.MouseHover = true;
                    }
                };
                basePanel.MouseLeave += (_, _) =>
                {
                    // No From value, so the fade starts from the colour the background has at that
                    // moment, which stays smooth when the pointer leaves mid-fade.
                    var sb = new Storyboard();
                    var animation = new ColorAnimation
                    {
                        To = Colors.Transparent,
                        Duration = TimeSpan.FromSeconds(0.1)
                    };
                    Storyboard.SetTargetProperty(animation, new PropertyPath("(Panel.Background).(SolidColorBrush.Color)"));
                    Storyboard.SetTarget(animation, basePanel);
                    sb.Children.Add(animation);
                    sb.Begin();
                    if (node.Content is OrderFlowInfoViewModel left)
                    {
                        left.MouseHover = false;
                    }
                };

                //设置鼠标点击选择
                basePanel.MouseLeftButtonDown += (_, _) =>
                {
                    // Clears Selected on every OrderFlowInfoViewModel content and then sets it on
                    // the clicked node, so at most one is selected; Select and ToList give a new
                    // list holding the same node objects.
                    Nodes = Nodes.Select(x =>
                    {
                        if (x.Content is OrderFlowInfoViewModel item)
                        {
                            item.Selected = false;
                        }
                        return x;
                    }).ToList(); ;
                    if (node.Content is OrderFlowInfoViewModel selected)
                    {
                        selected.Selected = true;
                    }
                };

                // 统计箭头数量，用于计算箭头坐标
                node.LeftPinoutCount = Arrows.FindAll(x => x.From < node.Id && x.To == node.Id).Count
                    + Arrows.FindAll(x => x.From == node.Id && x.To < node.Id).Count;
                // With the sample arrows, node 3 has 2→3 on its left (count 1) and 3→5, 3→4 and
                // 4→3 on its right (count 3). An arrow from a node to itself counts on neither
                // side.
                node.RightPinoutCount = Arrows.FindAll(x => x.From > node.Id && x.To == node.Id).Count
                    + Arrows.FindAll(x => x.From == node.Id && x.To > node.Id).Count;

                // 创建包含内容的Container
                var container = new ContentPresenter()
                {
                    MaxWidth = MaxBasePanelWidth - 2 * BasePanelPadding,
                    Margin = new Thickness(BasePanelPadding),
                    VerticalAlignment = node.LineStartAlign ? VerticalAlignment.Top : VerticalAlignment.Center,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Name = $"FlowNode{node.Id}",
                    Tag = node,
                    DataContext = node.DataContext,
                    Content = node.Content
                };
                // Aligned nodes start at the panel midline plus the margin, while the others span
                // both rows and are centred on that midline.
                Grid.SetRow(container, node.LineStartAlign ? 1 : 0);
                Grid.SetRowSpan(container, node.LineStartAlign ? 1 : 2);

                // 添加Container
                basePanel.Children.Add(container);

                // 添加基础面板
                _panel.Children.Add(basePanel);
            }

            // 将面板添加到画布
            Children.Add(_panel);

            // 计算面板尺寸
            _panel.Measure(new Size(double.PositiveInfinity, this.ActualHeight));
            // Arranging at the desired size gives the presenters the ActualWidth and ActualHeight
            // that DrawArrows reads. Canvas does not size itself to its children, so Width comes
            // from the panel: six 350-wide panels give 2100.
            _panel.Arrange(new Rect(_panel.DesiredSize));
            this.Width = _panel.DesiredSize.Width;

            // 绘制箭头
            this.Dispatcher.InvokeAsync(DrawArrows, DispatcherPriority.Render);
        }

        /// <summary>
        /// 重新绘制
        /// </summary>
        public void SafeDraw()
        {
            // Off the UI thread, the call is marshalled synchronously to the dispatcher and
            // repeated there, because DrawInternal creates and attaches UI elements.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(SafeDraw);
                return;
            }
            this.DrawInternal();
        }

        /// <summary>
        /// 绘制箭头
        /// </summary>
        private void DrawArrows()
        {
            // Arrows order decides pin slots: each arrow takes the next free slot on both of its
            // nodes.
            foreach (var arrow in Arrows)
            {
                // 获取来源和目标控件
                var sourceElement = this.FindChild<ContentPresenter>($"FlowNode{arrow.From}");
                // Found by the Name DrawInternal gave each presenter.
                var targetElement = this.FindChild<ContentPresenter>($"FlowNode{arrow.To}");

                // 确保控件存在
                if (sourceElement == null || targetElement == null)
                {
                    continue;
                }

                // 获取Tag
                if (sourceElement.Tag is not FlowDiagramNode fromTag || targetElement.Tag is not FlowDiagramNode toTag)
                {
                    continue;
                }

                // 箭头从右端始，计算箭头起始端
                if (fromTag.LeftPinoutCall >= fromTag.LeftPinoutCount)
                {
                    // Wrapping at the count also restarts the counters on each redraw: after a
                    // pass that draws every arrow, each counter equals its count, so the next pass
                    // begins at slot 0.
                    fromTag.LeftPinoutCall = 0;
                }
                if (fromTag.RightPinoutCall >= fromTag.RightPinoutCount)
                {
                    fromTag.RightPinoutCall = 0;
                }
                // True when the target has a higher Id; the start then sits on the source's right
                // edge and uses a right pin, otherwise a left pin.
                bool fromLeft = fromTag.Id < (arrow.To);
                // Pins divide the top half of the presenter: slot k of n lies at
                // (height/2)/n×(k+1). With height 120 and three right pins this gives 20, 40 and
                // 60, so the last pin is at the vertical middle.
                double yFrom = (sourceElement.ActualHeight / 2) / (fromLeft ? fromTag.RightPinoutCount : fromTag.LeftPinoutCount) *
                    (fromLeft ? fromTag.RightPinoutCall + 1 : fromTag.LeftPinoutCall + 1);
                if (fromLeft)
                {
                    fromTag.RightPinoutCall++;
                }
                else
                {
                    fromTag.LeftPinoutCall++;
                }

                if (toTag.LeftPinoutCall >= toTag.LeftPinoutCount)
                {
                    toTag.LeftPinoutCall = 0;
                }
                if (toTag.RightPinoutCall >= toTag.RightPinoutCount)
                {
                    toTag.RightPinoutCall = 0;
                }
                // Same rule for the target: an arrow coming from a higher Id lands on the target's
                // right edge and uses a right pin.
                bool toLeft = toTag.Id < (arrow.From);
                double yTo = (targetElement.ActualHeight / 2) / (toLeft ? toTag.RightPinoutCount : toTag.LeftPinoutCount) *
                    (toLeft ? toTag.RightPinoutCall + 1 : toTag.LeftPinoutCall + 1);
                if (toLeft)
                {
                    toTag.RightPinoutCall++;
                }
                else
                {
                    toTag.LeftPinoutCall++;
                }

                // Edge points are turned from presenter coordinates into canvas coordinates, where
                // the shapes are placed.
                Point fromPoint = sourceElement.TranslatePoint(new Point(fromLeft ? sourceElement.ActualWidth : 0, yFrom), this);
                Point toPoint = targetElement.TranslatePoint(new Point(toLeft ? targetElement.ActualWidth : 0, yTo), this);
                // The 2.5 is the rounding applied to the arrow head's sides.
                DrawCurvedArrow(this, fromPoint, toPoint, arrow.Color, 2.5);
            }
        }

        /// <summary>
        /// Adds three shapes to the canvas: a cubic curve, a filled rounded triangle at end and a
        /// ring at the start. None takes hit tests, so the panels underneath keep getting mouse
        /// events.
        /// </summary>
        private void DrawCurvedArrow(Canvas canvas, Point start, Point end, Brush brush, double cornerRadius = 2.5, double offset = 3)
        {
            // Moves the start offset units toward the end, clear of the ring.
            if (start.X < end.X)
            {
                start.X += offset;
            }
            else
            {
                start.X -= offset;
            }

            // 创建PathFigure并添加线段和贝塞尔曲线段
            var figure = new PathFigure
            {
                StartPoint = start
            };
            // Control points at one and two thirds of the horizontal span, each at its own end's
            // height, make the curve leave and arrive horizontally. Example: start (0,0) and end
            // (300,90) give controls (100,0) and (200,90).
            var xAuxiliary = start.X + (end.X - start.X) / 3;
            var xAuxiliary2 = end.X - (end.X - start.X) / 3;

            // Three points in one PolyBezierSegment make one cubic segment.
            var points = new Point[3];
            points[0] = start with { X = xAuxiliary };
            points[1] = end with { X = xAuxiliary2 };
            points[2] = end;
            figure.Segments.Add(new PolyBezierSegment(points, true));

            // 创建PathGeometry并添加PathFigure
            var pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(figure);

            // 创建并绘制Path对象
            var path = new Shapes.Path
            {
                Stroke = brush,
                StrokeThickness = 2,
                Data = pathGeometry,
                IsHitTestVisible = false
            };
            canvas.Children.Add(path);

            // 计算单位向量
            var pLength = (end.Y - start.Y) / 7;
            // The head points from the second control point moved a seventh of the vertical span
            // back toward the start, so it leans with the curve's approach. In the example pLength
            // ≈ 12.9, and the direction runs from (200, 77.1) to (300, 90).
            var direction = end - (points[1] with { Y = points[1].Y - pLength });
            direction.Normalize();

            // 计算箭头的三个点
            var arrowLength = 10;
            var arrowWidth = 5;
            // The head reaches 10 back from end along direction, and its base spreads 5 to each
            // side, 10 wide in all.
            var arrowStart = end - direction * arrowLength;
            var perpendicular = new Vector(-direction.Y, direction.X) * arrowWidth;

            var arrowBase1 = arrowStart + perpendicular;
            var arrowBase2 = arrowStart - perpendicular;

            // 创建StreamGeometry
            var streamGeometry = new StreamGeometry();
            // The figure is filled and closed, and each of its three edges bows out by
            // cornerRadius through AddRoundedLine.
            using (var ctx = streamGeometry.Open())
            {
                ctx.BeginFigure(arrowBase1, isFilled: true, isClosed: true);

                AddRoundedLine(ctx, arrowBase1, end, cornerRadius);
                AddRoundedLine(ctx, end, arrowBase2, cornerRadius);
                AddRoundedLine(ctx, arrowBase2, arrowBase1, cornerRadius);
            }
            // Frozen once built, so the geometry can no longer be changed.
            streamGeometry.Freeze();

            var pathArrow = new Shapes.Path
            {
                Fill = brush,
                Data = streamGeometry,
                IsHitTestVisible = false
            };
            canvas.Children.Add(pathArrow);

            // 起点指示
            var origin = new Shapes.Ellipse
            {
                Width = 10,
                Height = 10,
                Stroke = brush,
                StrokeThickness = 3,
                Fill = Brushes.Transparent,
                IsHitTestVisible = false
            };
            // The 10×10 ring sits about the start before its shift. Going right, start moved +3
            // and the left edge is start − 7, so the ring spans 4 before to 6 after the original
            // point. Going left it spans 6 before to 4 after. start.Y − 5 centres it vertically.
            Canvas.SetLeft(origin, start.X < end.X ? start.X - (offset * 2 + 1) : start.X - offset);
            Canvas.SetTop(origin, start.Y - 5);
            canvas.Children.Add(origin);
        }

        /// <summary>
        /// Adds one edge as a quadratic Bézier ending at to, its control point at the edge midpoint
        /// moved radius units along the normal (-dir.Y, dir.X); a radius of 0 gives a straight
        /// edge.
        /// </summary>
        private void AddRoundedLine(StreamGeometryContext ctx, Point from, Point to, double radius)
        {
            var dir = to - from;
            dir.Normalize();
            var normal = new Vector(-dir.Y, dir.X);
            var control = new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2) + normal * radius;

            ctx.QuadraticBezierTo(control, to, isStroked: true, isSmoothJoin: false);
        }

        private Task PreGenerate()
        {
            // Sample content: six placeholder nodes, with nodes 1 and 4 aligned to the midline.
            Nodes = [
                new FlowDiagramNode()
                {
                    Id = 0,
                    Content = new OrderFlowInfoViewModel()
                },
                new FlowDiagramNode()
                {
                    Id = 1,
                    Content = new OrderFlowInfoViewModel(),
                    LineStartAlign = true,
                },
                new FlowDiagramNode()
                {
                    Id = 2,
                    Content = new OrderFlowInfoViewModel(),
                },
                new FlowDiagramNode()
                {
                    Id = 3,
                    Content = new OrderFlowInfoViewModel(),
                },
                new FlowDiagramNode()
                {
                    Id = 4,
                    Content = new OrderFlowInfoViewModel(),
                    LineStartAlign = true,
                },
                new FlowDiagramNode()
                {
                    Id = 5,
                    Content = new OrderFlowInfoViewModel(),
                }];

            // Green forward arrows, red branches to nodes 1 and 4, and a green return from 4 to 3.
            // The method runs synchronously and returns a completed Task.
            Arrows = [
                new FlowDiagramArrow()
                {
                    From = 0,
                    To = 2,
                    Color = Brushes.LimeGreen
                },
                new FlowDiagramArrow()
                {
                    From = 0,
                    To = 1,
                    Color = Brushes.Red
                },
                new FlowDiagramArrow()
                {
                    From = 1,
                    To = 2,
                    Color = Brushes.LimeGreen
                },
                new FlowDiagramArrow()
                {
                    From = 2,
                    To = 3,
                    Color = Brushes.LimeGreen
                },
                new FlowDiagramArrow()
                {
                    From = 3,
                    To = 5,
                    Color = Brushes.LimeGreen
                },
                new FlowDiagramArrow()
                {
                    From = 3,
                    To = 4,
                    Color = Brushes.Red
                },
                new FlowDiagramArrow()
                {
                    From = 4,
                    To = 3,
                    Color = Brushes.LimeGreen
                }];
            return Task.CompletedTask;
        }
    }
}
