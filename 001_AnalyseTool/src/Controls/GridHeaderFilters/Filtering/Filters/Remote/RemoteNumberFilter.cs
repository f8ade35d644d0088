/*
 * Passes the editor's applied number, its text and the match mode to a query filter for a database
 * column.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.Remote
{
    public sealed class RemoteNumberFilter : RemoteFilterBase<NumberFilterEditor>
    {
        public RemoteNumberFilter()
            : base(new NumberFilterEditor())
        {
        }

        public override QueryFilter CreateQueryFilter(string dbColumn)
        {
            // Returns null while inactive, so this column adds no condition to the query.
            if (!IsActive)
                return null;

            return new OracleNumberQueryFilter
            {
                Column = dbColumn,
                Mode = EditorVm.AppliedMode,
                NumberValue = EditorVm.AppliedValue,
                TextValue = EditorVm.AppliedText
            };
        }
    }
}
