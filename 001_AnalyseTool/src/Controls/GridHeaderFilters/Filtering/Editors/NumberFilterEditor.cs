/*
 * Holds a draft number and match mode, and Apply copies them into the applied values that the
 * number filters read, adding the number as text for the pattern modes. The filter counts as
 * active only while an applied number exists. Clear returns both sets to no value and Equals.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.DataObjects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors
{
    public sealed class NumberFilterEditor : ViewModelBase, Core.IFilterEditor
    {
        private int? _value;
        private NumberMatchMode _mode;

        private int? _appliedValue;
        private NumberMatchMode _appliedMode;
        /// <summary>
        /// Never null: it starts empty, and Apply and Clear only assign an empty string or a
        /// number's text.
        /// </summary>
        private string _appliedText = "";

        public int? Value
        {
            get => _value;
            set { _value = value; OnPropertyChanged(); }
        }

        public NumberMatchMode Mode
        {
            get => _mode;
            set { _mode = value; OnPropertyChanged(); }
        }

        public int? AppliedValue
        {
            get => _appliedValue;
            private set { _appliedValue = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsActive)); }
        }

        public NumberMatchMode AppliedMode
        {
            get => _appliedMode;
            private set { _appliedMode = value; OnPropertyChanged(); }
        }

        public string AppliedText
        {
            get => _appliedText;
            private set { _appliedText = value; OnPropertyChanged(); }
        }

        public bool IsActive => AppliedValue.HasValue;

        private static bool IsNumericCompare(NumberMatchMode m) =>
            m is NumberMatchMode.Equals or NumberMatchMode.NotEquals or NumberMatchMode.Greater
                or NumberMatchMode.GreaterOrEqual or NumberMatchMode.Less or NumberMatchMode.LessOrEqual;

        public void Apply()
        {
            // The mode is stored even when no number is entered, but without an AppliedValue the
            // filter stays inactive.
            AppliedMode = Mode;
            if (!Value.HasValue)
            {
                AppliedValue = null;
                AppliedText = "";
                return;
            }

            AppliedValue = Value.Value;
            // Formatted with the current culture, as the in-memory filter formats item values, so
            // that StartsWith with 12 matches an item 1234.
            AppliedText = Value.Value.ToString();
        }

        public void Clear()
        {
            Value = null;
            Mode = NumberMatchMode.Equals;
            AppliedValue = null;
            AppliedMode = NumberMatchMode.Equals;
            AppliedText = "";
        }
    }
}
