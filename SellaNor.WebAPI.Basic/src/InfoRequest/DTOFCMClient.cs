/*
 * Holds Firebase client settings and can render them all as one string.
 */
namespace SellaNor.WebAPI.Basic.DTOs.InfoRequest
{
    public class DTOFCMClient
    {
        public string FirebaseAppId { get; set; }
        public string FirebaseApiKey { get; set; }
        public string SenderId { get; set; }
        public string FirebaseDatabaseUrl { get; set; }
        public string FirebaseStorageBucket { get; set; }

        /// <summary>
        /// Returns key=value pairs joined by semicolons in a fixed order; a null property gives an
        /// empty value, for example "SenderId=;".
        /// </summary>
        public override string ToString()
        {
            return $"FirebaseAppId={FirebaseAppId};FirebaseApiKey={FirebaseApiKey};SenderId={SenderId};FirebaseDatabaseUrl={FirebaseDatabaseUrl};FirebaseStorageBucket={FirebaseStorageBucket}";
        }
    }
}
