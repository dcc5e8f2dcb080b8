namespace BelroFen.Platform
{
    /// <summary>
    /// A platform culture name such as "es-ES" or "es_ES"; LanguageCode is the part before the
    /// separator, used when .NET does not know the whole name.
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            LanguageCode = platformCultureString.Replace("_", "-").Split('-')[0];
        }

        public string LanguageCode { get; private set; }
    }
}
