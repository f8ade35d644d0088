// Stand-in for ICSharpCode.AvalonEdit's TextEditor: a TextBox (Text, IsReadOnly, scroll bar visibilities)
// that also holds the line-number switch and the highlighting definition; it does no highlighting.
using System.Windows.Controls;
using System.Windows.Markup;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : TextBox
    {
        public bool ShowLineNumbers { get; set; }

        public IHighlightingDefinition SyntaxHighlighting { get; set; }
    }
}
