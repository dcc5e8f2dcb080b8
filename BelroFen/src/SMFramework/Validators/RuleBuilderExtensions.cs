using System;
using FluentValidation;

namespace SMFramework.Validators
{
    public static class RuleBuilderExtensions
    {
        /// <summary>
        /// A server address: an http or https URL, or a host name (with port and path) to which
        /// http:// can be added. An empty value passes, as with FluentValidation's own rules.
        /// </summary>
        public static IRuleBuilderOptions<T, string> URL<T>(this IRuleBuilder<T, string> ruleBuilder)
        {
            return ruleBuilder.Must(value =>
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return true;
                }
                string url = value.Contains("://") ? value : "http://" + value;
                return Uri.TryCreate(url, UriKind.Absolute, out Uri uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && Uri.CheckHostName(uri.Host) != UriHostNameType.Unknown;
            });
        }
    }
}
