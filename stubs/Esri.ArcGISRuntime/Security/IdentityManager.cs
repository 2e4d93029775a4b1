// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Security
{
    /// <summary>
    ///     Generates tokens and keeps one credential per server for the runtime's later requests.
    /// </summary>
    public class IdentityManager
    {
        private readonly ConcurrentDictionary<string, Credential> m_credentials = new ConcurrentDictionary<string, Credential>();

        public static IdentityManager Current { get; } = new IdentityManager();

        /// <summary>
        ///     Signs in at the token service that the server's info names. The options are accepted; the
        ///     server's default validity applies.
        /// </summary>
        public async Task<Credential> GenerateCredentialAsync(string url, string username, string password, GenerateTokenOptions options = null)
        {
            var trimmed = url.TrimEnd('/');
            var rest = (trimmed + "/").IndexOf("/rest/", StringComparison.OrdinalIgnoreCase);
            var infoUrl = rest >= 0 ? trimmed.Substring(0, rest) + "/rest/info" : trimmed + "/sharing/rest/info";
            var info = await RestClient.GetAsync(infoUrl, string.Empty).ConfigureAwait(false);
            var tokenServiceUrl = (string)info["authInfo"]?["tokenServicesUrl"];
            if (string.IsNullOrEmpty(tokenServiceUrl))
            {
                throw new InvalidOperationException($"{url} names no token service.");
            }

            var answer = await RestClient.PostAsync(tokenServiceUrl, new Dictionary<string, string>
            {
                ["username"] = username,
                ["password"] = password,
                ["f"] = "json"
            }).ConfigureAwait(false);
            return new Credential { ServiceUri = url, UserName = username, Token = (string)answer["token"] };
        }

        /// <summary>
        ///     Keeps the credential for the requests to its server (scheme, host and port).
        /// </summary>
        public void AddCredential(Credential credential)
        {
            m_credentials[ServerOf(credential.ServiceUri)] = credential;
        }

        internal string FindToken(string url)
        {
            return m_credentials.TryGetValue(ServerOf(url), out var credential) ? credential.Token : null;
        }

        private static string ServerOf(string url)
        {
            return new Uri(url).GetLeftPart(UriPartial.Authority).ToLowerInvariant();
        }
    }
}
