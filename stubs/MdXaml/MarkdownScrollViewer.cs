// Stand-in for MdXaml's MarkdownScrollViewer: holds the Markdown text and shows it as plain text (no rendering).
using System.Windows;
using System.Windows.Controls;

namespace MdXaml
{
    public class MarkdownScrollViewer : ScrollViewer
    {
        private string _markdown;

        public string Markdown
        {
            get => _markdown;
            set
            {
                _markdown = value;
                Content = new TextBlock { Text = value, TextWrapping = TextWrapping.Wrap };
            }
        }
    }
}
