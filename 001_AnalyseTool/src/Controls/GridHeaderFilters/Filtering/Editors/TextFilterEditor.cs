/*
 * Holds draft text, match mode and case sensitivity, and Apply copies them into the applied values
 * read by the text filters, trimming the text on the way. The filter is active only when the
 * applied text contains a non-blank character. Clear resets draft and applied values to empty
 * text, Equals and case-insensitive.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;
using AnalyseTool.DataObjects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors
{
    public class TextFilterEditor : ViewModelBase, IFilterEditor
    {
        private string _text;
        private TextMatchMode _matchMode;
        private bool _caseSensitive;

        private string _appliedText;
        private TextMatchMode _appliedMatchMode;
        private bool _appliedCaseSensitive;

        public string Text
        {
            get => _text;
            set { _text = value; OnPropertyChanged(); }
        }

        public TextMatchMode MatchMode
        {
            get => _matchMode;
            set { _matchMode = value; OnPropertyChanged(); }
        }

        public bool CaseSensitive
        {
            get => _caseSensitive;
            set { _caseSensitive = value; OnPropertyChanged(); }
        }

        public string AppliedText
        {
            get => _appliedText;
            private set { _appliedText = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsActive)); }
        }

        public TextMatchMode AppliedMatchMode
        {
            get => _appliedMatchMode;
            private set { _appliedMatchMode = value; OnPropertyChanged(); }
        }

        public bool AppliedCaseSensitive
        {
            get => _appliedCaseSensitive;
            private set { _appliedCaseSensitive = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Whitespace counts as blank, and Apply trims it anyway, so input such as "   " leaves the
        /// filter inactive.
        /// </summary>
        public bool IsActive => !string.IsNullOrWhiteSpace(AppliedText);

        public void Apply()
        {
            // A null draft stays null and keeps the filter inactive; "  abc " is stored as "abc",
            // so the surrounding spaces never reach the comparison.
            AppliedText = Text?.Trim();
            AppliedMatchMode = MatchMode;
            AppliedCaseSensitive = CaseSensitive;
        }

        public void Clear()
        {
            // The draft text becomes empty rather than null after a Clear.
            Text = "";
            AppliedText = "";
            MatchMode = TextMatchMode.Equals;
            AppliedMatchMode = TextMatchMode.Equals;
            CaseSensitive = false;
            AppliedCaseSensitive = false;
        }
    }
}
