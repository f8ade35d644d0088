/*
 * Turns the editor's applied date-time state into a query filter for a database column instead of
 * testing items itself. A single moment becomes an Exact filter. A range becomes Range filters,
 * split into a group of two one-sided filters when both ends are set.
 */
using System;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Core.Enums;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors;
using AnalyseTool.Controls.GridHeaderFilters.Filtering.RemoteAdapters;
using AnalyseTool.DataBase.Query.Objects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Filters.Remote
{
    public sealed class RemoteDateTimeFilter : RemoteFilterBase<DateTimeFilterEditor>
    {
        public RemoteDateTimeFilter()
            : base(new DateTimeFilterEditor())
        {
        }

        public override QueryFilter CreateQueryFilter(string dbColumn)
        {
            // A null result means this column adds no condition.
            if (!IsActive)
                return null;

            var from = EditorVm.AppliedFrom;
            var to = EditorVm.AppliedTo;

            // Outside range mode the editor keeps only a date with a time, so only From is sent.
            if (!EditorVm.AppliedUseRange)
            {
                return new OracleDateTimeQueryFilter
                {
                    Column = dbColumn,
                    Mode = DateTimeFilterMode.Exact,
                    From = from,
                    To = null
                };
            }

            // Both bounds are set here, and this includes a whole single day, which the editor
            // stores as a range. Each bound goes into its own OracleDateTimeQueryFilter inside a
            // group with UseOr off and SeparatedWhere on.
            if (from.HasValue && to.HasValue)
            {
                var group = new QueryFilterGroup();
                group.UseOr = false;
                group.SeparatedWhere = true;
                group.Filters = new QueryFilter[]
                {
                    new OracleDateTimeQueryFilter
                    {
                        Column = dbColumn,
                        Mode = DateTimeFilterMode.Range,
                        From = from,
                        To = null
                    },
                    new OracleDateTimeQueryFilter
                    {
                        Column = dbColumn,
                        Mode = DateTimeFilterMode.Range,
                        From = null,
                        To = to
                    }
                };
                return group;
            }

            // Only one bound is set, and the other is passed as null.
            return new OracleDateTimeQueryFilter
            {
                Column = dbColumn,
                Mode = DateTimeFilterMode.Range,
                From = from,
                To = to
            };
        }
    }
}
