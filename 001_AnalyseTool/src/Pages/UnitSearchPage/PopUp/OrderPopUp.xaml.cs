/*
 * Shows one order in a WPF control. On construction it loads the order's details and operation
 * flow on a background task, turns the steps into a flow diagram of nodes and arrows, and binds
 * both on the UI thread. The inventory grid loads only when the third top-menu entry is chosen.
 * Every inventory load reads one shared QuerySettings object, whose Page, OrderBy and CustomWhere
 * are changed first by the paging buttons, the state filter, the search and the column sort. The
 * _inventoryLoaded flag stops repeat loads: each handler clears it before calling LoadInventory,
 * which sets it again at the end.
 */
using AnalyseTool.Controls;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace AnalyseTool.Pages.UnitSearchPage.PopUp;

public partial class OrderPopUp : UserControl
{
    /// <summary>
    /// Set by InitContent and passed to every order and inventory query.
    /// </summary>
    public string OrderId { get; private set; }

    private OrderInfo _orderInfo;

    public OrderPopUp(string orderId)
    {
        InitializeComponent();

        // InitContent is async void, so the constructor returns before any data is shown; the
        // loading screen covers the control in the meantime.
        InitContent(orderId);
    }

    public async void InitContent(string orderId)
    {
        LoadingScreen.Visibility = Visibility.Visible;
        OrderId = orderId;

        // On a blank or null id the method stops here, so the loading screen stays visible, no
        // query runs and the menu handler is never attached.
        if (string.IsNullOrWhiteSpace(OrderId) || string.IsNullOrEmpty(OrderId))
        {
            return;
        }

        await Task.Delay(200);

        // The queries run on the thread pool, and every control is set inside Dispatcher.Invoke
        // because the controls belong to the UI thread.
        await Task.Run(async () =>
        {
            OrderInfo orderInfo = await new Query().GetOrderInfo(OrderId);
            ArrayResult<OrderStep> opFlow = await new Query().GetOrderOperationFlow(OrderId);
            // GenerateStepMap strips None flows from the steps in place, so the view model built
            // next receives the already filtered step list.
            StepMapBase map = GenerateStepMap(opFlow.Values);

            Dispatcher.Invoke(() =>
            {
                OrderInfoTabPage.DataContext = new OrderViewModel(orderInfo, opFlow.Values);
                FlowDiagramControl.Nodes = map.Nodes;
                FlowDiagramControl.Arrows = map.Arrows;
                FlowDiagramControl.SafeDraw();
            });
        });

        // The menu handler is attached once, after the first load; only index 2 does work, and the
        // other listed indexes are no-ops.
        Dispatcher.Invoke(() =>
        {
            LoadingScreen.Visibility = Visibility.Collapsed;

            TopMenuListBox.SelectionChanged += (sender, args) =>
            {
                switch (TopMenuListBox.SelectedIndex)
                {
                    case 0:
                    case 1:
                    case 3:
                        break;
                    case 2:
                        LoadInventory();
                        break;
                }
            };
        });
    }

    /// <summary>
    /// Cleared by every handler that needs a reload, and set by LoadInventory when a page has been
    /// shown.
    /// </summary>
    private bool _inventoryLoaded = false;
    /// <summary>
    /// Page count from the last load, used as the upper bound by the Next and Last buttons.
    /// </summary>
    private int _inventoryMaxPage;
    /// <summary>
    /// Total row count reported by the last query, shown after the slash in the view-count box.
    /// </summary>
    private int _inventoryCurrentCount;

    /// <summary>
    /// The starting filter matches state-filter index 0, which keeps units with any nonzero
    /// quantity, and shows 500 rows per page.
    /// </summary>
    private QuerySettings _inventoryQuerySettings = new()
    {
        Page = 1,
        ResultCount = 500,
        CustomWhere = " AND ( QTY_CHECKIN > 0 OR QTY_YIELD > 0 OR QTY_LOSS > 0 OR QTY_FAIL > 0 ) "
    };

    /// <summary>
    /// Fetches the current page with the shared settings, recomputes the page count, counts all
    /// rows for the order, and then fills the grid and the count boxes on the UI thread. Example:
    /// on page 3 with 500 per page, 120 rows returned and a total of 1120, the view box reads "1000
    /// - 1120 / 1120".
    /// </summary>
    private async void LoadInventory()
    {
        if (_inventoryLoaded)
        {
            return;
        }

        Dispatcher.Invoke(() =>
        {
            LoadingScreen.Visibility = Visibility.Visible;
            InventoryDataGrid.Items.Clear();
        });

        List<OrderInventoryUnit> invList = new();
        string invAll = "0";

        await Task.Run(() =>
        {
            // Calling .Result blocks only the pool thread inside Task.Run, not the UI.
            ArrayResult<OrderInventoryUnit> inventoryResult = new Query()
                .GetOrderInventory(OrderId, _inventoryQuerySettings).Result;

            // A null result counts as 0 rows, which the calculator turns into one page.
            InventoryPageCalculator(_inventoryQuerySettings.ResultCount, inventoryResult?.InitialCount ?? 0);

            invList = inventoryResult != null ? inventoryResult.Values.ToList() : new List<OrderInventoryUnit>();

            // Single quotes are doubled so the id stays a single SQL string literal, so O'1
            // becomes 'O''1'; a null id becomes ''. A null count shows as "0".
            invAll = new Query().GetResultCount("WIP.V_WIP_SUBSET_JOIN", "JOB", "'" + (OrderId ?? "").Replace("'", "''") + "'").Result?.ToString() ?? "0";
        });

        Dispatcher.Invoke(() =>
        {
            // Another load may have ended since this one cleared the grid; its rows are replaced.
            InventoryDataGrid.Items.Clear();
            foreach (OrderInventoryUnit unit in invList)
            {
                InventoryDataGrid.Items.Add(unit);
            }

            CurrentPageText.Text = _inventoryQuerySettings.Page.ToString();
            LoadingScreen.Visibility = Visibility.Collapsed;

            // These values come from the view model that InitContent put on the info tab; if it is
            // not there yet, both boxes read "0".
            RelativeInventoryBox.Text = (OrderInfoTabPage.DataContext as OrderViewModel)?.QtyStarted ?? "0";
            ActiveInventoryBox.Text = (OrderInfoTabPage.DataContext as OrderViewModel)?.Inventory ?? "0";
            
            AllInventoryBox.Text = invAll;
            int currentCount = invList.Count;

            InventoryViewCountBox.Text = string.Format("{0} - {1} / {2}",
                _inventoryQuerySettings.ResultCount * (_inventoryQuerySettings.Page - 1),
                (_inventoryQuerySettings.ResultCount * (_inventoryQuerySettings.Page - 1)) + currentCount,
                _inventoryCurrentCount);
        });

        // Until a handler clears the flag again, later calls return at the guard.
        _inventoryLoaded = true;
    }

    /// <summary>
    /// Rounds up to whole pages. Example: 1120 rows at 500 per page give ceil(2.24) = 3; 0 rows
    /// give 0, which is raised to 1 so that the Last button and the page text never point at page
    /// 0. This runs on a pool thread, so the text is set through the dispatcher.
    /// </summary>
    private void InventoryPageCalculator(int resultPerPage, int resultCount)
    {
        int pages = (int)Math.Ceiling((double)resultCount / resultPerPage);

        if (pages == 0)
        {
            pages = 1;
        }

        _inventoryMaxPage = pages;
        _inventoryCurrentCount = resultCount;

        Dispatcher.Invoke(() =>
        {
            MaxPageText.Text = pages.ToString();
        });
    }

    /// <summary>
    /// Each paging button checks its bound, moves Page, clears the loaded flag and reloads the same
    /// filter and sort.
    /// </summary>
    private void FirstInventoryPageButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_inventoryQuerySettings.Page == 1)
        {
            return;
        }

        _inventoryQuerySettings.Page = 1;
        _inventoryLoaded = false;

        LoadInventory();
    }

    /// <summary>
    /// Uses &lt;= 1, so it never moves Page below 1.
    /// </summary>
    private void BeforeInventoryPageButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_inventoryQuerySettings.Page <= 1)
        {
            return;
        }

        _inventoryQuerySettings.Page--;
        _inventoryLoaded = false;

        LoadInventory();
    }

    /// <summary>
    /// Only equality with the max page is checked, so this relies on Page staying within 1 to
    /// _inventoryMaxPage.
    /// </summary>
    private void AfterInventoryPageButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_inventoryQuerySettings.Page == _inventoryMaxPage)
        {
            return;
        }

        _inventoryQuerySettings.Page += 1;
        _inventoryLoaded = false;

        LoadInventory();
    }

    private void LastInventoryPageButton_OnClick(object sender, RoutedEventArgs e)
    {
        if (_inventoryQuerySettings.Page == _inventoryMaxPage)
        {
            return;
        }

        _inventoryQuerySettings.Page = _inventoryMaxPage;
        _inventoryLoaded = false;

        LoadInventory();
    }

    private void InvResultSel_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    /// <summary>
    /// Changes made before the first load are ignored; the filter then applies only on the next
    /// filter change.
    /// </summary>
    private void InvStateSel_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!_inventoryLoaded)
        {
            return;
        }

        // A new filter drops the previous sort, and the column arrows are cleared below to match.
        // It starts again at the first page.
        _inventoryQuerySettings.OrderBy = null;
        _inventoryQuerySettings.Page = 1;

        int sel = 0;

        Dispatcher.Invoke(() =>
        {
            sel = InvStateSel.SelectedIndex;
        });

        // Index 1 removes the filter, and index 2 keeps units whose four quantities are all zero;
        // any other index keeps the previous CustomWhere.
        switch (sel)
        {
            case 0: _inventoryQuerySettings.CustomWhere = " AND ( QTY_CHECKIN > 0 OR QTY_YIELD > 0 OR QTY_LOSS > 0 OR QTY_FAIL > 0 ) "; break;
            case 1: _inventoryQuerySettings.CustomWhere = ""; break;
            case 2: _inventoryQuerySettings.CustomWhere = " AND QTY_CHECKIN = 0 AND QTY_YIELD = 0 AND QTY_LOSS = 0 AND QTY_FAIL = 0 "; break;
        }

        Dispatcher.Invoke(() =>
        {
            foreach (DataGridColumn c in InventoryDataGrid.Columns)
            {
                c.SortDirection = null;
            }
        });

        _inventoryLoaded = false;

        LoadInventory();
    }

    private bool _onSort;
    private bool _onDefSort;
    private void InventoryDataGrid_OnColumnReordering(object sender, DataGridColumnReorderingEventArgs e)
    {

    }

    /// <summary>
    /// Maps the column to SQL ORDER BY text and reloads the page from the server with that order.
    /// Because the case uses DisplayIndex, the mapping follows the column's visible position.
    /// </summary>
    private void InventoryDataGrid_OnSorting(object sender, DataGridSortingEventArgs e)
    {
        var column = e.Column;
        int colIndex = column.DisplayIndex;
        // The Sorting event fires before the grid flips the column's SortDirection, so this gives
        // the direction the grid turns to: DESC after ASC, otherwise ASC.
        string direction = column.SortDirection == ListSortDirection.Ascending ? "DESC" : "ASC";

        switch (colIndex)
        {
            // The first column sorts by all four quantity fields in the same direction.
            case 0:
                _inventoryQuerySettings.OrderBy = "QTY_YIELD " + direction + ", QTY_FAIL " + direction +
                                                  ", QTY_CHECKIN " + direction + ", QTY_LOSS " + direction;
                break;
            case 1: _inventoryQuerySettings.OrderBy = "UNIT_ID_IN " + direction; break;
            case 2: _inventoryQuerySettings.OrderBy = "UNIT_ID_IN_TYPE " + direction; break;
            case 3: _inventoryQuerySettings.OrderBy = "PROCESS_STEP_ID " + direction; break;
            case 4: _inventoryQuerySettings.OrderBy = "PROCESS_STEP " + direction; break;
            case 5: _inventoryQuerySettings.OrderBy = "EQUIPMENT " + direction; break;
            case 6: _inventoryQuerySettings.OrderBy = "SUBSET_ID_L " + direction; break;
            case 7: _inventoryQuerySettings.OrderBy = "USER_STR_DESCRIPT " + direction; break;
            case 8: _inventoryQuerySettings.OrderBy = "LOCK_DESCRIPT " + direction; break;
            case 9: _inventoryQuerySettings.OrderBy = "CREATED " + direction; break;
            case 10: _inventoryQuerySettings.OrderBy = "UPDATED " + direction; break;
        }

        _inventoryLoaded = false;
        _onSort = true;
        
        LoadInventory();
    }

    private void SearchSettingsButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Only opens the settings popup; the search itself runs from the popup's search button.
        InvSearchSettingsPopUp.IsPopupOpen = true;
    }

    private void InvOpenListSearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        var unitIds = new List<string>();

        Dispatcher.Invoke(() =>
        {
            foreach (object o in InventoryDataGrid.Items)
            {
                if (o is OrderInventoryUnit unit)
                {
                    unitIds.Add(unit.UnitId);
                }
            }
        });
    }

    private void InventorySearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        _inventoryLoaded = false;

        LoadInventory();
    }

    /// <summary>
    /// The popup receives a ready instance and also a factory that builds an equal one, each given
    /// the grid's name and this control.
    /// </summary>
    private void InvExportToExcelButton_OnClick(object sender, RoutedEventArgs e)
    {
        PopUpHelper.ShowPopUp(new InternalPopUpArgs()
        {
            Title = "Készlet exportálás",
            Content = new DataGridExportPopUp("ORDER_INVENTORY", "InventoryDataGrid", this),
            ContentFactory = () => new DataGridExportPopUp("ORDER_INVENTORY", "InventoryDataGrid", this),
            VerticalContentAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch
        });
    }

    private void OnPopUpInvSearchButton_OnClick(object sender, RoutedEventArgs e)
    {
        InvSearchSettingsPopUp.IsPopupOpen = false;
        _inventoryLoaded = false;

        LoadInventory();
    }

    /// <summary>
    /// Puts the search popup back to its defaults, with empty text, the first field, both modifiers
    /// off and every result kind checked; it does not reload.
    /// </summary>
    private void OnPopUpResetButton_OnClick(object sender, RoutedEventArgs e)
    {
        PopUpSearchInBox.Text = "";
        InvSearchFieldSel.SelectedIndex = 0;
        InvSearchFullMod.IsChecked = false;
        InvSearchIgnoreMod.IsChecked = false;
        InvPassSearch.IsChecked = true;
        InvFailSearch.IsChecked = true;
        InvCheckInSearch.IsChecked = true;
        InvScrapSearch.IsChecked = true;
        InvNoneSearch.IsChecked = true;
    }

    private void InventoryDataGrid_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Walks up the visual tree from the clicked element, so a double-click outside any row,
        // such as on a header, finds null.
        DependencyObject dep = e.OriginalSource as DependencyObject;

        while ((dep != null) && !(dep is DataGridRow))
        {
            dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
        }

        if (dep is DataGridRow)
        {
            _ = InventoryDataGrid.SelectedItem is OrderInventoryUnit unit;
        }
    }

    /// <summary>
    /// Copies a cell's text on right-click. Cells whose content is not a TextBlock, such as
    /// template columns, are skipped.
    /// </summary>
    private void InventoryDataGrid_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        DependencyObject dep = (DependencyObject)e.OriginalSource;

        while ((dep != null) && !(dep is DataGridCell))
        {
            dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
        }

        DataGridCell cell = dep as DataGridCell;

        if (cell == null) return;

        var tb = cell.Content as TextBlock;

        if (tb == null) return;

        string txt = tb.Text;

        Clipboard.SetText(txt);

        Console.WriteLine("Copyed: " + txt);
    }

    /// <summary>
    /// Builds the diagram in step order. A node gets LineStartAlign when an earlier non-optional
    /// step already has a flow to a step index past this one. Example: steps 1, 2, 3 where step 1
    /// flows to 3; node 2 gets true and node 1 gets false because no step precedes it. A null
    /// StepIndex makes that comparison false.
    /// </summary>
    private StepMapBase GenerateStepMap(List<OrderStep> steps)
    {
        var nodeList = new List<FlowDiagramNode>();
        var arrowList = new List<FlowDiagramArrow>();
        var nodeMatch = new List<OrderStep>();

        foreach (OrderStep step in steps)
        {
            // This changes the caller's step objects, not a copy.
            step.Flow.RemoveAll(x => x.FlowType == OrderStepFlowType.None);

            nodeList.Add(new FlowDiagramNode
            {
                Id = step.StepIndex.GetValueOrDefault(),
                Content = new OrderFlowInfoViewModel(step),
                LineStartAlign = nodeMatch.FirstOrDefault(x => !x.IsOptionalStep && x.Flow.FirstOrDefault(y => y.NextStep > step.StepIndex) != null) != null
            });

            // Arrows use only non-optional flows, ordered by FlowType; self-loops are dropped,
            // Fail is drawn red and every other type green.
            List<OrderStepFlow> flows = step.Flow.FindAll(x => !x.IsOptionalStep).OrderBy(y => y.FlowType).ToList();

            flows.RemoveAll(x => x.CurrentStep == x.NextStep);

            arrowList.AddRange(flows.Select(f => new FlowDiagramArrow
            {
                From = (int)f.CurrentStep,
                To = (int)f.NextStep,
                Color = f.FlowType == OrderStepFlowType.Fail ? Brushes.Red : Brushes.LimeGreen
            }));

            nodeMatch.Add(step);
        }

        nodeMatch.Clear();

        nodeMatch = null;

        return new StepMapBase(nodeList, arrowList);
    }

    private void OrderPopUp_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {

    }

    private void OrdersListBox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    private void StepListBox_OnSourceUpdated(object sender, DataTransferEventArgs e)
    {

    }

    /// <summary>
    /// The left fade shows once the view is scrolled from the start, and the right fade shows while
    /// content remains to the right. When the content fits, ScrollableWidth is 0 and both stay
    /// hidden.
    /// </summary>
    private void StepsScrollViewer_OnScrollChanged(object sender, ScrollChangedEventArgs e)
    {
        LeftFadeBorder.Visibility = e.HorizontalOffset > 0 ? Visibility.Visible : Visibility.Collapsed;
        RightFadeBorder.Visibility = e.HorizontalOffset < StepsScrollViewer.ScrollableWidth ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Copies the text of the TextBox that raised the event; senders of any other type are ignored.
    /// </summary>
    private void CopyBox(object sender, MouseButtonEventArgs e)
    {
        var tb = sender as TextBox;

        if (tb != null)
        {
            Dispatcher.Invoke(() =>
            {
                Clipboard.SetText(tb.Text);
                Console.WriteLine("Copied: " + tb.Text);

                string.IsNullOrEmpty(tb.Text);
            });
        }
    }
}
