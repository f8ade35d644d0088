/*
 * Binds the popup to a copy of the item, so typing never changes the caller's item. Save checks
 * the pattern first, and Cancel closes the popup without calling onSave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.SettingsPage.PopUp
{
    /// <summary>
    /// Edits a copy of a code schema; onSave gets the copy only when its pattern is a valid regex.
    /// </summary>
    public partial class CodeSchemaEditor : UserControl
    {
        private readonly CodeSchemaItemViewModel _item;
        private readonly Action<CodeSchemaItemViewModel> _onSave;

        public CodeSchemaEditor(CodeSchemaItemViewModel item, Action<CodeSchemaItemViewModel> onSave)
        {
            InitializeComponent();
            // The copy goes through ToCodeSchema and back, giving a new item with the same six
            // fields.
            _item = new CodeSchemaItemViewModel(item.ToCodeSchema());
            _onSave = onSave;
            DataContext = _item;
        }

        private void SaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            // A null pattern is checked as empty; when it is invalid, the error is shown and
            // onSave is not called.
            if (!CodeSchemaParser.IsPatternValid(_item.Pattern ?? "", out var error))
            {
                ErrorText.Text = error;
                return;
            }
            _onSave?.Invoke(_item);
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            PopUpHelper.ClosePopUp();
        }
    }
}
