// Stand-in for the Esri ArcGIS Runtime SDK for .NET (10.2 API), which no registry here serves:
// only the members the configurers call, doing their work over HTTP against the ArcGIS REST API.
using System.Threading.Tasks;

namespace Esri.ArcGISRuntime.Layers
{
    /// <summary>
    ///     A layer of a map.
    /// </summary>
    public abstract class Layer
    {
        public string ID { get; set; }

        public string DisplayName { get; set; }

        /// <summary>
        ///     Reads what the layer needs from its source; throws when the source can't serve it.
        /// </summary>
        public virtual Task InitializeAsync()
        {
            return Task.CompletedTask;
        }
    }
}
