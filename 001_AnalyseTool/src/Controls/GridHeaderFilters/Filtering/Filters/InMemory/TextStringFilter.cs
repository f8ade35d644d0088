/*
 * Filters in-memory items by a string picked from each item, using the editor's applied text,
 * match mode and case setting.
 */
using System;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.InMemory
{
    public sealed class TextStringFilter<TItem> : InMemoryFilterBase<TextFilterEditor, TItem>
    {
        private readonly Func<TItem, string> _selector;

        public TextStringFilter(Func<TItem, string> selector)
            : base(new TextFilterEditor())
        {
            _selector = selector ?? throw new ArgumentNullException(nameof(selector));
        }

        protected override bool IsMatchTyped(TItem item)
        {
            // Null item text and a null pattern both count as empty, so none of the comparisons
            // below sees null.
            var text = _selector(item) ?? "";
            var pattern = EditorVm.AppliedText ?? "";
            var comparison = EditorVm.AppliedCaseSensitive
                ? StringComparison.Ordinal
                : StringComparison.OrdinalIgnoreCase;

            // Comparison is ordinal, with or without case. Any mode other than the four named ones
            // tests containment, so "ab" is found in "xABy" when case sensitivity is off.
            return EditorVm.AppliedMatchMode switch
            {
                Core.Enums.TextMatchMode.Equals => string.Equals(text, pattern, comparison),
                Core.Enums.TextMatchMode.NotEquals => !string.Equals(text, pattern, comparison),
                Core.Enums.TextMatchMode.StartsWith => text.StartsWith(pattern, comparison),
                Core.Enums.TextMatchMode.EndsWith => text.EndsWith(pattern, comparison),
                _ => text.IndexOf(pattern, comparison) >= 0
            };
        }
    }
}
