/*
 * Filters in-memory items by a nullable integer picked from each item, comparing it with the
 * editor's applied number and mode.
 */
using System;
using System.Globalization;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.InMemory
{
    public sealed class NumberFilter<TItem> : InMemoryFilterBase<NumberFilterEditor, TItem>
    {
        private readonly Func<TItem, int?> _selector;

        public NumberFilter(Func<TItem, int?> selector)
            : base(new NumberFilterEditor())
        {
            _selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        protected override bool IsMatchTyped(TItem item)
        {
            // With no applied number there is no condition, so every item passes.
            int? threshold = EditorVm.AppliedValue;
            if (!threshold.HasValue)
                return true;

            var itemValue = _selector(item);
            // Once a number is applied, an item without a value never matches, not even for
            // NotEquals.
            if (!itemValue.HasValue)
                return false;

            int a = itemValue.Value;
            int t = threshold.Value;

            // The six comparison modes use the numbers directly. StartsWith and EndsWith compare
            // the item's current-culture text with the applied text, so item 1234 starts with 12
            // and ends with 34. Any other mode falls to the default and tests whether the text
            // contains the applied text, so 5123 contains 12.
            return EditorVm.AppliedMode switch
            {
                Core.Enums.NumberMatchMode.Equals => a == t,
                Core.Enums.NumberMatchMode.NotEquals => a != t,
                Core.Enums.NumberMatchMode.Greater => a > t,
                Core.Enums.NumberMatchMode.GreaterOrEqual => a >= t,
                Core.Enums.NumberMatchMode.Less => a < t,
                Core.Enums.NumberMatchMode.LessOrEqual => a <= t,
                Core.Enums.NumberMatchMode.StartsWith => a.ToString(CultureInfo.CurrentCulture).StartsWith(EditorVm.AppliedText, StringComparison.CurrentCulture),
                Core.Enums.NumberMatchMode.EndsWith => a.ToString(CultureInfo.CurrentCulture).EndsWith(EditorVm.AppliedText, StringComparison.CurrentCulture),
                _ => a.ToString(CultureInfo.CurrentCulture).IndexOf(EditorVm.AppliedText, StringComparison.CurrentCulture) >= 0
            };
        }
    }
}
