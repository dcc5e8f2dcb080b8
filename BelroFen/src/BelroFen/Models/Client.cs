/*
 * Adds six string properties to the base client entity, which supplies the Id_Cliente primary key.
 */
using SMFramework.ViewModels;
using SQLite;

namespace BelroFen.Models
{
    public class Client :BaseClient
    {
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string LogoCliente { get; set; }
        public string Idioma { get; set; }
        public string ZonaHoraria { get; set; }
        public string TemaCSS { get; set; }
    }
}
