/*
 * Pairs a session Guid with an observable collection of real-time values.
 */
using BelroFen.Controls;
using System;

namespace BelroFen.Models
{
    public class DTOAnomaliesRTList
    {
        public Guid SessionID { get; set; }
        public CustomObservableCollection<RealTimeValue> Pids { get; set; }
    }
}
