using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AnalyseTool.Converters
{
    /// <summary>
    /// 진행률 바 너비 계산 Converter
    /// 입력값 0: 전체 너비 (Percentage % 또는 KPI 목표)
    /// 입력값 1: 현재 값 (Percentage longValue 또는 KPI 현재값)
    /// 출력: 전체 너비에 대한 진행 비율
    /// </summary>
    public class PercentageConverter : IMultiValueConverter
    {
        private static double ToDouble(object o, CultureInfo culture)
        {
            if (o == null) return 0d;
            // Any value that cannot be converted counts as 0, so bad input shows no progress
            // instead of throwing.
            try { return System.Convert.ToDouble(o, culture); } catch { return 0d; }
        }

        /// <summary>
        /// Returns a ratio, not a width, e.g. current 30 of 120 gives 0.25. It is not clamped: 150
        /// of 100 gives 1.5, and a negative current gives a negative ratio.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 2) return 0d;

            // 목표값이 없으면 "진행 없음"으로 처리
            double current = ToDouble(values[1], culture);
            double fullWidth = ToDouble(values[0], culture);

            // 목표 미설정 → 진행 없음
            if (fullWidth <= 0) return 0d;

            return (current / fullWidth); //  전체 너비와의 비율 반환
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class RectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
                    System.Globalization.CultureInfo culture)
        {
            // Both values must be boxed doubles; any other type, including an unset binding value,
            // makes the cast throw.
            return new Rect(0, 0, (double)values[0], (double)values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
                    System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
