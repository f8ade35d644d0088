/*
 * Backs the search-history popup. SrcUnits supplies the list, and SelectedUnit holds the current
 * pick. Both properties raise PropertyChanged on every set. The constructor subscribes to its own
 * PropertyChanged event, so each change to SelectedUnit is forwarded through OnUnitSelected
 * together with the new item, which may be null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp
{
    public class UnitSearchHistoryPopUpViewModel : INotifyPropertyChanged
    {
        private UnitSearchHistoryItem _selectedUnit;
        private List<UnitSearchHistoryItem> _srcUnits = new List<UnitSearchHistoryItem>();

        public List<UnitSearchHistoryItem> SrcUnits
        {
            get => _srcUnits;
            // Raises PropertyChanged even when the same value is assigned again. Reassigning
            // SelectedUnit therefore fires OnUnitSelected again.
            set { _srcUnits = value; OnPropertyChanged(nameof(SrcUnits)); }
        }

        public UnitSearchHistoryItem SelectedUnit
        {
            get => _selectedUnit;
            set { _selectedUnit = value; OnPropertyChanged(nameof(SelectedUnit)); }
        }

        public event EventHandler<UnitSearchHistoryItem> OnUnitSelected;

        public UnitSearchHistoryPopUpViewModel()
        {
            // Attached at construction, so the handler runs before any subscriber that is added
            // later.
            PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(SelectedUnit))
                    OnUnitSelected?.Invoke(this, SelectedUnit);
            };
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetField<T>(ref T field,
            T value,
            [CallerMemberName] string propertyName = null)
        {
            // Compares with the type's default comparer. When the value is equal, nothing is
            // stored or raised, and the method returns false.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
