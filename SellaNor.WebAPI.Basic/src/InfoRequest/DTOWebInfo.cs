/*
 * Holds a scheme and a port; the port is kept as a string.
 */
namespace SellaNor.WebAPI.Basic.DTOs.InfoRequest
{
    public class DTOWebInfo
    {
        public string Scheme { get; set; }
        public string Port { get; set; }
    }
}
