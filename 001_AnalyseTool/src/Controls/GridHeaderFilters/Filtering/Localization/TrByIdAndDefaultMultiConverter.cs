/*
 * Multi-binding converter that turns a translation id (first value) and fallback text (second)
 * into display text, falling back to that text, or an empty string, when the id is blank.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Localization
{
    using global::CodingSeb.Localization;
    using System.Windows.Data;

    public sealed class TrByIdAndDefaultMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Absent or non-string entries read as null, so a one-element array still converts.
            var id = values.Length > 0 ? values[0] as string : null;
            var def = values.Length > 1 ? values[1] as string : null;

            // Si pas d'id → on affiche juste le défaut
            if (string.IsNullOrWhiteSpace(id))
                return def ?? string.Empty;

            // CodingSeb : Tr(id, defaultText)
            return Loc.Tr(id, def);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }

}
