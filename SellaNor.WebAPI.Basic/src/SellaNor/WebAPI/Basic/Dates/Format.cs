using System;

namespace SellaNor.WebAPI.Basic.Dates
{
    /// <summary>
    /// Funcionalidades de utilidad para formatear fechas
    /// </summary>
    public static class Format
    {
        /// <summary>
        /// Unidades de tiempo reconocidas como válidas en formato cadena. 
        /// </summary>
        static private char[] timeUnits        = { 'Y', 'M', 'w', 'd', 'h', '\'', '"'};
        /// <summary>
        /// Valor en segundos de las unidades de tiempo reconocidas como válidas en formato cadena. 
        /// </summary>
        static private int[] timeUnitValues  = { 365 * 24 * 3600, 30 * 24 * 3600, 7 * 24 * 3600, 
                                             24 * 3600, 3600, 60, 1 };

        /// <summary>
        /// Converts a time given in "human" format to a number of seconds.
        /// Each space-separated part is a number followed by a single unit letter.
        /// </summary>
        /// <param name="value">string representing time</param>
        /// <returns>value in seconds, or -1 if a part cannot be parsed</returns>
        public static int ConvertToSeconds(string value) 
        {
            // Parts are added together. For example, "1d 2h" gives 86400 + 7200 = 93600. An empty
            // string returns 0, and a null value throws.
            int  TotalSeconds = 0;
            // Parts are split on single spaces only. Consecutive spaces produce empty parts, which
            // match no unit and are skipped.
            string[] subStrings = value.Split(' ');
            for (int i = 0; i < subStrings.Length; ++i) 
            {
                string subStr = subStrings[i];
                // Every unit is tried against every part. A part with no recognised unit character
                // adds nothing and does not cause -1.
                for (int j = 0; j < timeUnits.Length; ++j) 
                {
                    // Matching is case sensitive: 'M' is a 30-day month, an apostrophe means
                    // minutes and a double quote means seconds.
                    int index = subStr.IndexOf(timeUnits[j]);
                    if (index != -1) 
                    { // found a "timeUnit"
                        int Value = -1;
                        try 
                        {
                            // The last character is always dropped as the unit. A non-numeric
                            // rest, such as "2hh", or a number too large for int makes Convert
                            // throw, which returns -1.
                            Value = Convert.ToInt32(subStr.Substring(0, subStr.Length - 1));
                            Value = Value * timeUnitValues[j];
                            TotalSeconds += Value;
                        } 
                        catch (Exception)
                        {
                            return -1;
                        }
                    } 
                }
            }
            return TotalSeconds;
        }
    }
}
