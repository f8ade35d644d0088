/*
 * Keeps a case-insensitive table of column filters and one active sort, and applies both to a
 * collection view once AttachToView gives it one. The view's Filter predicate asks every
 * registered filter about each row. SetSort records the key, order and member path, raises
 * SortChanged and rebuilds the view's sort. Calls made before AttachToView only store state: the
 * sort is applied on attach, and Refresh does nothing until then.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.InMemory;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Sorting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering;

/// <summary>
/// In-memory twin of RemoteGridFilterSet: filters and sorts the rows already loaded, through the
/// collection view of the grid's items.
/// </summary>
public sealed class DataGridFilterSet<T> : IGridFilterSet, IEnumerable<IGridFilter>
{
    /// <summary>
    /// Registering a key again replaces its filter, and keys match regardless of case, so "Name"
    /// and "name" are one column.
    /// </summary>
    private readonly Dictionary<string, IGridFilter> _filters = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _naturalSortKeys = new(StringComparer.OrdinalIgnoreCase);
    private ICollectionView _view;
    private string _sortMemberPath;

    public event Action<string, OrderType> SortChanged;
    public string ActiveSortKey { get; private set; }
    public OrderType ActiveOrder { get; private set; } = OrderType.None;

    public void RegisterText(string key, Func<T, string> selector) => _filters[key] = new TextStringFilter<T>(selector);
    public void RegisterNumber(string key, Func<T, int?> selector) => _filters[key] = new NumberFilter<T>(selector);
    public void RegisterDateTime(string key, Func<T, DateTime?> selector) => _filters[key] = new DateTimeFilter<T>(selector);

    /// <summary>
    /// Sorting by this key compares text naturally, so "2" comes before "10".
    /// </summary>
    public void EnableNaturalSort(string key) => _naturalSortKeys.Add(key);

    public bool TryGetFilter(string key, out IGridFilter filter) => _filters.TryGetValue(key, out filter);

    /// <summary>
    /// A row is shown when every filter matches it; inactive filters match everything.
    /// </summary>
    public bool IsMatch(object item) => _filters.Values.All(f => f.IsMatch(item));

    public void AttachToView(ICollectionView view)
    {
        _view = view;
        _view.Filter = IsMatch;
        ApplySort();
    }

    public void Refresh() => _view?.Refresh();

    public void ClearAllFilters(bool refreshAfter = true)
    {
        foreach (var f in _filters.Values)
            f.Clear();

        if (refreshAfter)
            Refresh();
    }

    public void SetSort(string key, OrderType order, string sortMemberPath)
    {
        // With None the key becomes null, so SortChanged reports (null, None) whatever key was
        // passed.
        ActiveSortKey = order == OrderType.None ? null : key;
        ActiveOrder = order;
        _sortMemberPath = sortMemberPath;
        SortChanged?.Invoke(ActiveSortKey, ActiveOrder);
        ApplySort();
    }

    private void ApplySort()
    {
        if (_view == null) return;
        // Both sort mechanisms are reset first, so switching between natural and plain sorting
        // leaves no old comparer or description behind.
        if (_view is ListCollectionView list) list.CustomSort = null;
        _view.SortDescriptions.Clear();
        // A None order or a blank member path leaves the view unsorted after the reset.
        if (ActiveOrder == OrderType.None || string.IsNullOrWhiteSpace(_sortMemberPath)) return;

        var descending = ActiveOrder == OrderType.Descending;
        // Natural keys need a ListCollectionView because only it takes a CustomSort comparer; any
        // other view falls back to a SortDescription on the same path.
        if (_view is ListCollectionView natural && _naturalSortKeys.Contains(ActiveSortKey))
            natural.CustomSort = new ItemPropertyComparer(_sortMemberPath, descending);
        else
            _view.SortDescriptions.Add(new SortDescription(_sortMemberPath, descending ? ListSortDirection.Descending : ListSortDirection.Ascending));
    }

    public IEnumerator<IGridFilter> GetEnumerator() => _filters.Values.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
