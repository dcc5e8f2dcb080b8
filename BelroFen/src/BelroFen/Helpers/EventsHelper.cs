using System;
using System.Collections.Generic;
using BelroFen.Models;

namespace BelroFen.Helpers
{
    
    // Signal Event argument --> se utiliza para pasar por parámetro los signals para el gráfico "multisignal"
    class SignalEventArgs : EventArgs
    {
        public List<Signal> signals { get; set; }
    }

    /// <summary>
    /// Carries a web part's parameter list to event handlers.
    /// </summary>
    class ParamsWebPartEventArgs : EventArgs
    {
        public List<ParameterWebPart> parameters { get; set; }
    }
}
