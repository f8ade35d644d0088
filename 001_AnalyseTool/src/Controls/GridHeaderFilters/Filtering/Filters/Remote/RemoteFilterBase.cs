/*
 * Base for filters applied in the database query, where each subclass builds a QueryFilter for the
 * given column.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.Remote
{
    public abstract class RemoteFilterBase<TEditor> : GridFilterBase<TEditor>, IQueryFilterFactory
        where TEditor : class, IFilterEditor
    {
        protected RemoteFilterBase(TEditor editor)
            : base(editor)
        {
        }

        public abstract QueryFilter CreateQueryFilter(string dbColumn);

        /// <summary>
        /// Sealed to true, so rows returned by the query are never hidden again locally.
        /// </summary>
        public sealed override bool IsMatch(object item) => true;
    }
}
