/*
 * Saved alarm-filter settings: a date range, optional severity, active and acknowledged flags,
 * duration bounds and tag lists. They are keyed by an Id that the caller must set, because it is
 * not auto-incremented.
 */
using SellaNor.WebAPI.Basic.Enums;
using SMFramework.Entities;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace BelroFen.Models
{
    public class AlarmFilter : IEntity
    {
        [PrimaryKey]
        public int Id { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public SellaNor.WebAPI.Basic.Enums.Severity? Severity { get; set; }
        public bool? Actives { get; set; }
        public bool? Acknowledged { get; set; }
        public bool RealTime { get; set; }
        public int DurationFrom { get; set; }
        public int DurationTo { get; set; }
        /// <summary>
        /// SQLiteNetExtensions serializes this list into TagsBlobbed; only that string is a column,
        /// filled and read by the extension's WithChildren calls.
        /// </summary>
        [TextBlob(nameof(TagsBlobbed))]
        public List<string> Tags { get; set; }
        public string TagsBlobbed { get; set; }
        /// <summary>
        /// Serialized the same way into TagsDescriptionBlobbed.
        /// </summary>
        [TextBlob(nameof(TagsDescriptionBlobbed))]
        public List<string> TagsDescription { get; set; }
        public string TagsDescriptionBlobbed { get; set; }
        public int SelectedIndexRange { get; set; }
        public DateTime LastEndDateFilter { get; set; }
    }
}
