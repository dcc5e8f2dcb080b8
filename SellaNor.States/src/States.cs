/*
 * Tests an integer status word against bit masks, where a match means every bit of the mask is set
 * in the status. PriorityState returns the first StatusPoint in list order whose mask matches,
 * while AllStates gathers every matching entry.
 */
namespace SellaNor.States
{
    using SellaNor.States.Models;
    using System;
    using System.Collections.Generic;
    public static class States
    {
        public static bool ComprobarEstado(int estado, Estados estadoComprobar)
        {
            return (estado & (int)estadoComprobar) == (int)estadoComprobar;
        }

        /// <summary>
        /// List order sets priority. An entry with a zero mask matches only a status of zero. Any
        /// exception, such as from a null list, is swallowed and gives null.
        /// </summary>
        public static StatusPoint PriorityState(int estado, List<StatusPoint> estados)
        {
            try
            {
                foreach (StatusPoint estadoI in estados)
                {
                    if (estadoI.Mascara != default(int))
                    {
                        if (Comprende(estado, estadoI.Mascara))
                        {
                            return estadoI;
                        }
                    }
                    else
                    {
                        if (estado == default(int))
                        {
                            return estadoI;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        public static List<T> AllStates<T>(int estado, List<T> estados, bool includeNormal = false)
        {
            List<T> response = new List<T>();
            try
            {
                foreach (T estadoI in estados)
                {
                    // When T is not StatusPoint this is null, so reading Mascara throws and the
                    // entries gathered so far are returned.
                    StatusPoint lambda = (estadoI as StatusPoint);

                    if (Comprende(estado, lambda.Mascara))
                    {
                        // A zero mask matches any status, because x & 0 is 0, so it is added only
                        // when includeNormal is true.
                        if (includeNormal || lambda.Mascara != default(int))
                            response.Add(estadoI);
                    }

                }
            }
            catch (Exception)
            {

            }
            return response;
        }


        /// <summary>
        /// Example: status 6 with mask 4 gives 4 &amp; 6 = 4, so true; with mask 5 it gives 4, not
        /// 5, so false.
        /// </summary>
        public static bool Comprende(int estado, int mascara)
        {
            if ((mascara & estado) == mascara)
            {
                return true;
            }
            return false;
        }
    }

    namespace Models
    {
        public class StatusPoint
        {
            public int Mascara { get; set; }
            public string Descripcion { get; set; }
            public string Estilo { get; set; }
            public string Nombre { get; set; }
        }
    }
}
