/*
 * Holds a code schema's six fields as bindable properties. The schema constructor copies them in,
 * each setter notifies the view through SetField, and ToCodeSchema copies them back into a new
 * CodeSchema. The item keeps no reference to the schema it came from, so edits reach storage only
 * through ToCodeSchema.
 */
using AnalyseTool.DataObjects;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.SettingsPage
{
    /// <summary>
    /// Editable copy of a stored CodeSchema, shown in the settings list and the CodeSchemaEditor.
    /// </summary>
    public class CodeSchemaItemViewModel : ViewModelBase
    {
        private int _priority;
        private string _name;
        private string _pattern;
        private string _returnGroup;
        /// <summary>
        /// An item made with the empty constructor starts enabled, while the other fields start at
        /// their defaults.
        /// </summary>
        private bool _isEnabled = true;
        private bool _ignoreCase;

        public CodeSchemaItemViewModel() { }

        public CodeSchemaItemViewModel(CodeSchema schema)
        {
            _priority = schema.Priority;
            _name = schema.Name;
            _pattern = schema.Pattern;
            _returnGroup = schema.ReturnGroup;
            _isEnabled = schema.IsEnabled;
            _ignoreCase = schema.IgnoreCase;
        }

        public int Priority { get => _priority; set => SetField(ref _priority, value); }
        public string Name { get => _name; set => SetField(ref _name, value); }
        public string Pattern { get => _pattern; set => SetField(ref _pattern, value); }
        public string ReturnGroup { get => _returnGroup; set => SetField(ref _returnGroup, value); }
        public bool IsEnabled { get => _isEnabled; set => SetField(ref _isEnabled, value); }
        public bool IgnoreCase { get => _ignoreCase; set => SetField(ref _ignoreCase, value); }

        /// <summary>
        /// Each call builds a new object, and CodeSchemaEditor also uses it to clone an item.
        /// </summary>
        public CodeSchema ToCodeSchema() => new CodeSchema
        {
            Priority = Priority,
            Name = Name,
            Pattern = Pattern,
            ReturnGroup = ReturnGroup,
            IsEnabled = IsEnabled,
            IgnoreCase = IgnoreCase
        };
    }
}
