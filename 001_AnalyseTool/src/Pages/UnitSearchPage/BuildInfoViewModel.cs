/*
 * Holds display values for one build entry as settable properties, with no change notification.
 * BuildCount renders BuildCountInt, which starts at 1. RowHeaderBrush gives a half-transparent red
 * when Removed holds any non-blank text, and a half-transparent blue otherwise.
 */
using System.Windows.Media;
using MaterialDesignThemes.Wpf;

namespace AnalyseTool.Pages.UnitSearchPage;

public class BuildInfoViewModel
{
    public PackIconKind PartIcon { get; set; }

    public string LongStatusText { get; set; }

    public string UnitId { get; set; }

    public string UnitIdType { get; set; }

    public string Created { get; set; }

    public string Removed { get; set; }

    public string Order { get; set; }

    public string PartName { get; set; }

    public string BuildCount => BuildCountInt.ToString();

    public Brush RowHeaderBrush
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(Removed))
            {
                return new SolidColorBrush(Color.FromArgb(125, 255, 40, 00));
            }
            else
            {
                return new SolidColorBrush(Color.FromArgb(125, 00, 40, 255));
            }
        }
    }

    public int BuildCountInt { get; set; } = 1;
}
