/*
 * Describes one dashboard element: what it shows, its grid position and size, and several boolean
 * flags.
 */
using SellaNor.Enums.Dashboards;

namespace SellaNor.WebAPI.Basic.DTOs.Dashboard
{
    public class DTODashboardElement
    {
        public string Id_Elemento_Jerarquia { get; set; }
        public string Id_Tipo_Jerarquia { get; set; }
        public string Titulo { get; set; }
        public string Color { get; set; }
        public string Id_Agrupacion { get; set; }
        /// <summary>
        /// Typed as long, unlike the int grid fields below.
        /// </summary>
        public long Intervalo { get; set; }
        public bool EsHoja { get; set; }
        public WidgetType TipoWidget { get; set; }
        public bool TienePermisos { get; set; }
        public bool EsTransicion { get; set; }
        public int Id { get; set; }
        /// <summary>
        /// Fila, Columna, Ancho and Alto are plain ints with no range checks here.
        /// </summary>
        public int Fila { get; set; }
        public int Columna { get; set; }
        public int Ancho { get; set; }
        public int Alto { get; set; }
        /// <summary>
        /// Uses the same WidgetType enum as TipoWidget, but it is a separate property, and setting
        /// one does not change the other.
        /// </summary>
        public WidgetType TipoDocumento { get; set; }
    }
}
