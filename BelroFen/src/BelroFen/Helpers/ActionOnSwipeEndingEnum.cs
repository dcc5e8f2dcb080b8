namespace BelroFen.Helpers
{
    /// <summary>
    /// ActionOnSwipeEnding. Indica las acciones disponibles tras el Swipe.
    /// </summary>
    enum ActionOnSwipeEndingEnum
    {
        /// <summary>
        /// Explicit values; keep them stable if stored as integers.
        /// </summary>
        DoNothing = 0,
        OpenDetails = 1,
        Read = 2,
        Recognize = 3,
    }
}
