/*
 * Code-behind for the pop-up overlay. Its DataContext is the InternalPopUpArgs that drives the
 * layout. Button and backdrop clicks are turned into close and open-external events, each gated by
 * the matching args flag, leaving the actual closing or detaching to subscribers.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using AnalyseTool.DataObjects;

namespace AnalyseTool.PopUps {
    public partial class PopUpBaseLayer : IComponentConnector {
        public PopUpBaseLayer(InternalPopUpArgs args) {
            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // the args from the start. A null argument falls back to default settings.
            DataContext = args ?? new InternalPopUpArgs();
            InitializeComponent();
        }

        public event EventHandler? PopUpCloseInvoke;
        public event EventHandler? PopUpOpenExternalInvoke;

        public InternalPopUpArgs? Args => DataContext as InternalPopUpArgs;

        private InternalPopUpArgs? CurrentContext => DataContext as InternalPopUpArgs;

        private void PopUpOpenExternalButton_OnClick(object sender, RoutedEventArgs e) {
            // Clicks are ignored while external mode is disabled, so subscribers never see the
            // event in that state.
            if (!CurrentContext!.ExternalModeEnabled)
                return;

            PopUpOpenExternalInvoke?.Invoke(this, EventArgs.Empty);
        }

        private void PopUpClose_OnClick(object sender, RoutedEventArgs e) {
            if (!CurrentContext!.IsClosable)
                return;

            PopUpCloseInvoke?.Invoke(this, EventArgs.Empty);
        }

        private void PopUpBackground_OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            // A backdrop click closes only when both flags allow it; a non-closable pop-up ignores
            // the backdrop even if CloseOnBackDropClick is true.
            if (!CurrentContext!.CloseOnBackDropClick || !CurrentContext.IsClosable)
                return;

            PopUpCloseInvoke?.Invoke(this, EventArgs.Empty);
        }
    }
}
