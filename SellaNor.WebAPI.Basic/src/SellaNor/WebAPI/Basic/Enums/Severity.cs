namespace SellaNor.WebAPI.Basic.Enums
{
    /// <summary>
    /// Define las severidades de alarmas permitidas.
    /// </summary>
    public enum Severity
    {
        /// <summary>
        /// The numeric values are ordered by increasing severity and can be compared numerically.
        /// </summary>
        TRIVIAL = 0,
        LOW = 1,
        MEDIUM = 2,
        HIGH = 3,
        CRITICAL = 4
    }
}
