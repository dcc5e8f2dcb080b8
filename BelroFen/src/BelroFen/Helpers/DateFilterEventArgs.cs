/*
 * Event arguments that carry a date filter selection: a date and hour range, the chosen range
 * index, and single choices of interval, interpolation and statistic, next to array forms of each
 * for several series, plus the selected signals. The class has no access modifier, so it is
 * internal to its assembly.
 */
using System;
using System.Collections.Generic;
using SellaNor.Enums;
using BelroFen.Models;

namespace BelroFen.Helpers
{
    class DateFilterEventArgs : EventArgs
    {
        public DateTime startDate { get; set; }
        public DateTime endDate { get; set; }
        public TimeSpan startHour { get; set; }
        public TimeSpan endHour { get; set; }
        public int selectedIndexRange { get; set; }
        public long? selectedInterval { get; set; }
        public string selectedIntervalText { get; set; }
        public int? selectedInterpolation { get; set; }
        public int?[] selectedInterpolationSeries { get; set; }
        public string[] selectedInterpolationTextSeries { get; set; }
        public StatisticFields? selectedStatistic { get; set; }
        public StatisticFields[] selectedStatisticSeries { get; set; }
        public long?[] selectedIntervalSeries { get; set; }
        public string[] selectedIntervalTextSeries { get; set; }
		public List<BelroFen.Models.Signal> signalsSelected { get; set; }
    }
}
