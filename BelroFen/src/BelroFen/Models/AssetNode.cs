using SMFramework.Entities;
using SQLite;
using System.Collections.Generic;

namespace BelroFen.Models
{
    /// <summary>
    /// Locally cached asset tree node, keyed by the asset ID.
    /// </summary>
    public class AssetNode : IEntity
    {
        [PrimaryKey]
        public int ID { get; set; }   //ID del asset
        public string Name { get; set; }
        public string NodeType { get; set; }
        public string TypeElement { get; set; }
        public int? CountChildren { get; set; }
        public int? CountSignals { get; set; }
        /// <summary>
        /// Ignored by SQLite, so Properties is always empty after loading from the local DB.
        /// </summary>
        [Ignore]
        public Dictionary<string, string> Properties { get; set; }  //Las propiedades se obtendran a través de la api bajo demanda
        public int? idHierarchyFather { get; set; }
        public int? idAssetFather { get; set; }
        /// <summary>
        /// Marks whether this node's children are already stored locally, so they need not be
        /// fetched again.
        /// </summary>
        public bool ChildsOnLocalDB { get; set; }
    }
}
