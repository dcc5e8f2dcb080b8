/*
 * Holds the criteria for an alarm query; nothing in this type validates or applies them.
 */
using System;
using System.Collections.Generic;

namespace SellaNor.WebAPI.Basic.DTOs.Alarms
{
    public class DTOAlarmFilter
    {
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// Severity, Actives and Acknowledged are nullable so they can be left unset; the
        /// non-nullable fields default to zero or false instead.
        /// </summary>
        public Enums.Severity? Severity { get; set; }
        public bool? Actives { get; set; }
        public bool? Acknowledged { get; set; }
        public bool RealTime { get; set; }
        public int DurationFrom { get; set; }
        public int DurationTo { get; set; }
        public List<string> Tags { get; set; }
    }
}
