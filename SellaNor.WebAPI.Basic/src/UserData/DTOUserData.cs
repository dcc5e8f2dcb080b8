/*
 * Holds one user's account, contact and preference fields; apart from the integer id, every field
 * is a string with no format checks.
 */
namespace SellaNor.WebAPI.Basic.DTOs.UserData
{
    public class DTOUserData
    {
        public int Id_Usuario { get; set; }
        public string Usuario { get; set; }
        public string Nombre { get; set; }
        public string Apellidos { get; set; }
        public string Direccion { get; set; }
        public string Telefono { get; set; }
        public string Email { get; set; }
        public string Idioma { get; set; }
        public string ZonaHoraria { get; set; }
        public string TemaCSS { get; set; }  
    }
}
