/*
 * Carries a graph series as a list of point objects together with an interval, units and a session
 * Guid.
 */
using System;
using System.Collections.Generic;

namespace SellaNor.WebAPI.Basic.DTOs.Graphs
{
    public class DTOGraphData
    {
        public List<WebAPIGraphDataDTO> Datos{ get; set;}
        public long Intervalo{ get; set; }
        public string Unidades { get; set; }
        public Guid SessionID { get; set; }
    }

    /// <summary>
    /// One point with x, y, a second y value, an integer e and an anomaly flag; each defaults to
    /// zero or false.
    /// </summary>
    public class WebAPIGraphDataDTO
    {

        public double x { get; set; }
        public double y { get; set; }
        public double y2 { get; set; }
        public int e { get; set; }
        public bool isAnomal { get; set; }
    }
}
