/*
 * Pairs version information with a flag for compatibility with the API.
 */
namespace SellaNor.WebAPI.Basic.DTOs.InfoRequest
{
    public class DTOCompatibilityInfo
    {
        public DTOVersionInfo VersionInfo { get; set; }
        public bool IsCompatibleWithAPI { get; set; }
    }
}
