/*
 * Attached properties that let XAML give a TextBox a command run by the Return key with the box's
 * text, optionally clearing the box afterwards and disabling it while the command refuses that
 * text, plus an opt-in right-click copy to the clipboard. Setting EnterCommand wires the key,
 * text-change and CanExecuteChanged handlers. The CanExecuteChanged delegate is stored in a
 * private attached property on the same box, so replacing the command can unsubscribe exactly that
 * delegate. DisableOnCanExecuteFalse is only read when an update runs, so a new value takes effect
 * at the next text change, Return press or CanExecuteChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CodingSeb.Localization;

namespace AnalyseTool.Services
{
    public static class TextBoxBehaviors
    {
        /// <summary>
        /// Default null; all wiring happens in the change callback, and on elements that are not a
        /// TextBox the value is stored but nothing is attached.
        /// </summary>
        public static readonly DependencyProperty EnterCommandProperty =
            DependencyProperty.RegisterAttached(
                "EnterCommand",
                typeof(ICommand),
                typeof(TextBoxBehaviors),
                new PropertyMetadata(null, OnEnterCommandChanged));

        public static void SetEnterCommand(DependencyObject element, ICommand value)
        {
            element.SetValue(EnterCommandProperty, value);
        }

        public static ICommand GetEnterCommand(DependencyObject element)
        {
            return (ICommand)element.GetValue(EnterCommandProperty);
        }

        /// <summary>
        /// Holds the lambda subscribed to the current command's CanExecuteChanged; without this
        /// exact instance the old command could not be unsubscribed when EnterCommand changes.
        /// </summary>
        private static readonly DependencyProperty CanExecuteHandlerProperty =
            DependencyProperty.RegisterAttached(
                "CanExecuteHandler",
                typeof(EventHandler),
                typeof(TextBoxBehaviors),
                new PropertyMetadata(null));

        private static void SetCanExecuteHandler(DependencyObject element, EventHandler value)
        {
            element.SetValue(CanExecuteHandlerProperty, value);
        }

        private static EventHandler GetCanExecuteHandler(DependencyObject element)
        {
            return (EventHandler)element.GetValue(CanExecuteHandlerProperty);
        }

        private static void OnEnterCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox tb)
                return;

            // Előző parancs leiratkozása
            if (e.OldValue is ICommand oldCommand)
            {
                // A handler exists only if the old command was wired by this callback on this box,
                // so the null check skips the unsubscribe otherwise.
                var oldHandler = GetCanExecuteHandler(tb);
                if (oldHandler != null)
                {
                    oldCommand.CanExecuteChanged -= oldHandler;
                    SetCanExecuteHandler(tb, null);
                }
                // Removing the key and text handlers before they are added below keeps one
                // subscription each when one command replaces another.
                tb.PreviewKeyDown -= TextBox_PreviewKeyDown;
                tb.TextChanged -= TextBox_TextChanged;
            }

            // Új parancs feliratkozása
            if (e.NewValue is not ICommand newCommand)
                return;

            tb.PreviewKeyDown += TextBox_PreviewKeyDown;
            tb.TextChanged += TextBox_TextChanged;

            // The lambda captures this box and this command, so each box gets its own delegate,
            // which is why it is stored rather than recreated for removal.
            EventHandler handler = (_, _) =>
            {
                UpdateIsEnabled(tb, newCommand);
            };

            newCommand.CanExecuteChanged += handler;
            SetCanExecuteHandler(tb, handler);

            // Induló állapot beállítása
            UpdateIsEnabled(tb, newCommand);
        }

        // ===========================================
        // CLEAR TEXT AFTER ENTER 
        // ===========================================

        public static readonly DependencyProperty ClearTextOnEnterProperty =
            DependencyProperty.RegisterAttached(
                "ClearTextOnEnter",
                typeof(bool),
                typeof(TextBoxBehaviors),
                new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true, so a box is emptied after each successful Return unless set to false;
        /// the value is read at the moment of the key press.
        /// </summary>
        public static void SetClearTextOnEnter(DependencyObject element, bool value)
        {
            element.SetValue(ClearTextOnEnterProperty, value);
        }

        public static bool GetClearTextOnEnter(DependencyObject element)
        {
            return (bool)element.GetValue(ClearTextOnEnterProperty);
        }

        public static readonly DependencyProperty DisableOnCanExecuteFalseProperty =
            DependencyProperty.RegisterAttached(
                "DisableOnCanExecuteFalse",
                typeof(bool),
                typeof(TextBoxBehaviors),
                new PropertyMetadata(false));

        /// <summary>
        /// Defaults to false, which makes UpdateIsEnabled return before touching IsEnabled, so the
        /// box is never disabled by this behavior.
        /// </summary>
        public static void SetDisableOnCanExecuteFalse(DependencyObject element, bool value)
        {
            element.SetValue(DisableOnCanExecuteFalseProperty, value);
        }

        public static bool GetDisableOnCanExecuteFalse(DependencyObject element)
        {
            return (bool)element.GetValue(DisableOnCanExecuteFalseProperty);
        }

        /// <summary>
        /// Called from the CanExecuteChanged lambda, from every text change and from every Return
        /// press.
        /// </summary>
        private static void UpdateIsEnabled(TextBox? tb, ICommand command)
        {
            if (tb is null || command is null) return;

            // biztosan a UI threaden frissítünk
            if (!tb.Dispatcher.CheckAccess())
            {
                // CanExecuteChanged may be raised off the UI thread; reading Text or setting
                // IsEnabled there would throw, so the update is queued on the box's dispatcher and
                // this call returns.
                tb.Dispatcher.InvokeAsync(() => UpdateIsEnabled(tb, command));
                return;
            }

            if (!GetDisableOnCanExecuteFalse(tb))
                return;

            // The current text is the command parameter, the same value that Enter passes to
            // Execute. An empty box stays enabled: a disabled box takes no typing, so a command
            // that refuses empty text would lock it for good.
            bool can = command.CanExecute(tb.Text) || string.IsNullOrEmpty(tb.Text);
            // For a command that accepts only text starting with a digit: "" gives true through
            // the empty test, "7a" gives true through CanExecute, and "ab" gives false, which
            // disables the box.
            tb.IsEnabled = can;
        }

        private static void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var tb = (TextBox)sender;
            // The command is read from the attached property on each edit rather than captured, so
            // it is always the one currently set.
            var cmd = GetEnterCommand(tb);
            if (cmd is null)
                return;

            UpdateIsEnabled(tb, cmd);
        }

        private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Key.Return and Key.Enter share one enum value, so this matches the Enter key.
            if (e.Key != Key.Return)
                return;

            var tb = (TextBox)sender;
            // A read-only box never runs the command.
            if (tb.IsReadOnly)
                return;

            var cmd = GetEnterCommand(tb);
            if (cmd is null)
                return;

            // The text is captured before Execute so the command gets the value as typed, even
            // though the box may be cleared right after.
            string text = tb.Text;
            bool clearAfter = GetClearTextOnEnter(tb);

            // előbb megnézzük, mit szeretne a parancs
            if (cmd.CanExecute(text))
            {
                // With default settings, typing "ping" and pressing Return calls Execute("ping"),
                // empties the box, then re-evaluates with empty text, which the empty-text rule
                // keeps enabled.
                cmd.Execute(text);

                if (clearAfter)
                {
                    tb.Clear();
                }

                UpdateIsEnabled(tb, cmd);

                // Handling the event only on success stops that Return from reaching the TextBox;
                // a refused Return passes through untouched.
                e.Handled = true;
            }
            else
            {
                // Ha nem végrehajtható (null, vagy tiltó validátor), nem bántjuk a szöveget
                UpdateIsEnabled(tb, cmd);
            }
        }

        public static readonly DependencyProperty RightButtonCopyProperty =
            DependencyProperty.RegisterAttached(
                "RightButtonCopy",
                typeof(bool),
                typeof(TextBoxBehaviors),
                new PropertyMetadata(false, OnRightButtonCopy));

        /// <summary>
        /// Default false; setting true adds the right-button-up copy handler, setting false removes
        /// it.
        /// </summary>
        public static void SetRightButtonCopy(DependencyObject element, bool value)
        {
            element.SetValue(RightButtonCopyProperty, value);
        }

        public static bool GetRightButtonCopy(DependencyObject element)
        {
            return (bool)element.GetValue(RightButtonCopyProperty);
        }

        /// <summary>
        /// The handler is detached before it is attached, so false turns copying off and true never
        /// adds a second copy.
        /// </summary>
        private static void OnRightButtonCopy(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not TextBox tb)
                return;

            if (e.NewValue is not bool isEnabled)
                return;

            tb.PreviewMouseRightButtonUp -= TextBox_PreviewMouseRightButtonUp;
            if (isEnabled)
                tb.PreviewMouseRightButtonUp += TextBox_PreviewMouseRightButtonUp;
        }

        private static void TextBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var tb = (TextBox)sender;
            // The copy and notice are queued on the dispatcher, and Text is read when the queued
            // work runs, not when the button is released.
            tb.Dispatcher.InvokeAsync(() =>
            {
                Clipboard.SetText(tb.Text);
                // Empty or whitespace-only text is still passed to the clipboard but shows no
                // notice.
                if (!string.IsNullOrWhiteSpace(tb.Text))
                {
                    // The second argument to Loc.Tr is the default text used when no translation
                    // is found; the copied text is appended after it.
                    SnackBarHelper.ShowSnackBar("CopyBehavior", 
                        Loc.Tr("App.SnackBar.ClipboardSet", "Vágólapra másolva") + " : " + tb.Text, 
                        SnackBarMessageType.Info, 1);
                }
            });
        }
    }
}
