/*
 * Picks a clear button's visibility from up to three bound values: whether there is text, whether
 * there is content, and an optional focus flag.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AnalyseTool.Converters
{   
    public class ClearButtonToVisConverter : IMultiValueConverter
    {
        public Visibility ContentEmptyVisibility {get;set;} = Visibility.Hidden;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool hasText;
            // If the first or second value is not a bool, for example an unset value during
            // binding setup, the button is shown.
            if (!(values[0] is bool text))
                return Visibility.Visible;

            hasText = text;

            if (!(values[1] is bool _))
                return Visibility.Visible;

            bool hasContent = (bool)values[1];

            if (!hasText)
                return Visibility.Collapsed;

            // An explicit false focus flag hides the button only when there is content; without
            // content the focus value is ignored.
            if (hasContent && values.Length > 2)
            {
                if (values[2] is bool hasFocus && !hasFocus)
                    return Visibility.Collapsed;
            }
            // Content with focus, or with no focus value, gives Visible; no content gives
            // ContentEmptyVisibility (Hidden by default).
            return hasContent ? Visibility.Visible : ContentEmptyVisibility;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
