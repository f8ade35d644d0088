/*
 * Markup extension that gives XAML the values of an enum as an Array. It unwraps a nullable enum
 * type first, so OrderType? yields the OrderType values. A missing or non-enum type throws.
 */
using System;
using System.Windows.Markup;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Utils
{
    [MarkupExtensionReturnType(typeof(Array))]
    public sealed class EnumValuesExtension : MarkupExtension
    {
        public Type? EnumType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (EnumType is null)
                throw new InvalidOperationException("EnumType is required.");

            var t = Nullable.GetUnderlyingType(EnumType) ?? EnumType;

            if (!t.IsEnum)
                throw new InvalidOperationException("EnumType must be an enum.");

            return Enum.GetValues(t);
        }
    }
}
