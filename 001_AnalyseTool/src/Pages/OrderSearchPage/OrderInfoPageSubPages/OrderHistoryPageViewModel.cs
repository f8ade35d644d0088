/*
 * Loads one order's log rows into Rows and raises IsLoading around the database call.
 * InitDataAsync skips the call for the order already loaded, and RefreshDataAsync forgets that
 * order so it loads again.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;

namespace AnalyseTool.Pages.OrderSearchPage.OrderInfoPageSubPages
{
    /// <summary>
    /// The selected order's log (Query.GetOrderLog), newest first; reloads only for another order or
    /// on refresh.
    /// </summary>
    public class OrderHistoryPageViewModel : ViewModelBase
    {
        private List<OrderLog> _rows;
        private bool _isLoading;
        private string _order;

        public List<OrderLog> Rows { get => _rows; set { _rows = value; OnPropertyChanged(nameof(Rows)); } }
        public bool IsLoading { get => _isLoading; set { _isLoading = value; OnPropertyChanged(nameof(IsLoading)); } }

        public async Task InitDataAsync(string order)
        {
            if (order == _order) return;

            IsLoading = true;
            try
            {
                // A null result or null Values gives null Rows, not an empty list.
                Rows = (await new DataBase.Query.Query().GetOrderLog(order))?.Values?.ToList();
                // The order is remembered only after a successful load, so a failed query runs
                // again on the next call.
                _order = order;
            }
            finally
            {
                IsLoading = false;
            }
        }

        public async Task RefreshDataAsync()
        {
            // Before any load this is null, and InitDataAsync(null) returns at once because null
            // equals the null field.
            var order = _order;
            _order = null;
            await InitDataAsync(order);
        }
    }
}
