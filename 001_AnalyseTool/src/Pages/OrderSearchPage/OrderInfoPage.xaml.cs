/*
 * Hosts a tabbed view of one order. The code-behind passes Loaded and any incoming tag to
 * OrderInfoPageViewModel, which switches among five shared sub-pages and tells the shown one which
 * order to load. Every index change runs through SelectedIndex, SetPage and InitPage, so each page
 * switch also starts a load for the new page. The search-bar popup feeds three paths: a text
 * search that counts matches and then either reloads the list page or stores the single match's
 * Job, a preview pick that stores the chosen order, and a refresh. The current order name is kept
 * in _orderName and passed to each non-list page whenever it loads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.PopUps;
using AnalyseTool.Services;
using AnalyseTool.Pages.OrderSearchPage.PopUp;
using AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages;
using KeyBinding = AnalyseTool.Services.KeyBinding;

namespace AnalyseTool.Pages.OrderSearchPage
{
    /// <summary>
    /// Interaction logic for OrderInfoPage.xaml
    /// </summary>
    public partial class OrderInfoPage : UserControl
    {
        public OrderInfoPage()
        {
            InitializeComponent();

            // The view model is read from DataContext only when the control loads, so DataContext
            // must already hold an OrderInfoPageViewModel by then. Otherwise the as-cast in
            // CurrentViewModel gives null.
            this.Loaded += (s, a) =>
            {
                CurrentViewModel.InitContext();
            };
        }

        /// <summary>
        /// Meghívott metódusa első inicializálásnál példányosításnál.
        /// </summary>
        /// <param name="tag">Az átadott példányosítási vagy felülírható paraméter.</param>
        public void SetPageTab(object tag)
        {
            // Null and tags of any other type are ignored, so the view model keeps the page it
            // already shows.
            if (tag is OrderPageArgContext argContext)
            {
                CurrentViewModel.TagSet(argContext);
            }
        }

        //Ez nem ViewModel, csak a DataContext átalakításával kapjuk meg.
        private OrderInfoPageViewModel CurrentViewModel => DataContext as OrderInfoPageViewModel;
    }

    /// <summary>
    /// Keeps the selected sub-page and the current order name, and routes search-bar results to the
    /// right sub-page view model. The page list is static, so every instance of this view model
    /// shares the same page controls and their view models.
    /// </summary>
    public sealed class OrderInfoPageViewModel : ViewModelBase
    {
        /// <summary>
        /// async void because it is called from the Loaded handler. _isLoaded is set before the
        /// first load starts, so a second Loaded during the await does not run it again; TagSet
        /// sets it too, so a page chosen before the first Loaded stays.
        /// </summary>
        public async void InitContext()
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
                // Setting the index goes through SetPage, so the list page becomes SelectedPage
                // before InitPage picks the page to load by its type.
                SelectedIndex = 0;
                await InitPage(false);
            }
        }

        // ✅ Az aktív nézet objektuma (TabControl/ContentPresenter ezt használja)
        public object SelectedPage
        {
            get => _selectedPage;
            set
            {
                _selectedPage = value;
                OnPropertyChanged(nameof(SelectedPage));
            }
        }

        /// <summary>
        /// Static fields are initialised before instance fields, so _pages already holds the five
        /// page controls here and the list page is shown before any index is set.
        /// </summary>
        private object _selectedPage = _pages[0]; //Induláskor netán beszúrjuk.

        // ✅ Opcionális: melyik indexnél vagyunk épp
        private int _selectedIndex = -1;

        private bool _isLoaded = false;

        /// <summary>
        /// Cleared when a text search starts and set to true by InitPage once an order name is
        /// known; InitPage never sets it back to false.
        /// </summary>
        private bool _orderInfoLoaded = false;
        public bool OrderInfoLoaded
        {
            get => _orderInfoLoaded;
            set
            {
                _orderInfoLoaded = value;
                OnPropertyChanged(nameof(OrderInfoLoaded));
            }
        }

        /// <summary>
        /// Order passed to the non-list sub-pages on each load. Only a search with exactly one
        /// match or a preview pick sets it, so a search with several matches or none keeps the
        /// earlier value.
        /// </summary>
        private string _orderName;

        /// <summary>
        /// Order matters here. Index 0 must be the list page, because both search paths reach it
        /// through _pages[0] and treat SelectedIndex 0 as the list view. Each control gets its own
        /// view model here, and InitPage casts DataContext back to that exact type.
        /// </summary>
        private static List<object> _pages = new()
        {
            new OrderListPage()
            {
                DataContext = new OrderListPageViewModel()
            },
            new OrderDetailsPage()
            {
                DataContext = new OrderDetailsPageViewModel()
            },
            new OrderOperationsPage()
            {
                DataContext = new OrderOperationsPageViewModel()
            },
            new OrderInventoryPage()
            {
                DataContext = new OrderInventoryPageViewModel()
            },
            new OrderHistoryPage()
            {
                DataContext = new OrderHistoryPageViewModel()
            }
        };

        /// <summary>
        /// Adott átadott oldalindex kiválasztása és a belsejében töltötte tartalom edset toggolása.
        /// </summary>
        /// <param name="index">Az oldalindex.</param>
        private void SetPage(int index)
        {
            // Védelem (ha tudsz hívásból extra értéket)
            if (index < 0) index = 0;
            // Out-of-range indexes are clamped, not rejected: with the five pages, -3 becomes 0
            // and 7 becomes 4.
            if (index >= _pages.Count) index = _pages.Count - 1;

            SelectedPage = _pages[index];
            // InitPage is started without being awaited, so the caller continues before the page
            // has loaded its data.
            InitPage();
        }

        /// <summary>
        /// Új index - oldal integrálása a keretbe.
        /// </summary>
        /// <param name="index">Az index paramétere.</param>
        public void PageSel(int index)
        {
            SelectedIndex = index;
        }

        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                // There is no equality check, so assigning the current index again still raises
                // the change and reloads that page through SetPage.
                _selectedIndex = value;
                OnPropertyChanged(nameof(SelectedIndex));
                SetPage(value);
            }
        }

        public async void TagSet(OrderPageArgContext argContext)
        {
            if (argContext == null) return;

            // Védelem (ha tudsz hívásból extra értéket)
            if (argContext.PageIndex < 0) argContext.PageIndex = 0;
            // The clamp writes back into the caller's argContext, so the caller sees the corrected
            // PageIndex afterwards.
            if (argContext.PageIndex >= _pages.Count) argContext.PageIndex = _pages.Count - 1;

            _isLoaded = true;
            SelectedIndex = argContext.PageIndex;

            if (!string.IsNullOrWhiteSpace(argContext.SrcTag))
            {
                // A tag search is an exact, case-insensitive match with no specific locator. It
                // runs after the page switch, so a single match loads into the page chosen by
                // PageIndex.
                await SearchBarSrcData(argContext.SrcTag, QueryLocator.None, TextMatchMode.Equals);
            }
        }

        //[SearchBarSrcData] Query =>
        public async Task SearchBarSrcData(string srcOrder, QueryLocator locator, TextMatchMode matchMode)
        {
            // Cleared before the query so the page reads as not loaded during the search. If
            // nothing matches, it stays false.
            OrderInfoLoaded = false;

            var filters = new QueryFilter[]
            { new QueryFilterGroup()
                {
                    // UseOr makes a row match when any one of the four columns matches the text,
                    // case-insensitively and with the caller's match mode.
                    UseOr = true,
                    Filters =
                    [
                        new OracleTextMatchQueryFilter()
                            {
                                Column = "JOB",
                                SrcText = srcOrder,
                                MatchMode = matchMode,
                                CaseSensitive = false,
                            },
                        new OracleTextMatchQueryFilter()
                            {
                                Column = "ORDER_NUMBER",
                                SrcText = srcOrder,
                                MatchMode = matchMode,
                                CaseSensitive = false,
                            },
                        new OracleTextMatchQueryFilter()
                            {
                                Column = "PRODUCT_DEFINITION",
                                SrcText = srcOrder,
                                MatchMode = matchMode,
                                CaseSensitive = false,
                            },
                        new OracleTextMatchQueryFilter()
                            {
                                Column = "PRODUCT_VERSION",
                                SrcText = srcOrder,
                                MatchMode = matchMode,
                                CaseSensitive = false,
                            }
                    ]
                }
            };

            QueryOrder sorter = new()
            {
                Column = "UPDATED",
                OrderType = QueryOrderType.Desc
            };

            // Two rows are enough for the checks below to tell no match, one match and several
            // matches apart. The full list is loaded by the list page itself.
            QueryPage pager = new()
            {
                PageSize = 2,
                PageIndex = 1,
            };

            var query = new DataBase.Query.Query();
            (int result, ArrayResult<OrderInfo> queryResult) = await query.GetOrderInfoPageAsync(filters, pager, sorter, queryID: locator);

            // A null result or null Values makes both comparisons false. A failed or empty query
            // then changes nothing beyond OrderInfoLoaded and keeps _orderName.
            if (queryResult?.Values?.Count() > 1) //Több elemre...
            {
                // With several matches, this first switches to the list page, which also starts
                // its own load. It then hands the same text, locator and mode to the list so it
                // shows every match; _orderName is not changed.
                PageSel(0);

                if (_pages[0] is OrderListPage firstPage && firstPage.DataContext is OrderListPageViewModel firstPageContext)
                {
                    //Indítjuk a listát.
                    await firstPageContext.ReloadPageBySearchBar(srcOrder, locator, matchMode);
                }
            }
            else if (queryResult?.Values?.Count() == 1) //1 elem van.
            {
                // The page is loaded by the Job value, whichever of the four columns matched. It is
                // stored on the list page too, so switching to another page loads this order.
                _orderName = queryResult.Values.First().Job;

                // On the list page even one match goes through the list reload.
                if (SelectedIndex == 0)
                {
                    if (_pages[0] is OrderListPage firstPage && firstPage.DataContext is OrderListPageViewModel firstPageContext)
                    {
                        //Indítjuk a listát.
                        await firstPageContext.ReloadPageBySearchBar(srcOrder, locator, matchMode);
                    }
                }
                else
                {
                    // On any other page the stored Job is loaded straight away.
                    await InitPage();
                }
            }
        }

        public async Task SearchBarSelData(OrderSearchPreviewInfoViewModel model)
        {
            // A preview pick names the order directly, so no count query is needed.
            _orderName = model.Order;

            //Vagyis a Lista típusúnál...
            if (SelectedIndex == 0)
            {
                // The locator follows the pick's IsOnline flag and the match is exact. The cast
                // expects _pages[0] to be an OrderListPage with an OrderListPageViewModel.
                await ((OrderListPageViewModel)((OrderListPage)_pages[0]).DataContext).ReloadPageBySearchBar(
                    model.Order,
                    model.IsOnline ? QueryLocator.Online : QueryLocator.Offline,
                TextMatchMode.Equals);
            }
            else
            {
                await InitPage();
            }
        }

        public async Task SearchBarRefresh()
        {
            // A refresh keeps the current page and order, and also asks that page's view model to
            // refresh its data.
            await InitPage(refreshContext: true);
        }

        //Oldalbetöltés.
        public async Task InitPage(bool refreshContext = false)
        {
            // This only ever sets the flag to true; a blank name leaves its earlier value.
            if (!string.IsNullOrWhiteSpace(_orderName))
            {
                OrderInfoLoaded = true;
            }

            // The page is chosen by the runtime type of SelectedPage. Any other object matches no
            // case, and nothing loads.
            switch (SelectedPage)
            {
                case OrderListPage page:
                    {
                        // The list page is initialised without the order name. A refresh then
                        // reloads it, passing true to ReloadPageAsync.
                        await ((OrderListPageViewModel)page.DataContext).InitializeAsync();
                        if (refreshContext)
                        {
                            await ((OrderListPageViewModel)page.DataContext).ReloadPageAsync(true);
                        }
                        break;
                    }

                case OrderDetailsPage page:
                    {
                        // Each order page gets _orderName, which may be null or blank if no order
                        // has been chosen yet. With refreshContext, the data is first loaded and
                        // then refreshed.
                        await ((OrderDetailsPageViewModel)page.DataContext).InitDataAsync(_orderName);
                        if (refreshContext)
                        {
                            await ((OrderDetailsPageViewModel)page.DataContext).RefreshDataAsync();
                        }
                        break;
                    }

                case OrderOperationsPage page:
                    {
                        await ((OrderOperationsPageViewModel)page.DataContext).InitDataAsync(_orderName);
                        if (refreshContext)
                        {
                            await ((OrderOperationsPageViewModel)page.DataContext).RefreshDataAsync();
                        }
                        break;
                    }

                case OrderInventoryPage page:
                    {
                        await ((OrderInventoryPageViewModel)page.DataContext).InitDataAsync(_orderName);
                        if (refreshContext)
                        {
                            await ((OrderInventoryPageViewModel)page.DataContext).RefreshDataAsync();
                        }
                        break;
                    }

                case OrderHistoryPage page:
                    {
                        await ((OrderHistoryPageViewModel)page.DataContext).InitDataAsync(_orderName);
                        if (refreshContext)
                        {
                            await ((OrderHistoryPageViewModel)page.DataContext).RefreshDataAsync();
                        }
                        break;
                    }
            }
        }

        public ICommand SearchBarViewButtonCommand { get; }

        public OrderInfoPageViewModel()
        {
            // Each click builds a new search-bar view model seeded with the current order name, so
            // handlers are attached only to this popup's view model.
            SearchBarViewButtonCommand = new RelayCommand(async _ =>
            {
                var viewModel = new OrderSearchBarViewModel(_orderName);
                viewModel.OnSearchExecute += async (o, args) =>
                {
                     // Each handler closes the popup before it runs the search, so the popup is
                     // gone while the page loads.
                     PopUpHelper.ClosePopUp();
                     await SearchBarSrcData(args.SrcText, args.Locator, args.MatchMode);
                };
                viewModel.OnPreviewSelect += async (o, args) =>
                {
                    PopUpHelper.ClosePopUp();
                    await SearchBarSelData(args);
                };
                viewModel.OnRefresh += async (o, args) =>
                {
                    PopUpHelper.ClosePopUp();
                    await SearchBarRefresh();
                };

                var popUpOptions = new InternalPopUpArgs
                {
                    CustomContent = new OrderSearchBarPopUp(viewModel),
                    VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch,
                    HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch,
                    ExternalModeEnabled = false
                };
                PopUpHelper.ShowPopUp(popUpOptions);
            });

            // F5 with no modifiers triggers the same full refresh as the popup's refresh action.
            // The binding is added each time a view model is constructed.
            KeyBindingHelper.AddKeyBinding(new KeyBinding("Refresh", "OrderInfoPage", typeof(OrderInfoPage), Key.F5, ModifierKeys.None, async () =>
            {
                await SearchBarRefresh(); //Refresh teljes refresh...
            }));
        }
    }

    /// <summary>
    /// Argument passed as a page tag to SetPageTab. PageIndex picks the sub-page and is clamped to
    /// the list range; a non-blank SrcTag is searched for as an exact match.
    /// </summary>
    public class OrderPageArgContext
    {
        /// <summary>
        /// Opcionális paraméter, amely elsőnek tölthető be ha szükséges.
        /// </summary>
        public string? SrcTag { get; set; } = null;

        /// <summary>
        /// Az alapvető. Alap oldal letöltésnél használt.
        /// </summary>
        public int PageIndex { get; set; } = 0;
    }
}
