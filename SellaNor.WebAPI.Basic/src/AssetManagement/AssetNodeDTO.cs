/*
 * Describes one asset node with its id, name, type strings and a string-to-string property map.
 */
using System.Collections.Generic;

namespace SellaNor.WebAPI.Basic.DTOs.AssetManagement
{
    public class AssetNodeDTO
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string NodeType { get; set; }
        public string TypeElement { get; set; }
        /// <summary>
        /// These counts are nullable, so a node can be sent without child or signal totals.
        /// </summary>
        public int? CountChildren { get; set; }
        public int? CountSignals { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
