using System.Windows;

namespace AnalyseTool.Controls
{
    public enum MsgBoxButtons { Ok, YesNo, YesNoCancel }

    public enum MsgBoxType { Error, Warning, Question }

    public class MsgBoxArgs
    {
        public string Caption { get; set; }
        public string Message { get; set; }
        public MsgBoxButtons Buttons { get; set; }
        public MsgBoxType Type { get; set; }
    }

    /// <summary>
    /// Modal message box, shown through the system one. DialogResult is true for OK and Yes,
    /// false for No, null for Cancel or a closed box.
    /// </summary>
    public class MsgBox(MsgBoxArgs args, Window owner = null)
    {
        public bool? DialogResult { get; private set; }

        public bool? ShowDialog()
        {
            var buttons = args.Buttons switch { MsgBoxButtons.YesNo => MessageBoxButton.YesNo, MsgBoxButtons.YesNoCancel => MessageBoxButton.YesNoCancel, _ => MessageBoxButton.OK };
            var image = args.Type switch { MsgBoxType.Error => MessageBoxImage.Error, MsgBoxType.Warning => MessageBoxImage.Warning, _ => MessageBoxImage.Question };
            var result = owner != null
                ? MessageBox.Show(owner, args.Message, args.Caption, buttons, image)
                : MessageBox.Show(args.Message, args.Caption, buttons, image);
            DialogResult = result is MessageBoxResult.OK or MessageBoxResult.Yes ? true : result == MessageBoxResult.No ? false : null;
            return DialogResult;
        }
    }
}
