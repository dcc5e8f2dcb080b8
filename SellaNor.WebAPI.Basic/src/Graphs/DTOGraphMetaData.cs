/*
 * Holds graph identifiers and a title, plus a compact series form that stores points as raw
 * arrays.
 */
using System.Collections.Generic;

namespace SellaNor.WebAPI.Basic.DTOs.Graphs
{
    public class DTOGraphMetaData
    {
        public int Id_Grafica { get; set; }
        public int Id_Jerarquia { get; set; }
        //Node Kind que se pasa a la web es SellaNor.Enums.Dashboards.WidgetType
        public int NodeKind { get; set; }
        public string Title { get; set; }
    }

    public class DTOGraphData23
    {
        /// <summary>
        /// Each point is a bare double array, so this type fixes neither its length nor the order
        /// of its values.
        /// </summary>
        public List<double[]> Datos { get; set; }
        public long Intervalo { get; set; }
        public string Unidades { get; set; }
    }
}
