/*
 * Carries one alarm record as plain settable properties with no logic of its own.
 */
using System;

namespace SellaNor.WebAPI.Basic.DTOs.Alarms
{
    public class DTOAlarm
    {
        public string Id { get; set; }
        public string Pid { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        /// <summary>
        /// Nullable, so an alarm can be sent without an end date; nothing here checks that EndDate
        /// is later than Date.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public short ErrorCode { get; set; }
        public int Severity { get; set; }
        public bool Ack { get; set; }
        public DateTime? AckDate { get; set; }
        public string AckUser { get; set; }
        public int State { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Typed as object, so value types are boxed; FormattedValue and Units are separate strings
        /// and are not derived from it here.
        /// </summary>
        public object Value { get; set; }
        public string FormattedValue { get; set; }
        public string Units { get; set; }
    }
}
