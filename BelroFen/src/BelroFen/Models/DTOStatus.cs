/*
 * Adds a Color to the status point parsed from its Estilo hex string; if Color.FromHex throws, the
 * app's MainColor is returned instead.
 */
using SellaNor.States.Models;
using SMFramework.Styles;
using System;
using Xamarin.Forms;

namespace BelroFen.Models
{
    public class DTOStatus : StatusPoint
    {
        public Color Color
        {
            get
            {
                try
                {
                    return Color.FromHex(Estilo);
                }
                catch (Exception)
                {
                    return Colors.MainColor;
                }
            }
        }
    }
}
