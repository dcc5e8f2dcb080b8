using System.Collections.Generic;

namespace SellaNor.WebAPI.Basic.DTOs.Marks
{
    /// <summary>
    /// The time marks offered to the interface, together with the settings used when marks are
    /// generated on the fly.
    /// </summary>
    public class DTOMarks
    {
        /// <summary>
        /// Lista de marcas disponibles, junto con su offset en ms
        /// </summary>
        public List<DTOMark> Marks { get; set; }
        
        /// <summary>
        /// Indica si el sistema está generando marcas de tiempo al vuelo.
        /// </summary>
        public bool MarcasAlVuelo { get; set; }

        /// <summary>
        /// Marca base fija usada por el sistema, en milisegundos
        /// </summary>
        public long MARCA_AL_VUELO_BASE { get; set; }

        /// <summary>
        /// Número de muestras deseado, en caso de marcas de tiempo al vuelo
        /// </summary>
        public long NUMERO_MUESTRAS_DESEADO { get; set; }
    }

    /// <summary>
    /// One selectable time mark. Value and RangeTime are both offsets in milliseconds, but
    /// RangeTime is the one used to filter database searches.
    /// </summary>
    public class DTOMark
    {
        /// <summary>
        /// Identificador de la marca
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Diferencia del tiempo de la marca actual con respecto al resto
        /// </summary>
        public double DiferenciaTiempo { get; set; }

        /// <summary>
        /// Nombre de la marca a mostrar en la interfaz (ej: 24h, 24h:30m)
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Offset de las marcas de tiempo en ms
        /// </summary>
        public long Value { get; set; }

        /// <summary>
        /// Offset en ms a usar en los filtros de búsqueda de BBDD para marcas
        /// de tiempo.
        /// </summary>
        public long RangeTime { get; set; }
    }
}
