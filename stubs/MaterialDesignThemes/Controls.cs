// Stand-in for MaterialDesignThemes.Wpf: the controls, attached properties and enums AnalyseTool's XAML and C# use.
// PopupBox, Snackbar and SnackbarMessage get plain default templates (Themes/Generic.xaml); PackIcon draws nothing.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }
    }

    /// <summary>{materialDesign:PackIcon Kind=X} gives a PackIcon of that kind.</summary>
    [MarkupExtensionReturnType(typeof(PackIcon))]
    public class PackIconExtension : MarkupExtension
    {
        public PackIconKind Kind { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider) => new PackIcon { Kind = Kind };
    }

    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist));

        public static void SetHint(DependencyObject element, object value) => element.SetValue(HintProperty, value);

        public static object GetHint(DependencyObject element) => element.GetValue(HintProperty);
    }

    public class Card : ContentControl
    {
    }

    public enum PopupBoxPopupMode
    {
        Click,
    }

    /// <summary>A button (showing Content, or ⋮) that opens a popup holding PopupContent; IsPopupOpen follows the popup.</summary>
    [ContentProperty(nameof(PopupContent))]
    public class PopupBox : ContentControl
    {
        static PopupBox() => DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register(nameof(PopupContent), typeof(object), typeof(PopupBox));

        public static readonly DependencyProperty StaysOpenProperty =
            DependencyProperty.Register(nameof(StaysOpen), typeof(bool), typeof(PopupBox));

        public static readonly DependencyProperty PopupModeProperty =
            DependencyProperty.Register(nameof(PopupMode), typeof(PopupBoxPopupMode), typeof(PopupBox));

        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(PopupBox));

        public object PopupContent
        {
            get => GetValue(PopupContentProperty);
            set => SetValue(PopupContentProperty, value);
        }

        public bool StaysOpen
        {
            get => (bool)GetValue(StaysOpenProperty);
            set => SetValue(StaysOpenProperty, value);
        }

        public PopupBoxPopupMode PopupMode
        {
            get => (PopupBoxPopupMode)GetValue(PopupModeProperty);
            set => SetValue(PopupModeProperty, value);
        }

        public bool IsPopupOpen
        {
            get => (bool)GetValue(IsPopupOpenProperty);
            set => SetValue(IsPopupOpenProperty, value);
        }
    }

    /// <summary>
    /// Shows Message while IsActive. With a MessageQueue it takes the queue's messages one after another, each shown
    /// (IsActive) for its duration.
    /// </summary>
    [ContentProperty(nameof(Message))]
    public class Snackbar : Control
    {
        private DispatcherTimer _timer;

        static Snackbar() => DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));

        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(SnackbarMessage), typeof(Snackbar));

        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(Snackbar));

        /// <summary>The queue the Snackbar shows its messages from (MainWindow binds SnackBarHelper's).</summary>
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar),
                new PropertyMetadata(null, OnMessageQueueChanged));

        public SnackbarMessageQueue MessageQueue
        {
            get => (SnackbarMessageQueue)GetValue(MessageQueueProperty);
            set => SetValue(MessageQueueProperty, value);
        }

        public SnackbarMessage Message
        {
            get => (SnackbarMessage)GetValue(MessageProperty);
            set => SetValue(MessageProperty, value);
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue old) old.Enqueued -= bar.OnEnqueued;
            if (e.NewValue is SnackbarMessageQueue queue) queue.Enqueued += bar.OnEnqueued;
            bar.ShowNext();
        }

        // Enqueue may run on any thread; the bar shows on its own.
        private void OnEnqueued() => Dispatcher.BeginInvoke(new Action(ShowNext));

        /// <summary>Unless a message is showing, takes the queue's head and shows it for its duration, then the next.</summary>
        private void ShowNext()
        {
            // The countdown keeps running while the pointer is over the bar, and running the
            // action does not close the message. In Material Design in XAML, the queue pauses the
            // duration while the mouse is over the bar, and an action click dismisses the message.
            if (_timer is { IsEnabled: true }) return;
            var item = MessageQueue?.TakeNext();
            if (item == null) return;
            Message = new SnackbarMessage
            {
                Content = item.Content,
                ActionContent = item.ActionContent,
                ActionCommand = item.ActionHandler == null ? null : new HandlerCommand(() => item.ActionHandler(item.ActionArgument)),
            };
            SetCurrentValue(IsActiveProperty, true);
            if (_timer == null)
            {
                _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
                _timer.Tick += (_, _) =>
                {
                    _timer.Stop();
                    SetCurrentValue(IsActiveProperty, false);
                    ShowNext();
                };
            }
            _timer.Interval = item.Duration;
            _timer.Start();
        }

        private sealed class HandlerCommand : ICommand
        {
            private readonly Action _run;
            public HandlerCommand(Action run) => _run = run;
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => _run();
        }
    }

    /// <summary>Shows its Content with an action button (ActionContent, running ActionCommand) when ActionContent is set.</summary>
    public class SnackbarMessage : ContentControl
    {
        static SnackbarMessage() => DefaultStyleKeyProperty.OverrideMetadata(typeof(SnackbarMessage), new FrameworkPropertyMetadata(typeof(SnackbarMessage)));

        public static readonly DependencyProperty ActionContentProperty =
            DependencyProperty.Register(nameof(ActionContent), typeof(object), typeof(SnackbarMessage));

        public static readonly DependencyProperty ActionCommandProperty =
            DependencyProperty.Register(nameof(ActionCommand), typeof(ICommand), typeof(SnackbarMessage));

        public object ActionContent
        {
            get => GetValue(ActionContentProperty);
            set => SetValue(ActionContentProperty, value);
        }

        public ICommand ActionCommand
        {
            get => (ICommand)GetValue(ActionCommandProperty);
            set => SetValue(ActionCommandProperty, value);
        }
    }

    /// <summary>Light comes first so that an unset BaseTheme is not Dark.</summary>
    public enum BaseTheme
    {
        Light,
        Dark,
    }
}
