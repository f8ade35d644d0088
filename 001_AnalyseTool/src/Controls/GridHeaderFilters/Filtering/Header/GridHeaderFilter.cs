/*
 * View model for one grid column header. It shows the header content, exposes a filter's editor
 * with apply and clear commands, and drives sorting through the shared filter set. Sort state
 * lives in the set, and each header copies Order from it whenever SortChanged fires. Applying or
 * clearing changes the filter and then calls Refresh on the set. The header text can come from a
 * binding that RefreshHeader evaluates on demand.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.DataObjects;
using AnalyseTool.Services;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Header
{
    public sealed class GridHeaderFilter : ViewModelBase
    {
        private readonly IGridFilterSet _set;
        private readonly IGridFilter _filter;
        /// <summary>
        /// Passed to SetSort along with Key; a blank value turns sorting off for this header.
        /// </summary>
        private readonly string _sortMemberPath;

        public string Key { get; }

        private object _headerContent;
        public object HeaderContent
        {
            get => _headerContent;
            private set { _headerContent = value; OnPropertyChanged(); }
        }

        public object FilterEditor { get; }
        public bool UseFiltering { get; }
        public bool UseOrder { get; }
        public bool ThreeStateOrder { get; }

        public bool IsActive => _filter?.IsActive ?? false;

        private bool _isPopupOpen;
        public bool IsPopupOpen
        {
            get => _isPopupOpen;
            set { _isPopupOpen = value; OnPropertyChanged(); }
        }

        private OrderType _order;
        public OrderType Order
        {
            get => _order;
            private set { _order = value; OnPropertyChanged(); }
        }

        public HeaderLayoutMode LayoutMode { get; }

        public HeaderButtonsVisibility ButtonsVisibility { get; }

        public ICommand ApplyCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand OrderCommand { get; }

        /// <summary>
        /// Kept as a RelayCommand, not an ICommand, so that RaiseCanExecuteChanged can be called
        /// when IsActive changes.
        /// </summary>
        private readonly RelayCommand _clearCmd;

        /// <summary>
        /// One host is reused for every RefreshHeader call, and the header binding is evaluated on
        /// it.
        /// </summary>
        private readonly BindingValueHost _headerEvalHost = new();
        private readonly BindingBase _headerBinding;
        private readonly object _headerFallback;
        private readonly RelayCommand _applyCmd;

        public GridHeaderFilter(
            IGridFilterSet set,
            string key,
            object headerContent,
            IGridFilter filter,
            bool useFilter,
            bool useSort,
            bool threeStateOrder,
            string sortMemberPath,
            HeaderLayoutMode layoutMode,
            HeaderButtonsVisibility buttonsVisibility,
            BindingBase headerBinding,
            object headerFallback)
        {
            _set = set;
            Key = key;
            HeaderContent = headerContent;
            _filter = filter;
            // Filtering needs a filter instance; without one, ApplyCommand does nothing and
            // FilterEditor is null.
            UseFiltering = useFilter && filter != null;
            FilterEditor = filter?.Editor;
            _sortMemberPath = sortMemberPath;
            UseOrder = useSort && !string.IsNullOrWhiteSpace(sortMemberPath);
            ThreeStateOrder = threeStateOrder;
            LayoutMode = layoutMode;
            ButtonsVisibility = buttonsVisibility;

            if (_filter != null)
                _filter.PropertyChanged += (_, __) =>
                {
                    OnPropertyChanged(nameof(IsActive));
                };

            // Order is read from the set on every sort change, so this header drops back to None
            // when another column becomes the sorted one.
            _set.SortChanged += (_, __) => SyncOrderFromSet();

            SyncOrderFromSet();

            // Applies the draft, refreshes the set, closes the popup and makes the clear command
            // recheck IsActive, its can-execute condition. _clearCmd is assigned only after this
            // line, hence the ?. operator.
            _applyCmd = new RelayCommand(_ =>
            {
                if (!UseFiltering) return;
                _filter.Apply(); _set.Refresh();
                IsPopupOpen = false;
                OnPropertyChanged(nameof(IsActive));
                _clearCmd?.RaiseCanExecuteChanged();
            });
            // Clear is enabled only while IsActive is true; after clearing it raises
            // CanExecuteChanged so the command turns itself off.
            _clearCmd = new RelayCommand(_ =>
            {
                if (_filter == null) return;
                _filter.Clear(); _set.Refresh();
                IsPopupOpen = false;
                OnPropertyChanged(nameof(IsActive));
                _clearCmd?.RaiseCanExecuteChanged();
            }, _ => IsActive);
            ApplyCommand = _applyCmd;
            ClearCommand = _clearCmd;

            OrderCommand = new RelayCommand(op =>
            {
                if (!UseOrder) return;
                // A parameter of type OrderType sets that order directly, with no cycling.
                if (op is OrderType fixedOrder)
                {
                    _set.SetSort(Key, fixedOrder, _sortMemberPath);
                    return;
                }

                // When another column is sorted, this header's order counts as None, so the first
                // click here starts with Ascending.
                var currentOrder = _set.ActiveSortKey == Key ? _set.ActiveOrder : OrderType.None;
                var newOrder = NextOrder(currentOrder);
                _set.SetSort(Key, newOrder, _sortMemberPath);
            });

            // IsActive меняется только у _filter. Подписка на Filter.PropertyChanged:
            if (_filter != null)
            {
                _filter.PropertyChanged += (_, e) =>
                {
                    // Reacts to the filter's IsActive, or to an empty name, which signals that any
                    // property may have changed, and updates the clear command's enabled state
                    // too.
                    if (e.PropertyName == nameof(IsActive) || string.IsNullOrEmpty(e.PropertyName))
                    {
                        OnPropertyChanged(nameof(IsActive));
                        _clearCmd?.RaiseCanExecuteChanged();
                    }
                };
            }

            _headerBinding = headerBinding;
            _headerFallback = headerFallback;
            // Runs last, after _headerBinding and _headerFallback are assigned, and replaces the
            // headerContent passed in with the binding's value or the fallback.
            RefreshHeader();
        }

        private void SyncOrderFromSet()
        {
            Order = _set.ActiveSortKey == Key ? _set.ActiveOrder : OrderType.None;
        }

        /// <summary>
        /// Three-state mode cycles Ascending, Descending, None and back; two-state mode flips
        /// between Ascending and Descending and treats None as a start at Ascending.
        /// </summary>
        private OrderType NextOrder(OrderType current)
        {
            if (ThreeStateOrder)
            {
                return current switch
                {
                    OrderType.Ascending => OrderType.Descending,
                    OrderType.Descending => OrderType.None,
                    _ => OrderType.Ascending
                };
            }

            return current == OrderType.Ascending
                ? OrderType.Descending
                : OrderType.Ascending;
        }

        public override string ToString() => HeaderContent?.ToString() ?? base.ToString();

        /// <summary>
        /// Пересчитывает HeaderContent из HeaderBinding.
        /// </summary>
        public void RefreshHeader()
        {
            if (_headerBinding == null)
            {
                HeaderContent = _headerFallback;
                return;
            }

            _headerEvalHost.BindingBase = _headerBinding;
            // Makes the binding expression on ValueProperty, if one exists, re-read its source so
            // the header shows current data; a null result falls back.
            BindingOperations.GetBindingExpressionBase(_headerEvalHost, BindingValueHost.ValueProperty)?.UpdateTarget();
            HeaderContent = _headerEvalHost.Value ?? _headerFallback;
        }
    }
}
