// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
namespace Esri.ArcGISRuntime.Security
{
    /// <summary>
    ///     A token generated for a user of a server.
    /// </summary>
    public class Credential
    {
        public string ServiceUri { get; set; }

        public string UserName { get; set; }

        public string Token { get; set; }
    }
}
