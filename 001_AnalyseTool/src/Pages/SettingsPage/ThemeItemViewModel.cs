using AnalyseTool.DataObjects;
using AnalyseTool.Services;

namespace AnalyseTool.Pages.SettingsPage
{
    /// <summary>
    /// One theme choice; selecting it writes Application.Theme, which MainWindowViewModel hands to ThemeManager.
    /// </summary>
    public class ThemeItemViewModel : ViewModelBase
    {
        public string Name { get; }

        public ThemeItemViewModel(string themeName)
        {
            Name = themeName;
        }

        public bool IsSelected
        {
            get => Settings.Get["Application"]?["Theme"]?.ToObject<string>() == Name;
            set
            {
                if (value)
                    Settings.SetPath("Application.Theme", Name);
                OnPropertyChanged();
            }
        }
    }
}
