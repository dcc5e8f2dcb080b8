namespace SellaNor.Enums
{
    /// <summary>Statistic of a graph series, sent to the server as its number: None = 0 is "not chosen", and only spelling variants share a value (Max/Maximum, Min/Minimum, StdDesviation/StandardDeviation) so a statistic picked by its description is also formatted as one.</summary>
    public enum StatisticFields
    {
        None = 0,
        SV = 1,
        value = 2,
        status = 3,
        Absolute = 4,
        Accumulated = 5,
        Amplitude = 6,
        Average = 7,
        Count = 8,
        Maximum = 9,
        Minimum = 10,
        MaxMin = 11,
        Range = 12,
        Mode = 13,
        ModeValue = 14,
        ModeCount = 15,
        OutLiers = 16,
        SamplesFalse = 17,
        SamplesTrue = 18,
        StandardDeviation = 19,
        Variance = 20,

        Max = Maximum,
        Min = Minimum,
        StdDesviation = StandardDeviation
    }
}
