/*
 * Attached bool property that moves keyboard focus to a control when it becomes true, with the
 * request queued at Input priority so it runs after pending loading and layout work.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace AnalyseTool.Services
{
    public static class FocusBehavior
    {
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached(
                "IsFocused",
                typeof(bool),
                typeof(FocusBehavior),
                new PropertyMetadata(false, OnIsFocusedChanged));

        public static void SetIsFocused(DependencyObject element, bool value)
            => element.SetValue(IsFocusedProperty, value);

        public static bool GetIsFocused(DependencyObject element)
            => (bool)element.GetValue(IsFocusedProperty);

        private static void OnIsFocusedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only Control-derived elements are handled.
            if (d is not Control control) return;

            // The callback runs only on a change, so focusing again needs the value to go false
            // and then true; setting false leaves focus unchanged.
            if ((bool)e.NewValue)
            {
                // Késleltetett fókusz kérés az Input prioritáson a XAML betöltés/layout után
                control.Dispatcher.InvokeAsync(() =>
                {
                    control.Focus();
                    Keyboard.Focus(control);
                }, DispatcherPriority.Input);
            }
        }
    }
}
