/*
 * Holds one client's integer id plus its name, description, logo, language, time zone and CSS
 * theme as plain strings, with no behaviour.
 */
namespace SellaNor.WebAPI.Basic.DTOs.Clients
{
    public class DTOClientData
    {
        public int Id_Cliente { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string LogoCliente { get; set; }
        public string Idioma { get; set; }
        public string ZonaHoraria { get; set; }
        public string TemaCSS { get; set; }  
    }
}
