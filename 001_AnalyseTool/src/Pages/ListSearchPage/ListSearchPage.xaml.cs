/*
 * Code-behind for a search page whose text box is mirrored by a line-number gutter that numbers
 * only non-blank lines and scrolls with the text box. Text typed by the user or set through
 * SetListTextBox raises TextChanged, which rebuilds the gutter.
 */
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace AnalyseTool.Pages.ListSearchPage;

/// <summary>
///     Interaction logic for ListSearchPage.xaml
/// </summary>
public partial class ListSearchPage
{
    private ListSearchPageViewModel Model => DataContext as ListSearchPageViewModel;


    public ListSearchPage()
    {
        InitializeComponent();
    }


    private void SearchTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
    {
        UpdateLineNumbers();
    }


    private void SearchTextBox_OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        // The gutter takes the text box's vertical offset so both stay aligned while scrolling.
        Dispatcher.Invoke(() => { TextBoxLineNumbers.ScrollToVerticalOffset(SearchTextBox.VerticalOffset); });
    }

    private void UpdateLineNumbers()
    {
        var text = SearchTextBox.Text;
        var lines = text.Split('\n');
        // Split on an empty string returns one empty element, so empty text is treated as zero
        // lines and the gutter is left empty.
        var lineCount = string.IsNullOrEmpty(text) ? 0 : lines.Length;
        var builder = new StringBuilder();
        var index = 1;
        for (int i = 1; i <= lineCount; i++)
        {
            // Blank lines get a space in the gutter and do not advance the counter. For example,
            // "a\n\nb" gives a gutter of "1", " ", "2".
            if (string.IsNullOrWhiteSpace(lines[i - 1]))
            {
                builder.AppendLine(" ");
            }
            else
            {
                builder.AppendLine(index.ToString());
                ++index;
            }
            
        }

        TextBoxLineNumbers.Text = builder.ToString();
        SearchTextBox.Text = text ?? "";
    }
    

    public void SetListTextBox(string[] lines)
    {
        // The lines are joined with "\n", the same separator UpdateLineNumbers splits on.
        Dispatcher.Invoke(() => { SearchTextBox.Text = string.Join("\n", lines); });
    }

    private void ViewPopUpButton_OnClick(object sender, RoutedEventArgs e)
    {
        ViewPopUpBox.IsPopupOpen = true;
    }
}
