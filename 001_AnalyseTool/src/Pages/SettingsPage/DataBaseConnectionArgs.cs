/*
 * Bindable fields for one connection check: IsBusy, the server details, and the brush and icon
 * that show its outcome. Every setter notifies through SetField, so the page updates as each field
 * is filled.
 */
using AnalyseTool.DataObjects;
using MaterialDesignThemes.Wpf;
using System.Windows.Media;

namespace AnalyseTool.Pages.SettingsPage
{
    /// <summary>
    /// The result of one connection check on the settings page (MES, PA or the session server).
    /// </summary>
    public class DataBaseConnectionArgs : ViewModelBase
    {
        private bool _isBusy;
        private string _dataBase;
        private string _connectionId;
        private string _serverVersion;
        private string _dataSource;
        private string _workStation;
        private Brush _foreground;
        private PackIconKind _icon;

        public bool IsBusy { get => _isBusy; set => SetField(ref _isBusy, value); }
        public string DataBase { get => _dataBase; set => SetField(ref _dataBase, value); }
        public string ConnectionId { get => _connectionId; set => SetField(ref _connectionId, value); }
        public string ServerVersion { get => _serverVersion; set => SetField(ref _serverVersion, value); }
        public string DataSource { get => _dataSource; set => SetField(ref _dataSource, value); }
        public string WorkStation { get => _workStation; set => SetField(ref _workStation, value); }
        public Brush Foreground { get => _foreground; set => SetField(ref _foreground, value); }
        public PackIconKind Icon { get => _icon; set => SetField(ref _icon, value); }

        /// <summary>
        /// Resets the details and the brush before a new check. IsBusy and Icon keep their values,
        /// so the last check's icon stays until it is set again.
        /// </summary>
        public void Clear()
        {
            DataBase = null;
            ConnectionId = null;
            ServerVersion = null;
            DataSource = null;
            WorkStation = null;
            Foreground = null;
        }
    }
}
