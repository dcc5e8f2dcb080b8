/*
 * EventArgs subclass carrying one settable boolean, resultOfGoingBack, for back-button handlers.
 */
using System;
namespace BelroFen.Helpers
{
    public class BackButtonEventArgs : EventArgs
    {
        public bool resultOfGoingBack { get; set; }
    }
}
