/*
 * Base for filters that test loaded items locally: an inactive filter passes everything, and only
 * items of type TItem reach the typed check.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.InMemory
{
    public abstract class InMemoryFilterBase<TEditor, TItem> : GridFilterBase<TEditor>
        where TEditor : class, IFilterEditor
    {
        protected InMemoryFilterBase(TEditor editor)
            : base(editor)
        {
        }

        public override bool IsMatch(object item)
        {
            if (!IsActive)
                return true;

            // Items of another type are let through, not hidden.
            if (item is not TItem typed)
                return true;

            return IsMatchTyped(typed);
        }

        protected abstract bool IsMatchTyped(TItem item);
    }
}
