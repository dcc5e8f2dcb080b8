/*
 * Refit client for the token and permission checks, with api-version 2.5 and Keep-Alive false sent
 * on every request.
 */
using BelroFen.Models;
using Refit;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BelroFen.Services.Rest
{
	[Headers(new string[] { "Keep-Alive: false", "api-version: 2.5" })]
	public interface IAuthorizationApi
	{
		// Posts the dictionary as a form-urlencoded body. It is the only call here that takes no
		// Authorization header, since it is how the token is obtained.
		[Post("/api/Token")]
		Task<Token> GetToken([Body(BodySerializationMethod.UrlEncoded)]Dictionary<string, string> body);

		[Get("/api/Authorization/Token")]
		Task<HttpResponseMessage> GetTokenWeb([Header("Authorization")] string token);

		[Get("/api/Authorization/AllowRecognize")]
		Task<bool> GetAllowRecognize([Header("Authorization")] string token);

		// Returns the raw response, so validity has to be read from its status code.
		[Get("/api/Authorization/ValidToken")]
		Task<HttpResponseMessage> GetIsValidToken([Header("Authorization")] string token);

		[Get("/api/Authorization/ExistsConnection")]
		Task<bool> GetExistsConnection([Header("Authorization")] string token);

		[Get("/api/Authorization/RememberUser")]
		Task<bool> GetRememberUser([Header("Authorization")] string token);
	}
}
