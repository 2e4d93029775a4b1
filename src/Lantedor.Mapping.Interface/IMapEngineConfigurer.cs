using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.Mapping.Interface.Layers;

namespace Lantedor.Mapping.Interface
{
    /// <summary>
    ///     A source of maps for the map engine: it connects to a provider, lists its maps and hands on their layers.
    /// </summary>
    public interface IMapEngineConfigurer : IDisposable
    {
        /// <summary>
        ///     The name shown for this configurer.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        ///     The kind of provider this configurer connects to.
        /// </summary>
        MapConfigurerType Type { get; }

        /// <summary>
        ///     The identifier that makes this configurer unique in a configuration.
        /// </summary>
        Guid UniqueId { get; set; }

        /// <summary>
        ///     True while the host edits the configuration rather than showing the map.
        /// </summary>
        bool IsInDesignMode { get; set; }

        /// <summary>
        ///     Initializes the configurer with its connection settings.
        /// </summary>
        bool Initialize(string serverUrl, string username, string password);

        /// <summary>
        ///     Tests the given connection settings.
        /// </summary>
        Task<MapProviderConnectionState> TestCredentials(string serverUrl, string username, string password);

        /// <summary>
        ///     Gets the tree of folders and maps that the provider offers.
        /// </summary>
        Task<IEnumerable<IMapTreeItem>> GetFolderTree();

        /// <summary>
        ///     Gets the tree of the given saved maps, restored with their check state.
        /// </summary>
        Task<IEnumerable<IMapTreeItem>> GetFolderTreeForItems(List<IMapTreeItem> maps);

        /// <summary>
        ///     Loads the layers of a map item as its children.
        /// </summary>
        Task PopulateLayers(IMapTreeItem item);

        /// <summary>
        ///     Gets the ordered layers of the given maps for the map engine.
        /// </summary>
        Task<List<OrderedEsriLayer>> GetLayers(List<OrderedMapTreeItem> maps);
    }
}
