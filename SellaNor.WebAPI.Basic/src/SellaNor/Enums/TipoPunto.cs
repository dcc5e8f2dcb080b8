namespace SellaNor.Enums
{
    /// <summary>Point type of a signal: 0 is analog and 0, 1, 2 are the types a chart accepts, so each generation of names shares those three values and the chart formats every type it accepts.</summary>
    public enum TipoPunto
    {
        Analogic = 0,
        Digital = 1,
        String = 2,
        Discrete = 3,

        Analogical = Analogic,
        Real = Analogic,
        Continuo = Analogic,
        AnalogMeasurements = Digital,
        Final = Digital,
        Puntual = Digital,
        AnalogSetpoint = String,
        Inicial = String,
        Tritonado = String
    }
}
