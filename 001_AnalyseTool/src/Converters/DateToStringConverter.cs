using System;
using System.Windows;
using System.Windows.Data;

namespace AnalyseTool.Converters
{
    /// <summary>
    /// DateTime → string 포맷 변환
    /// 사용 파라미터: ConverterParameter를 "yyyy-MM-dd HH:mm:ss" 등으로 넘기세요.
    /// </summary>
    public sealed class DateToStringConverter : IValueConverter
    {
        public object Convert(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and database nulls show as an empty string.
            if (value == null || value is DBNull) return string.Empty;

            if (value is DateTime dt)
            {
                // A non-string ConverterParameter falls back to this format.
                var fmt = parameter as string ?? "yyyy.MM.dd HH:mm:ss";
                // A Kind of Unspecified is treated as UTC and shifted to local time; Local values
                // stay unchanged.
                return dt.ToLocalTime().ToString(fmt, culture);
            }

            // 그 외 타입은 기본 동작
            return value.ToString();
        }

        public object ConvertBack(object value, Type t, object parameter, System.Globalization.CultureInfo culture)
            => Binding.DoNothing;
    }
}
