/*
 * Evaluates an arbitrary binding from code: assigning BindingBase attaches that binding to Value,
 * so Value then holds the binding's current result, and assigning null detaches it and resets
 * Value to null.
 */
using System.Windows;
using System.Windows.Data;

namespace AnalyseTool.Services
{
    public sealed class BindingValueHost : FrameworkElement
    {
        public static readonly DependencyProperty BindingBaseProperty =
            DependencyProperty.Register(
                nameof(BindingBase),
                typeof(BindingBase),
                typeof(BindingValueHost),
                new PropertyMetadata(null, OnBindingBaseChanged));

        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(
                nameof(Value),
                typeof(object),
                typeof(BindingValueHost));

        public BindingBase? BindingBase
        {
            get => (BindingBase?)GetValue(BindingBaseProperty);
            set => SetValue(BindingBaseProperty, value);
            
        }

        public object? Value
        {
            get => GetValue(ValueProperty);
            // The binding writes Value through the dependency property system, not through this
            // setter, so only the clearing path below calls it.
            private set => SetValue(ValueProperty, value);
        }

        private static void OnBindingBaseChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var host = (BindingValueHost)d;

            // Any value that is not a BindingBase, including null, takes the else branch.
            if (e.NewValue is BindingBase bindingBase)
            {
                BindingOperations.SetBinding(
                    host,
                    ValueProperty,
                    bindingBase);
            }
            else
            {
                BindingOperations.ClearBinding(host, ValueProperty);
                host.Value = null;
            }
        }
    }
}
