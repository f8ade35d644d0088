/*
 * Passes the editor's applied text, match mode and case setting to a query filter for a database
 * column.
 */
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.Remote
{
    public sealed class RemoteTextFilter : RemoteFilterBase<TextFilterEditor>
    {
        public RemoteTextFilter()
            : base(new TextFilterEditor())
        {
        }

        public override QueryFilter CreateQueryFilter(string dbColumn)
        {
            // Returns null while inactive, so this column adds no condition to the query.
            if (!IsActive)
                return null;

            // The text arrives already trimmed by the editor's Apply.
            return new OracleTextMatchQueryFilter
            {
                Column = dbColumn,
                SrcText = EditorVm.AppliedText,
                CaseSensitive = EditorVm.AppliedCaseSensitive,
                MatchMode = EditorVm.AppliedMatchMode
            };
        }
    }
}
