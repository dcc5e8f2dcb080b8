namespace BelroFen.Models
{
    /// <summary>
    /// Clase definition for Token
    /// </summary>
    public class Token
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        /// <summary>
        /// Lifetime of access_token as given by the server, usually in seconds.
        /// </summary>
        public int expires_in { get; set; }
    }
}
