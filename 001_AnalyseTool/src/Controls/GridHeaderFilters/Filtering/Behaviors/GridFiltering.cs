/*
 * Attached properties turn on header filtering and sorting for a WPF DataGrid. Any property change
 * on a grid, its Loaded event or a new ItemsSource runs Apply. Apply attaches the grid's
 * IGridFilterSet to the default collection view and builds one GridHeaderFilter for each keyed
 * column that filters or sorts. It stores that view model on the column through HeaderVm, sets the
 * shared header template and hands the first default order to the set. Enabled grids sit in a
 * weak-reference registry under a lock, so RefreshAllRegisteredGrids can re-layout every grid
 * still alive.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Header;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Behaviors;

public static class GridFiltering
{
    /// <summary>
    /// Looked up with TryFindResource from the grid, so any resource scope above the grid can
    /// supply it. If it is missing, view models are still attached but column templates stay as
    /// they are.
    /// </summary>
    public const string ColumnHeaderTemplateResourceKey = "GridHeaderFilterColumnHeaderTemplate";

    /// <summary>
    /// Guards every read and write of _registeredGrids, since RefreshAllRegisteredGrids is public
    /// and may be called from any thread.
    /// </summary>
    private static readonly object _gridsSync = new();

    // Live DataGrids that use GridFiltering.IsEnabled (weak refs; dead entries are pruned).
    private static readonly List<WeakReference<DataGrid>> _registeredGrids = new();

    /// <summary>
    /// False by default. While false, Apply returns before registering the grid or touching any
    /// column, even when other properties change.
    /// </summary>
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(GridFiltering),
            new PropertyMetadata(false, OnChanged));

    public static readonly DependencyProperty FilterSetProperty =
        DependencyProperty.RegisterAttached(
            "FilterSet", typeof(IGridFilterSet), typeof(GridFiltering),
            new PropertyMetadata(null, OnChanged));

    /// <summary>
    /// Key, UseFilter, UseSort, ThreeStateSort and DefaultOrder are read from columns. OnChanged
    /// acts only when its target is a DataGrid, so setting one of them on a column takes effect at
    /// the grid's next Apply.
    /// </summary>
    public static readonly DependencyProperty KeyProperty =
        DependencyProperty.RegisterAttached(
            "Key", typeof(string), typeof(GridFiltering),
            new PropertyMetadata(null, OnChanged));

    /// <summary>
    /// Null means automatic: the column filters only when the filter set holds a filter for its
    /// key.
    /// </summary>
    public static readonly DependencyProperty UseFilterProperty =
        DependencyProperty.RegisterAttached(
            "UseFilter", typeof(bool?), typeof(GridFiltering),
            new PropertyMetadata(null, OnChanged));

    /// <summary>
    /// Null means automatic: the column sorts only when a sort member path can be resolved for it.
    /// </summary>
    public static readonly DependencyProperty UseSortProperty =
        DependencyProperty.RegisterAttached(
            "UseSort", typeof(bool?), typeof(GridFiltering),
            new PropertyMetadata(null, OnChanged));

    public static readonly DependencyProperty ThreeStateSortProperty =
        DependencyProperty.RegisterAttached(
            "ThreeStateSort", typeof(bool), typeof(GridFiltering),
            new PropertyMetadata(true, OnChanged));

    public static readonly DependencyProperty MultiSortProperty =
        DependencyProperty.RegisterAttached(
            "MultiSort", typeof(bool), typeof(GridFiltering),
            new PropertyMetadata(false, OnChanged));

    /// <summary>
    /// Has no change callback, so storing a view model here never starts another Apply.
    /// </summary>
    public static readonly DependencyProperty HeaderVmProperty =
        DependencyProperty.RegisterAttached(
            "HeaderVm", typeof(GridHeaderFilter), typeof(GridFiltering),
            new PropertyMetadata(null));


    public static readonly DependencyProperty DefaultOrderProperty =
    DependencyProperty.RegisterAttached(
        "DefaultOrder",
        typeof(OrderType),
        typeof(GridFiltering),
        new PropertyMetadata(OrderType.None, OnChanged));

    /// <summary>
    /// Read from the grid, not the column, so every header of one grid shares this mode and the
    /// HeaderButtonsVisibility value.
    /// </summary>
    public static readonly DependencyProperty HeaderLayoutModeProperty =
    DependencyProperty.RegisterAttached(
        "HeaderLayoutMode",
        typeof(HeaderLayoutMode),
        typeof(GridFiltering),
        new PropertyMetadata(HeaderLayoutMode.Docked, OnChanged));

    public static readonly DependencyProperty HeaderButtonsVisibilityProperty =
        DependencyProperty.RegisterAttached(
            "HeaderButtonsVisibility",
            typeof(HeaderButtonsVisibility),
            typeof(GridFiltering),
            new PropertyMetadata(HeaderButtonsVisibility.Always, OnChanged));

    /// <summary>
    /// Invalidates and re-layouts every live filtered grid.
    /// Does not replace ObservableCollection / new ItemsSource instances.
    /// </summary>
    public static void RefreshAllRegisteredGrids()
    {
        List<DataGrid> live;
        lock (_gridsSync)
        {
            live = new List<DataGrid>(_registeredGrids.Count);
            // Walks backwards so that RemoveAt does not shift entries that are still to be
            // visited.
            for (var i = _registeredGrids.Count - 1; i >= 0; i--)
            {
                if (!_registeredGrids[i].TryGetTarget(out var g) || g is null)
                {
                    _registeredGrids.RemoveAt(i);
                    continue;
                }

                live.Add(g);
            }
        }

        // The refresh runs after the lock is released, so layout code never runs while other
        // threads wait on it.
        foreach (var grid in live)
        {
            // A grid may only be touched on its dispatcher's thread. From another thread the work
            // is queued, and this method returns before it runs.
            if (grid.Dispatcher.CheckAccess())
            {
                grid.InvalidateVisual();
                grid.UpdateLayout();
            }
            else
            {
                grid.Dispatcher.BeginInvoke(new Action(() =>
                {
                    grid.InvalidateVisual();
                    grid.UpdateLayout();
                }));
            }
        }
    }

    /// <summary>
    /// Dead entries are pruned first, then the grid is matched by reference. Repeated Apply calls
    /// on one grid therefore leave a single entry.
    /// </summary>
    private static void RegisterGrid(DataGrid grid)
    {
        if (grid is null) return;
        lock (_gridsSync)
        {
            for (var i = _registeredGrids.Count - 1; i >= 0; i--)
            {
                if (!_registeredGrids[i].TryGetTarget(out var g) || g is null)
                    _registeredGrids.RemoveAt(i);
            }

            foreach (var wr in _registeredGrids)
            {
                if (wr.TryGetTarget(out var g) && ReferenceEquals(g, grid))
                    return;
            }

            _registeredGrids.Add(new WeakReference<DataGrid>(grid));
        }
    }

    public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);
    public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

    public static void SetFilterSet(DependencyObject element, IGridFilterSet value) => element.SetValue(FilterSetProperty, value);
    public static IGridFilterSet GetFilterSet(DependencyObject element) => (IGridFilterSet)element.GetValue(FilterSetProperty);

    public static void SetKey(DependencyObject element, string value) => element.SetValue(KeyProperty, value);
    public static string GetKey(DependencyObject element) => (string)element.GetValue(KeyProperty);

    public static void SetUseFilter(DependencyObject element, bool? value) => element.SetValue(UseFilterProperty, value);
    public static bool? GetUseFilter(DependencyObject element) => (bool?)element.GetValue(UseFilterProperty);

    public static void SetUseSort(DependencyObject element, bool? value) => element.SetValue(UseSortProperty, value);
    public static bool? GetUseSort(DependencyObject element) => (bool?)element.GetValue(UseSortProperty);

    public static void SetThreeStateSort(DependencyObject element, bool value) => element.SetValue(ThreeStateSortProperty, value);
    public static bool GetThreeStateSort(DependencyObject element) => (bool)element.GetValue(ThreeStateSortProperty);

    public static void SetMultiSort(DependencyObject element, bool value) => element.SetValue(MultiSortProperty, value);
    public static bool GetMultiSort(DependencyObject element) => (bool)element.GetValue(MultiSortProperty);

    public static void SetHeaderVm(DependencyObject element, GridHeaderFilter value) => element.SetValue(HeaderVmProperty, value);
    public static GridHeaderFilter GetHeaderVm(DependencyObject element) => (GridHeaderFilter)element.GetValue(HeaderVmProperty);

    public static void SetDefaultOrder(DependencyObject element, OrderType value)
  => element.SetValue(DefaultOrderProperty, value);

    public static OrderType GetDefaultOrder(DependencyObject element)
        => (OrderType)element.GetValue(DefaultOrderProperty);

    public static void SetHeaderLayoutMode(DependencyObject element, HeaderLayoutMode value)
        => element.SetValue(HeaderLayoutModeProperty, value);

    public static HeaderLayoutMode GetHeaderLayoutMode(DependencyObject element)
        => (HeaderLayoutMode)element.GetValue(HeaderLayoutModeProperty);

    public static void SetHeaderButtonsVisibility(DependencyObject element, HeaderButtonsVisibility value)
        => element.SetValue(HeaderButtonsVisibilityProperty, value);

    public static HeaderButtonsVisibility GetHeaderButtonsVisibility(DependencyObject element)
        => (HeaderButtonsVisibility)element.GetValue(HeaderButtonsVisibilityProperty);

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is DataGrid grid)
        {
            // Removing before adding keeps exactly one subscription, however many properties
            // change or Loaded fires.
            grid.Loaded -= GridOnLoaded;
            grid.Loaded += GridOnLoaded;
            grid.Unloaded -= GridOnUnloaded;
            grid.Unloaded += GridOnUnloaded;

            var dpd = System.ComponentModel.DependencyPropertyDescriptor.FromProperty(
                ItemsControl.ItemsSourceProperty, typeof(DataGrid));
            dpd.RemoveValueChanged(grid, GridOnItemsSourceChanged);
            // ItemsSource has no changed event, so it is observed through the property descriptor.
            // A new source needs the filter set attached to its new view. The descriptor holds the
            // grid strongly, so Unloaded removes the handler and Loaded adds it again.
            dpd.AddValueChanged(grid, GridOnItemsSourceChanged);

            Apply(grid);
        }
    }

    private static void GridOnLoaded(object? sender, RoutedEventArgs e)
    {
        // A grid loaded again after Unloaded observes ItemsSource again before Apply runs.
        if (sender is DataGrid grid) OnChanged(grid, default);
    }

    private static void GridOnUnloaded(object? sender, RoutedEventArgs e)
    {
        if (sender is DataGrid grid)
            System.ComponentModel.DependencyPropertyDescriptor.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid))
                .RemoveValueChanged(grid, GridOnItemsSourceChanged);
    }

    private static void GridOnItemsSourceChanged(object? sender, EventArgs e)
    {
        if (sender is DataGrid grid) Apply(grid);
    }

    private static void Apply(DataGrid grid)
    {
        // IsEnabled is checked before registration, so a disabled grid never enters the refresh
        // registry.
        if (!GetIsEnabled(grid)) return;
        RegisterGrid(grid);

        var set = GetFilterSet(grid);
        if (set is null) return;

        // A null ItemsSource yields no default view, so attaching waits for the ItemsSource change
        // handler.
        var view = CollectionViewSource.GetDefaultView(grid.ItemsSource);
        if (view is not null) set.AttachToView(view);

        // ✅ Resources üzerinden template bul
        var headerTemplate = grid.TryFindResource(ColumnHeaderTemplateResourceKey) as DataTemplate;

        foreach (var col in grid.Columns)
        {
            // A column without Key uses its text header as the key.
            var key = GetKey(col) ?? col.Header as string;
            // For example, a column whose Header is a TextBlock and that has no Key gets no key
            // and is left untouched.
            if (string.IsNullOrWhiteSpace(key)) continue;

            // A view model from an earlier Apply is kept and only the template is restored. Later
            // changes to this column's Key, UseFilter or UseSort therefore do not rebuild its
            // header.
            if (GetHeaderVm(col) is not null)
            {
                if (headerTemplate is not null && !ReferenceEquals(col.HeaderTemplate, headerTemplate))
                    col.HeaderTemplate = headerTemplate;
                continue;
            }

            // filter entry bul (null olabilir)
            set.TryGetFilter(key, out var filter);

            // Once written back here, SortMemberPath makes later resolves return it at step 1.
            var sortInfo = ResolveSortMemberPath(col);

            if (!string.IsNullOrWhiteSpace(sortInfo))
                col.SortMemberPath = sortInfo;

            // Example: a column with header "Name" and a binding path "Customer.Name", with no Key
            // and no UseFilter or UseSort, in a set without a "Name" filter. Its SortMemberPath
            // becomes "Customer.Name", useFilter is false and useSort is true.
            bool useFilter = GetUseFilter(col) ?? (filter is not null);
            bool useSort = GetUseSort(col) ?? !string.IsNullOrWhiteSpace(sortInfo);

            var layoutMode = GetHeaderLayoutMode(grid);
            var buttonsVisibility = GetHeaderButtonsVisibility(grid);

            // A column that neither filters nor sorts gets no view model and keeps its own header
            // template.
            if (useFilter || useSort)
            {
                var vm = new GridHeaderFilter(
                    set: set,
                    key: key,
                    headerContent: col.Header,
                    filter: filter,
                    useFilter: useFilter,
                    useSort: useSort,
                    threeStateOrder: GetThreeStateSort(col),
                    sortMemberPath: sortInfo,
                    layoutMode: layoutMode,
                    buttonsVisibility: buttonsVisibility,
                    headerBinding: BindingOperations.GetBindingBase(col, DataGridColumn.HeaderProperty),
                    headerFallback: col.Header);

                SetHeaderVm(col, vm);

                if (headerTemplate is not null)
                    col.HeaderTemplate = headerTemplate;
            }
        }

        // Apply default sort
        foreach (var col in grid.Columns)
        {
            // Only the first column with a non-blank key and a DefaultOrder other than None is
            // used, since both branches return. This runs on every Apply, so each Loaded, property
            // change or new ItemsSource sets that sort again.
            var key = GetKey(col) ?? col.Header as string;
            if (string.IsNullOrWhiteSpace(key))
                continue;

            var defaultOrder = GetDefaultOrder(col);
            if (defaultOrder == OrderType.None)
                continue;

            var sortMemberPath = ResolveSortMemberPath(col);

            // A set that implements IDefaultSortApplier takes over default sorting; otherwise the
            // plain SetSort is used.
            if (set is IDefaultSortApplier defaultSortApplier)
            {
                defaultSortApplier.ApplyDefaultSort(key, defaultOrder, sortMemberPath);
                return;
            }

            set.SetSort(key, defaultOrder, sortMemberPath);
            return;
        }
    }

    /// <summary>
    /// Returns null for columns without an explicit SortMemberPath that are not bound columns with
    /// a Binding. Such columns do not sort unless UseSort is set to true.
    /// </summary>
    private static string? ResolveSortMemberPath(DataGridColumn col)
    {
        // 1) SortMemberPath varsa kesin ona güven
        if (!string.IsNullOrWhiteSpace(col.SortMemberPath))
            return col.SortMemberPath;

        // 2) Bound column ise Binding.Path
        if (col is DataGridBoundColumn bound &&
            bound.Binding is System.Windows.Data.Binding b &&
            b.Path is not null)
            return b.Path.Path;

        // 3) Template/ComboBox gibi şeylerde burada null kalabilir.
        return null;
    }
}
