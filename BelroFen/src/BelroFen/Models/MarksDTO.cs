/*
 * Transfer object bundling a list of MarkItem rows with sample-count and on-the-fly mark settings.
 */
using System.Collections.Generic;
using SMFramework.Entities;

namespace BelroFen.Models
{
    public class MarksDTO
    {
        public long MARCA_AL_VUELO_BASE { get; set; }
        public bool MarcasAlVuelo { get; set; }
        public List<MarkItem> Marks { get; set; }
        public long NUMERO_MUESTRAS_DESEADO { get; set; }
    }
}
