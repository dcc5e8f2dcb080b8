/*
 * Serialisable start-page options: which element to start on and whether to show the menu.
 */
using System.Runtime.Serialization;
using SellaNor.Enums.Homepage;

namespace SellaNor.WebAPI.Basic.DTOs.Hierarchy
{
    [DataContract]
    public class DTOInitPageOptions
    {
        [DataMember]
        public StartType ElementoInicio { get; set; }

        [DataMember]
        public bool MostrarMenu { get; set; }
    }
}
