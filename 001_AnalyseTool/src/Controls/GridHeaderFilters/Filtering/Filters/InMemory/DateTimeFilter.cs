/*
 * Filters in-memory items by a nullable date-time picked from each item, using the editor's
 * applied bounds.
 */
using System;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.InMemory
{
    public sealed class DateTimeFilter<TItem> : InMemoryFilterBase<DateTimeFilterEditor, TItem>
    {
        private readonly Func<TItem, DateTime?> _selector;

        public DateTimeFilter(Func<TItem, DateTime?> selector)
            : base(new DateTimeFilterEditor())
        {
            _selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        /// <summary>
        /// Items without a value never match an active filter. Outside range mode the value must
        /// equal the applied moment to the tick; in range mode both bounds are inclusive and a null
        /// bound is open.
        /// </summary>
        protected override bool IsMatchTyped(TItem item)
        {
            var value = _selector(item);
            if (!value.HasValue)
                return false;

            if (!EditorVm.AppliedUseRange)
                return value.Value == EditorVm.AppliedFrom!.Value;

            if (EditorVm.AppliedFrom.HasValue && value.Value < EditorVm.AppliedFrom.Value)
                return false;

            if (EditorVm.AppliedTo.HasValue && value.Value > EditorVm.AppliedTo.Value)
                return false;

            return true;
        }
    }
}
