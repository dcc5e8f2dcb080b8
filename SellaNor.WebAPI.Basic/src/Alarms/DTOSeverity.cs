/*
 * Groups a file name, a colour and a hash string as settable properties.
 */
namespace SellaNor.WebAPI.Basic.DTOs.Alarms
{
    public class DTOSeverity
    {
        public string FileName { get; set; }
        public string Color { get; set; }
        public string Hash { get; set; }
    }
}
