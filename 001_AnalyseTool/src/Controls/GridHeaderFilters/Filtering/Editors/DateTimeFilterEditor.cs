/*
 * Keeps two sets of date-time filter state: draft fields edited by the user, and the applied
 * values AppliedFrom, AppliedTo and AppliedUseRange that the filters read. Apply turns the draft
 * into applied bounds by joining each date with the time of day from its time field. Without a
 * range, a date alone becomes a whole-day range and a date with a time becomes one exact moment.
 * With a range, either end may be left open. Clear resets both sets.
 */
using System;
using AnalyseTool.DataObjects;

namespace AnalyseTool.Controls.GridHeaderFilters.Filtering.Editors
{
    public sealed class DateTimeFilterEditor : ViewModelBase, Core.IFilterEditor
    {
        /// <summary>
        /// Draft state; it has no effect on filtering until Apply copies it into the applied fields
        /// below.
        /// </summary>
        private bool _useRange;
        private DateTime? _fromDate;
        private DateTime? _fromTime;
        private DateTime? _toDate;
        private DateTime? _toTime;

        private bool _appliedUseRange;
        private DateTime? _appliedFrom;
        private DateTime? _appliedTo;

        public bool UseRange
        {
            get => _useRange;
            set
            {
                _useRange = value;
                OnPropertyChanged();
                // IsToEnabled is computed from UseRange, so its change has to be raised here as
                // well.
                OnPropertyChanged(nameof(IsToEnabled));
            }
        }

        public bool IsToEnabled => UseRange;

        /// <summary>Дата «от» (при режиме одного дня используется как эталонная дата).</summary>
        public DateTime? FromDate
        {
            get => _fromDate;
            set { _fromDate = value; OnPropertyChanged(); }
        }

        public DateTime? FromTime
        {
            get => _fromTime;
            set { _fromTime = value; OnPropertyChanged(); }
        }

        public DateTime? ToDate
        {
            get => _toDate;
            set { _toDate = value; OnPropertyChanged(); }
        }

        public DateTime? ToTime
        {
            get => _toTime;
            set { _toTime = value; OnPropertyChanged(); }
        }

        public bool AppliedUseRange
        {
            get => _appliedUseRange;
            private set { _appliedUseRange = value; OnPropertyChanged(); }
        }

        public DateTime? AppliedFrom
        {
            get => _appliedFrom;
            private set { _appliedFrom = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsActive)); }
        }

        public DateTime? AppliedTo
        {
            get => _appliedTo;
            private set { _appliedTo = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsActive)); }
        }

        /// <summary>
        /// Active when there is a lower bound, or, in range mode, an upper bound alone, as when
        /// only ToDate was set with UseRange on.
        /// </summary>
        public bool IsActive => AppliedFrom.HasValue || (AppliedUseRange && AppliedTo.HasValue);

        /// <summary>
        /// Takes only the calendar day of date and only the time of day of time: date 5 March 14:00
        /// with time 09:30 gives 5 March 09:30, and no time gives midnight.
        /// </summary>
        private static DateTime? BuildFrom(DateTime? date, DateTime? time)
        {
            if (!date.HasValue)
                return null;

            var t = time.HasValue ? time.Value.TimeOfDay : TimeSpan.Zero;
            return date.Value.Date + t;
        }

        /// <summary>
        /// With no time, the upper bound is the last tick of the day, 5 March 23:59:59.9999999, so
        /// the whole day stays inside the inclusive range.
        /// </summary>
        private static DateTime? BuildTo(DateTime? date, DateTime? time)
        {
            if (!date.HasValue)
                return null;

            if (!time.HasValue)
                return date.Value.Date.AddDays(1).AddTicks(-1);

            return date.Value.Date + time.Value.TimeOfDay;
        }

        public void Apply()
        {
            // Nothing usable was entered, since a ToDate only counts in range mode, so the applied
            // state is emptied.
            if (!FromDate.HasValue && !(UseRange && ToDate.HasValue))
            {
                AppliedUseRange = false;
                AppliedFrom = null;
                AppliedTo = null;
                return;
            }

            if (!UseRange)
            {
                // A single day without a time becomes the range from 00:00 to the last tick of
                // that day, so AppliedUseRange is true even though UseRange is off.
                if (FromDate.HasValue && !FromTime.HasValue)
                {
                    AppliedUseRange = true;
                    AppliedFrom = FromDate.Value.Date;
                    AppliedTo = FromDate.Value.Date.AddDays(1).AddTicks(-1);
                    return;
                }

                // A single day with a time is one exact moment, and AppliedTo stays null.
                AppliedUseRange = false;
                AppliedFrom = BuildFrom(FromDate, FromTime);
                AppliedTo = null;
                return;
            }

            AppliedUseRange = true;
            // In range mode either bound may come back null, leaving that side open; a FromTime
            // without a FromDate is ignored.
            var from = BuildFrom(FromDate, FromTime);
            var to = BuildTo(ToDate, ToTime);

            // Reversed inputs are swapped, so picking 10 March to 2 March filters 2 March 00:00 to
            // the end of 10 March; each date keeps its own time, a date without one its whole day.
            if (from.HasValue && to.HasValue && to.Value < from.Value)
            {
                from = BuildFrom(ToDate, ToTime);
                to = BuildTo(FromDate, FromTime);
            }

            AppliedFrom = from;
            AppliedTo = to;
        }

        /// <summary>
        /// Resets draft and applied state alike, so IsActive turns false at once without another
        /// Apply.
        /// </summary>
        public void Clear()
        {
            UseRange = false;
            FromDate = null;
            FromTime = null;
            ToDate = null;
            ToTime = null;
            AppliedUseRange = false;
            AppliedFrom = null;
            AppliedTo = null;
        }
    }
}
