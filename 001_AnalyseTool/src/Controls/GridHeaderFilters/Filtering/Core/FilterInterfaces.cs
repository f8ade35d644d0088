using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.DataBase.Query.Objects;
using System;
using System.ComponentModel;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;

/// <summary>
/// Editor view model of one column filter: pending input, committed by Apply, reset by Clear.
/// </summary>
public interface IFilterEditor : INotifyPropertyChanged
{
    bool IsActive { get; }
    void Apply();
    void Clear();
}

/// <summary>
/// One column filter as the header and the filter set see it.
/// </summary>
public interface IGridFilter : INotifyPropertyChanged
{
    bool IsActive { get; }
    object Editor { get; }
    bool IsMatch(object item);
    void Apply();
    void Clear();
}

/// <summary>
/// The filters and the single active sort of one grid.
/// </summary>
public interface IGridFilterSet
{
    void AttachToView(ICollectionView view);
    bool TryGetFilter(string key, out IGridFilter filter);
    void SetSort(string key, OrderType order, string sortMemberPath);
    event Action<string, OrderType> SortChanged;
    void Refresh();
    string ActiveSortKey { get; }
    OrderType ActiveOrder { get; }
}

/// <summary>
/// Takes a default sort from XAML without reloading.
/// </summary>
public interface IDefaultSortApplier
{
    void ApplyDefaultSort(string key, OrderType order, string sortMemberPath);
}

/// <summary>
/// A filter that turns itself into a SQL condition for one column.
/// </summary>
public interface IQueryFilterFactory
{
    QueryFilter CreateQueryFilter(string dbColumn);
}
