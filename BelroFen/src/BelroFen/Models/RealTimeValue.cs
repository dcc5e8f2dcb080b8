/*
 * Holds the latest reading of one tag, stored in SQLite under that TAG, and builds the display
 * text for it.
 */
using System;
using SMFramework.Entities;
using SQLite;
using SMFramework.ViewModels;

namespace BelroFen.Models
{
    /// <summary>
    /// Clase definition for RealTimeValue
    /// </summary>
    public class RealTimeValue : BaseViewModel, IEntity
    {
        public int? ID { get; set; }
        /// <summary>
        /// TAG is the primary key. ID is nullable and plays no part in identity.
        /// </summary>
        [PrimaryKey]
        public string TAG { get; set; }
        public int Type { get; set; }
        public DateTime Moment { get; set; }
        public int State { get; set; }
        /// <summary>
        /// Value is not stored, so a reloaded row has a null Value and depends on FormattedValue
        /// for its text.
        /// </summary>
        [Ignore]
        public object Value { get; set; }
        private string _formattedValue;
        public string FormattedValue
        {
            get { return _formattedValue; }
            set
            {
                _formattedValue = value;
            }
        }
        /// <summary>
        /// Uses a non-empty FormattedValue first, then Value.ToString(), and otherwise "****". For
        /// example, FormattedValue "" with Value 3.5 gives "3.5".
        /// </summary>
        public string RealValue
        {
            get
            {
                if (!string.IsNullOrEmpty(FormattedValue))
                    return FormattedValue;
                if (Value != null)
                    return Value.ToString();
                else
                    return "****";
            }
        }
        public string Units { get; set; }

        private string _valueString = "";
        [Ignore]
        public bool isAnomal { get; set; }

        [Ignore]
        public string NextDataFormattedValue { get; set; }

    }
}
