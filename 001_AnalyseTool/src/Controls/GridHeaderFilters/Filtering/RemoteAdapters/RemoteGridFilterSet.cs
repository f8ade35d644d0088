using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.Remote;
using AnalyseTool.DataBase.Query.Objects;
using AnalyseTool.DataObjects;
using AnalyseTool.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters
{
    /// <summary>
    /// Set de filtres + tri "distant" :
    /// - ne fait PAS de Filter client local obligatoire (mais compat AttachToView si tu veux)
    /// - construit QueryFilter + QueryOrder
    /// - appelle ExecuteQueryAsync(filters, order) => recharge les données
    /// ⚠️ SQL:
    /// - Chaque filtre doit pouvoir produire une "WhereClause" et un OracleParameter
    /// - Le mapping Key => Column SQL est défini ici via RegisterText(...)
    /// </summary>
    public sealed class RemoteGridFilterSet : ViewModelBase, IGridFilterSet, IDefaultSortApplier
    {
        /// <summary>
        /// All three maps use case-insensitive keys, so "ca" and "CA" name the same entry.
        /// </summary>
        private readonly Dictionary<string, IGridFilter> _filters =
            new(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Key => Nom colonne SQL (sans alias) ex: "P.CA"
        /// </summary>
        private readonly Dictionary<string, string> _filterDbColumn =
            new(StringComparer.OrdinalIgnoreCase);


        // Key => DB sort column
        private readonly Dictionary<string, string> _sortDbColumn =
            new(StringComparer.OrdinalIgnoreCase);

        private string _activeKey;
        private OrderType _activeOrder = OrderType.None;

        public event Action<string, OrderType> SortChanged;

        /// <summary>
        /// A sort counts as active only when it has both a direction and a key.
        /// </summary>
        public bool HasActiveSort => _activeOrder != OrderType.None && !string.IsNullOrWhiteSpace(_activeKey);
        public string ActiveSortKey => _activeKey;
        public OrderType ActiveOrder => _activeOrder;

        /// <summary>
        /// Callback appelé après chaque changement de tri/filtre :
        /// ExecuteQueryAsync(filters, order)
        /// </summary>
        public Func<IReadOnlyList<QueryFilter>, QueryOrder, Task> ExecuteQueryAsync { get; set; }
        
        public Action<Exception> QueryErrorHandler { get; set; }
        

        public RemoteGridFilterSet()
        {
            // CanExecute reads AnyActiveFilters, so every change in filter activity must be
            // followed by RaiseCanExecuteChanged.
            _clearAllCmd = new RelayCommand(
                _ => ClearAllFilters(refreshAfter: true),
                _ => AnyActiveFilters
            );
        }

        public void RegisterText(string key, string dbColumn, bool alsoSortable = true, string dbSortColumn = null)
        {
            var f = new RemoteTextFilter();
            // Registering an existing key again replaces its filter and its column.
            _filters[key] = f;
            // This column text is placed directly into the SQL, not passed as a parameter, so it
            // must come from code and never from user input.
            _filterDbColumn[key] = dbColumn;

            if (alsoSortable)
                _sortDbColumn[key] = dbSortColumn ?? dbColumn; // affichage du filtre comme tri

            // ✅ Abonnement pour MAJ du bouton global + CanExecute
            f.PropertyChanged += (_, e) =>
            {
                // An empty property name means all properties changed, and IsActive may be among
                // them.
                if (e.PropertyName == nameof(IGridFilter.IsActive) ||
                    string.IsNullOrEmpty(e.PropertyName))
                {
                    OnPropertyChanged(nameof(AnyActiveFilters));
                    _clearAllCmd.RaiseCanExecuteChanged();
                }
            };

            // The notification is raised at registration too, so the button state reflects the new
            // filter straight away.
            OnPropertyChanged(nameof(AnyActiveFilters));
            _clearAllCmd.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sort-only keys get a SQL column but no filter.
        /// </summary>
        public void RegisterSort(string key, string dbSortColumn)
        {
            _sortDbColumn[key] = dbSortColumn;
        }

        public void RegisterDateTime(string key, string dbColumn, bool alsoSortable = true,  string dbSortColumn = null)
        {
            var f = new RemoteDateTimeFilter();
            _filters[key] = f;
            _filterDbColumn[key] = dbColumn;

            if (alsoSortable)
                _sortDbColumn[key] = dbSortColumn ?? dbColumn; // affichage du filtre comme tri
            
            // ✅ Abonnement pour MAJ du bouton global + CanExecute
            f.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IGridFilter.IsActive) ||
                    string.IsNullOrEmpty(e.PropertyName))
                {
                    OnPropertyChanged(nameof(AnyActiveFilters));
                    _clearAllCmd.RaiseCanExecuteChanged();
                }
            };

            OnPropertyChanged(nameof(AnyActiveFilters));
            _clearAllCmd.RaiseCanExecuteChanged();
        }

        public void RegisterNumber(string key, string dbColumn, bool alsoSortable = true,  string dbSortColumn = null)
        {
            var f = new RemoteNumberFilter();
            _filters[key] = f;
            _filterDbColumn[key] = dbColumn;

            if (alsoSortable)
                _sortDbColumn[key] = dbSortColumn ?? dbColumn; // affichage du filtre comme tri

            // ✅ Abonnement pour MAJ du bouton global + CanExecute
            f.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IGridFilter.IsActive) ||
                    string.IsNullOrEmpty(e.PropertyName))
                {
                    OnPropertyChanged(nameof(AnyActiveFilters));
                    _clearAllCmd.RaiseCanExecuteChanged();
                }
            };

            OnPropertyChanged(nameof(AnyActiveFilters));
            _clearAllCmd.RaiseCanExecuteChanged();
        }

        public bool TryGetFilter(string key, out IGridFilter filter)
            => _filters.TryGetValue(key, out filter);

        /// <summary>
        /// Optionnel : même si on est "remote", on peut encore attacher le view pour besoins UI.
        /// Les filtres remote sont des filtres de conteneur, donc ce sera neutre si qu'ils ne sont pas utilisés dans la vue
        /// </summary>
        public void AttachToView(ICollectionView view) { }

        /// <summary>
        /// Relance la requête (filtres + tri courants).
        /// </summary>
        public void Refresh()
        {
            RequestQuery();
        }

        #region Clear all filters

        /// <summary>
        /// true si au moins un filtre secondaire est actif
        /// </summary>
        public bool AnyActiveFilters =>
            _filters.Values.Any(f => f.IsActive); // ✅ IsActive, pas HasActiveFilter
        
        /// <summary>
        /// Expose la commande pour binding XAML / code-behind (style Excel)
        /// </summary>
        public ICommand ClearAllCommand => _clearAllCmd;
        
        private readonly RelayCommand _clearAllCmd;


        /// <summary>
        /// Suspensions nest. Queries requested while suspended collapse into a single query, fired
        /// when the outermost scope is disposed. Extra disposals clamp the depth at zero.
        /// </summary>
        public IDisposable SuspendQueries()
        {
            _suspendQueryDepth++;
            return new DisposableAction(() =>
            {
                _suspendQueryDepth--;
                if (_suspendQueryDepth <= 0)
                {
                    _suspendQueryDepth = 0;
                    if (_pendingQuery)
                    {
                        _pendingQuery = false;
                        FireQuery();
                    }
                }
            });
        }

        /// <summary>
        /// Remet tous les filtres à l'état "inactif" (clear),
        /// et recharge la requête si refreshAfter=true.
        /// </summary>
        public void ClearAllFilters(bool refreshAfter = true)
        {
            // Each Clear may request a query. The suspension turns all of them, plus the refresh,
            // into at most one query.
            using (SuspendQueries())
            {
                foreach (var f in _filters.Values)
                    f.Clear(); // ✅ chaque filtre patche Condition/Condition2 + IsActive

                if (refreshAfter)
                    RequestQuery();
            }

            // optionnel : notifier le binding du bouton
            OnPropertyChanged(nameof(AnyActiveFilters));
            _clearAllCmd.RaiseCanExecuteChanged();
        }

        #endregion
        
        #region SORT

        /// <summary>
        /// Tri distant :
        /// - met à jour l’état de tri
        /// - déclenche la query finale (filtres + tri) => recharge les données côté SQL
        /// </summary>
        public void SetSort(string key, OrderType order, string sortMemberPath)
        {
            // sortMemberPath est juste du client-side pour le comparator -> ignoré côté SQL
            if (order == OrderType.None)
            {
                // Clearing the sort notifies listeners with a null key and reloads without an
                // ORDER BY.
                _activeKey = null;
                _activeOrder = OrderType.None;
                SortChanged?.Invoke(null, OrderType.None);
                RequestQuery();
                return;
            }

            _activeKey = key;
            _activeOrder = order;

            SortChanged?.Invoke(_activeKey, _activeOrder);

            // rechargement immédiat (tri SQL)
            RequestQuery();
        }


        /// <summary>
        /// Point unique de recharge.
        /// 1) construit la liste de QueryFilter à partir des filtres actifs
        /// 2) construit QueryOrder à partir du tri actif
        /// 3) appelle ExecuteQueryAsync(filters, order)
        /// </summary>
        private void RequestQuery()
        {
            // While suspended, only a flag is set. The filters and order are read later, when the
            // query actually fires.
            if (_suspendQueryDepth > 0)
            {
                _pendingQuery = true;
                return;
            }

            FireQuery();
        }
        
        /// <summary>
        /// Because this method is async void, no caller can observe its exceptions. They go to
        /// QueryErrorHandler, or are dropped when no handler is set.
        /// </summary>
        private async void FireQuery()
        {
            if (ExecuteQueryAsync == null) return;

            try
            {
                // The filters and order are built at fire time, so a deferred query uses the state
                // as it is after the suspension ends.
                var filters = BuildQueryFilters();
                var order = BuildQueryOrder();
                await ExecuteQueryAsync(filters, order);
            }
            catch (Exception ex)
            {
                QueryErrorHandler?.Invoke(ex);
            }
        }


        /// <summary>
        /// Construit les QueryFilter SQL.
        /// Chaque filtre actif implémentant IQueryFilterFactory produit son QueryFilter.
        /// </summary>
        private List<QueryFilter> BuildQueryFilters()
        {
            var list = new List<QueryFilter>();

            foreach (var kv in _filters)
            {
                var key = kv.Key;
                var gf = kv.Value;
                if (!gf.IsActive) continue;
                // Active filters without a SQL column, filters that are not IQueryFilterFactory,
                // and a null result all add nothing.
                if (!_filterDbColumn.TryGetValue(key, out var dbColumn)) continue;

                if (gf is IQueryFilterFactory qf)
                {
                    var created = qf.CreateQueryFilter(dbColumn);
                    if (created != null) list.Add(created);
                }
            }

            return list;
        }


        /// <summary>
        /// Construit le QueryOrder SQL.
        /// ⚠️ SQL: nécessite une mapping "keyActive -> colonne SQL"
        /// </summary>
        private QueryOrder BuildQueryOrder()
        {
            if (!HasActiveSort) return null;

            // A key with no sort column registered gives no order, even though the sort state
            // stays active.
            if (!_sortDbColumn.TryGetValue(_activeKey, out var dbColumn))
                return null;

            return new QueryOrder
            {
                Column = dbColumn,
                OrderType = (_activeOrder == OrderType.Ascending) ? QueryOrderType.Ascending : QueryOrderType.Descending
            };
        }
        
        /// <summary>
        /// This only sets the state and notifies listeners. It triggers no query; the next query
        /// picks the order up.
        /// </summary>
        public void ApplyDefaultSort(string key, OrderType order, string sortMemberPath)
        {
            if (order == OrderType.None)
            {
                _activeKey = null;
                _activeOrder = OrderType.None;
            }
            else
            {
                _activeKey = key;
                _activeOrder = order;
            }

            // ✅ notifie seulement
            SortChanged?.Invoke(_activeKey, _activeOrder);
        }
        
        /// <summary>
        /// Each call builds a new object from the current state.
        /// </summary>
        public QueryOrder GetCurrentOrder()
        {
            return BuildQueryOrder();
        }

        /// <summary>
        /// Each call returns a new list built from the currently active filters.
        /// </summary>
        public IReadOnlyList<QueryFilter> GetCurrentFilters()
        {
            return BuildQueryFilters();
        }


        #endregion
        
        #region Suspend Query
        
        private int _suspendQueryDepth;
        private bool _pendingQuery;

        private sealed class DisposableAction : IDisposable
        {
            private readonly Action _a;
            public DisposableAction(Action a) { _a = a; }
            public void Dispose() => _a();
        }

        #endregion
    }
}
