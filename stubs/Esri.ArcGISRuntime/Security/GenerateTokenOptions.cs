// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
namespace Esri.ArcGISRuntime.Security
{
    /// <summary>
    ///     How a token is asked for.
    /// </summary>
    public class GenerateTokenOptions
    {
        /// <summary>
        ///     Minutes the token is valid; -1 asks for the longest the server gives.
        /// </summary>
        public int TokenValidity { get; set; }

        public TokenAuthenticationType TokenAuthenticationType { get; set; }
    }

    public enum TokenAuthenticationType
    {
        ArcGISToken
    }
}
