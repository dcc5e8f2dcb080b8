/*
 * Pairs a page of signal points with an integer total of points.
 */
using System.Collections.Generic;

namespace BelroFen.Models
{
    /// <summary>
    /// Puntos paginados
    /// </summary>
    public class PagedSignal
    {
        public List<Signal> Puntos { get; set; }
        public int TotalPuntos { get; set; }
    }
}
