/*
 * Describes one hierarchy node for serialisation; because of DataContract, DataContractSerializer
 * includes only the nine properties marked DataMember.
 */
using System.Runtime.Serialization;

namespace SellaNor.WebAPI.Basic.DTOs.Hierarchy
{
    [DataContract]
    public class DTOHierarchy
    {
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public int? IdAgrupacion { get; set; }

        [DataMember]
        public int? IdTipoAgrupacion { get; set; }

        [DataMember]
        public int? Orden { get; set; }

        [DataMember]
        public string Nombre { get; set; }

        [DataMember]
        public bool Leaf { get; set; }

        /// <summary>
        /// Nullable, so a node can have no parent id; Leaf, IsTransition and IsShortcut are
        /// independent flags.
        /// </summary>
        [DataMember]
        public int? Id_Padre { get; set; }

        [DataMember]
        public bool IsTransition { get; set; }

        [DataMember]
        public bool IsShortcut { get; set; }
    }
}
