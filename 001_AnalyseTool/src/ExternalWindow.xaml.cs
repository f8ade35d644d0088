using AnalyseTool.PopUps;
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool
{
    public partial class ExternalWindow : Window
    {
        /// <summary>
        /// Inicializál/ beállítja az ExternalWindow property-jeit
        /// </summary>
        /// <param name="args">A külső ablak címét, méreteit, korlátait és paddingját tartalmazó beállítások.</param>
        /// <param name="initCenter">Ha igaz, az ablak a fő ablak közepén nyílik meg, annak tulajdonában.</param>
        public ExternalWindow(InternalPopUpArgs args, bool initCenter = true)
        {
            // XAML values are applied inside InitializeComponent, so the settings below take
            // precedence over them.
            InitializeComponent();
            DataContext = args;
            Title = args.Title;
            Width = args.ExternalWindowWidth;
            Height = args.ExternalWindowHeight;
            // Zero or a negative value means no upper limit.
            MaxHeight = args.MaxHeight > 0 ? args.MaxHeight : double.PositiveInfinity;
            MaxWidth = args.MaxWidth > 0 ? args.MaxWidth : double.PositiveInfinity;
            // The minima include the padding: MinHeight 200 with Top 10 and Bottom 10 gives 220.
            // The maxima do not include it.
            MinHeight = args.MinHeight + args.ExternalWindowPadding.Top + args.ExternalWindowPadding.Bottom;
            MinWidth = args.MinWidth + args.ExternalWindowPadding.Left + args.ExternalWindowPadding.Right;

            if (initCenter)
            {
                // The window is owned by the main window and centred on it.
                Owner = Application.Current.MainWindow;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        /// <summary>
        /// Beállítja az ExternalWindow tartalmát
        /// </summary>
        /// <param name="content">DependencyObject, amit belepakolunk</param>
        public void SetContent(DependencyObject content)
        {
            // Can be called from any thread; Invoke blocks until the content is set on the UI
            // thread.
            Dispatcher.Invoke(() => { ExtContent.Content = content; });
        }
    }

    /// <summary>
    /// Egyéb POPup
    /// </summary>
    public class ExternalWindowData
    {
        /// <inheritdoc cref="ExternalWindow.Title"/>
        public string Title { get; set; }

        /// <inheritdoc cref="ExternalWindow.Content"/>
        public DependencyObject Content { get; set; }

        /// <summary>Maximalizálható legyen az ablak?</summary>
        public bool IsMaximizable { get; set; } = true;

        /// <summary>Minimalizálható legyen az ablak?</summary>
        public bool IsMinimizable { get; set; } = true;

        /// <summary>Teljes képernyős legyen az ablak?</summary>
        public bool IsFullscreen { get; set; }

        /// <summary>Bezárható legyen az ablak?</summary>
        public bool IsClosable { get; set; } = true;

        /// <summary>Átméretezhető legyen az ablak</summary>
        public bool IsResizable { get; set; } = true;

        /// <summary>Egy popup köré legyen rakva?</summary>
        public bool IsPopup { get; set; } = true;

        /// <summary>A Popup Horizontal Viselkedése</summary>
        public HorizontalAlignment PopupHorizontalAlignment { get; set; } = HorizontalAlignment.Center;

        /// <summary>A Popup Vertical Viselkedése</summary>
        public VerticalAlignment PopupVerticalAlignment { get; set; } = VerticalAlignment.Center;

        /// <summary>A Min és MaxButton után rakjon-e külsőablak gombot</summary>
        public bool UseExternalWindowButton { get; set; } = true; // külsőablak gomb a minimal/maximal után

        // Bezár gomb
        /// <summary>Rakjon-e bezáró gombot</summary>
        public bool UseCloseButton { get; set; } = true; // bezáró gomb a minimal/maximal után
    }
}
