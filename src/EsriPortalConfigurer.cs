/*
 * Connects to an ArcGIS portal with stored credentials, lists the organization's maps as tree
 * items, expands a chosen map into layer items, and turns chosen maps into ordered layer
 * descriptions. Portal work in PopulateLayers, GetLayers and GetPortalItems, and the credential
 * test, runs under one static async lock. Those three methods reuse a portal object created on
 * first need by CreatePortal, after Authenticate has registered a credential. PopulateLayers and
 * GetLayers cache each loaded web map view model by its ordered tree item, so GetLayers loads only
 * maps not yet cached. Saved visibility in each item's VisibleLayers drives the checked, partially
 * checked and displayed states.
 */
namespace Lantedor.Platform.Maps.Configuration
{
    using Esri.ArcGISRuntime.ArcGISServices;
    using Esri.ArcGISRuntime.Data;
    using Esri.ArcGISRuntime.Layers;
    using Esri.ArcGISRuntime.Portal;
    using Esri.ArcGISRuntime.Security;
    using Esri.ArcGISRuntime.WebMap;
    using Lantedor.Concurrency.Tasks;
    using Lantedor.Diagnostics.Logging;
    using Lantedor.Mapping;
    using Lantedor.Mapping.Interface;
    using Lantedor.Mapping.Interface.Layers;
    using Lantedor.Sentinel.Resources;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// Esri Portal Configurer
    /// </summary>
    public class EsriPortalConfigurer : EsriBaseConfigurer
    {
        internal static readonly ILogger Logger = GlobalLogManager.GetClassLogger(typeof(EsriPortalConfigurer));
        /// <summary>
        /// Static, so one lock is shared by every configurer instance and portal calls from all of
        /// them run one at a time.
        /// </summary>
        public static AsyncLock s_portalAccessLock = new AsyncLock();
        /// <summary>
        /// Created lazily under the lock by the first method that needs it, then reused; it stays
        /// null while creation fails, so the next call tries again.
        /// </summary>
        private ArcGISPortal m_portal;

        /// <summary>
        /// Number of records to load.
        /// </summary>
        private const int NumberOfMapToQuery = 100;

        /// <inheritdoc/>
        public override MapConfigurerType Type => MapConfigurerType.EsriPortal;

        /// <summary>
        /// Map Provider ViewModels
        /// </summary>
        private readonly Dictionary<OrderedMapTreeItem, WebMapViewModel> m_mapViewModels = new Dictionary<OrderedMapTreeItem, WebMapViewModel>();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">UniqueId</param>
        public EsriPortalConfigurer(Guid id)
        {
            UniqueId = id;
        }

        /// <inheritdoc/>
        public override void Dispose()
        {

            // Each cached map's tree item was subscribed to when its tree was built, so the
            // subscription is dropped here before the cache is emptied.
            if (m_mapViewModels.Any())
            {
                foreach (var map in m_mapViewModels)
                {
                    UnsubscribeFromMapTreeItem(map.Key.Item);
                }
                m_mapViewModels.Clear();
            }

            // Runs after the local cleanup, so the subscriptions are released before the base
            // class disposes its own state.
            base.Dispose();
        }

        /// <inheritdoc/>
        public override bool Initialize(string serverUrl, string username, string password)
        {
            // Only stores the values; no connection is made here, because the portal is created
            // later from these fields when first needed. The method returns true whatever the
            // input.
            ServerUrl = serverUrl;
            Password = password;
            SetUsernameDomain(username);
            return true;
        }

        /// <inheritdoc/>
        public override async Task<MapProviderConnectionState> TestCredentials(string serverUrl, string username, string password)
        {
            // An empty address returns Offline at once, without taking the lock.
            if (string.IsNullOrEmpty(serverUrl))
            {
                return MapProviderConnectionState.Offline;
            }

            using (await s_portalAccessLock.LockAsync())
            {
                // Tests the credentials passed in, not the stored ones, and does not set the
                // cached portal.
                return await TryCreatePortal(serverUrl, username, password);
            }
        }

        /// <inheritdoc/>
        public override Task<IEnumerable<IMapTreeItem>> GetFolderTree()
        {
            return GetPortalItems();
        }

        /// <inheritdoc/>
        public override Task<IEnumerable<IMapTreeItem>> GetFolderTreeForItems(List<IMapTreeItem> maps)
        {
            // Builds check states from each map's saved VisibleLayers. For example, two saved
            // layers, one visible and one hidden, give IsChecked true and IsPartialChecked true.
            var newItems = new List<IMapTreeItem>();
            foreach (var item in maps)
            {
                var all = SelectAllLayers(item);
                if (item.VisibleLayers != null && item.VisibleLayers.Count > 0)
                {
                    // A map counts as checked when all layers are selected, or when any saved
                    // layer, or any sublayer of one, is visible.
                    item.IsChecked = all || item.VisibleLayers.Any(l => l.IsVisible || (l.SubLayers != null && l.SubLayers.Any(j => j.IsVisible)));
                    if (item.IsChecked)
                    {
                        // Any hidden layer or hidden sublayer under a checked map marks it as
                        // partly checked.
                        if (item.VisibleLayers.Any(l => !l.IsVisible || (l.SubLayers != null && l.SubLayers.Any(j => !j.IsVisible))))
                        {
                            item.IsPartialChecked = true;
                        }
                    }
                }
                else
                {
                    // With no saved layers, only the select-all result decides the check state.
                    item.IsChecked = all;
                }
                item.Type = MapTreeItemType.Map;
                // Subscribing here is what Dispose later undoes for maps that reach the view model
                // cache.
                SubscribeToMapTreeItem(item as MapTreeItem);
                newItems.Add(item);
            }

            // All work is synchronous, so an already completed task is returned.
            return Task.FromResult(newItems.AsEnumerable());
        }

        /// <inheritdoc/>
        public override async Task PopulateLayers(IMapTreeItem item)
        {
            using (await s_portalAccessLock.LockAsync())
            {
                // Check to see if already loaded.
                if (item.Items.Any(i => !i.IsEmpty))
                {
                    // Child layers are already loaded, so nothing is reloaded and UpdateChildren
                    // is not called.
                    return;
                }
                // Reuses the cached portal or creates one from the stored credentials; a null
                // result ends the method with only a debug trace.
                m_portal = m_portal ?? await CreatePortal();
                if (m_portal == null)
                {
                    Logger.TraceDebug("Failed to populate layers");
                    return;
                }

                try
                {
                    // The map is fetched by its portal item id, turned into a web map, and loaded
                    // into a view model whose layers become child items.
                    var webMapPortalItem = await ArcGISPortalItem.CreateAsync(m_portal, item.Id);
                    var webMap = await WebMap.FromPortalItemAsync(webMapPortalItem);
                    var vm = await WebMapViewModel.LoadAsync(webMap, m_portal);

                    foreach (var layer in vm.Map.Layers)
                    {
                        // With no saved layers, every layer follows the map's checked state.
                        // Otherwise a layer is checked only when its saved entry, matched by id
                        // ignoring case, is visible and has no sublayers or at least one visible
                        // sublayer.
                        var isChecked = item.IsCheckedOrPartialChecked && (item.VisibleLayers == null || item.VisibleLayers.Count == 0 || item.VisibleLayers.Any(i => (i.Id.EqualsIgnoreCase(layer.ID) && i.IsVisible && (i.SubLayers == null || i.SubLayers.Count == 0 || i.SubLayers.Any(j => j.IsVisible)))));
                        // A layer is partly checked when its saved entry is visible and has both
                        // visible and hidden sublayers.
                        var isPartialChecked = item.IsCheckedOrPartialChecked && item.VisibleLayers != null && item.VisibleLayers.Any(i => i.Id.EqualsIgnoreCase(layer.ID) && i.IsVisible && i.SubLayers != null && i.SubLayers.Any(j => j.IsVisible) && i.SubLayers.Any(j => !j.IsVisible));
                        var path = string.Empty;

                        AllLayersServiceInfo serviceInfo = null;
                        // Tiled layers clear this flag before their service layers are filled in.
                        var canChangeLayerVisibility = true;

                        // The path comes from the service address for map service layers, the
                        // source address for KML layers, and the feature table's service address
                        // for feature layers; any other layer type keeps an empty path.
                        if (layer is ArcGISDynamicMapServiceLayer)
                        {
                            path = (layer as ArcGISDynamicMapServiceLayer).ServiceUri;
                            // Dynamic and tiled layers also fetch full service details, which
                            // supply the sublayer list filled in below.
                            serviceInfo = await (layer as ArcGISDynamicMapServiceLayer).GetAllDetailsAsync();
                        }
                        else if (layer is ArcGISTiledMapServiceLayer)
                        {
                            path = (layer as ArcGISTiledMapServiceLayer).ServiceUri;
                            serviceInfo = await (layer as ArcGISTiledMapServiceLayer).GetAllDetailsAsync();
                            canChangeLayerVisibility = false;
                        }
                        else if (layer is KmlLayer)
                        {
                            path = (layer as KmlLayer).SourceUri;
                        }
                        else if (layer is FeatureLayer)
                        {
                            path = ((layer as FeatureLayer).FeatureTable as ServiceFeatureTable).ServiceUri;
                        }

                        List<VisibleLayer> subLayers = null;
                        if (item.VisibleLayers != null)
                        {
                            var parent = item.VisibleLayers.FirstOrDefault(i => i.Id.EqualsIgnoreCase(layer.ID));
                            if (parent != null)
                            {
                                subLayers = parent.SubLayers;
                            }
                        }

                        // Saved sublayers override the states worked out above. For example,
                        // sublayers [visible, hidden] give checked and partly checked; [hidden,
                        // hidden] give neither.
                        if (subLayers != null && subLayers.Count != 0)
                        {
                            isChecked = subLayers.Any(i => i.IsVisible);
                            isPartialChecked = isChecked && subLayers.Any(i => !i.IsVisible);
                        }

                        var layerItem = new MapTreeItem(item.Configurer, item)
                        {
                            Title = layer.DisplayName,
                            Id = layer.ID,
                            Type = MapTreeItemType.Layer,
                            Path = path,
                            IsChecked = isChecked,
                            IsPartialChecked = isPartialChecked,
                            VisibleLayers = subLayers,
                        };

                        if (serviceInfo != null)
                        {
                            // Only dynamic and tiled layers reach this call, since only they set
                            // serviceInfo.
                            FillSubLayers(layerItem, -1, serviceInfo.Layers.ToList(), canChangeLayerVisibility);
                        }
                        item.Add(layerItem);
                    }



                    // Cached with index 0; GetLayers later finds the entry by item reference and
                    // replaces the key with the ordered item it receives.
                    m_mapViewModels.Add(new OrderedMapTreeItem(0, item), vm);
                }
                catch (Exception ex)
                {
                    // Any failure while loading is traced and swallowed, leaving whatever children
                    // were added so far.
                    Logger.TraceDebug(ex, "Error in populate layers: " + ex.Message);
                }
            }

            // Runs after the lock is released, both when loading succeeded and when an exception
            // was caught.
            item.UpdateChildren();
        }

        /// <inheritdoc/>
        public override async Task<List<OrderedEsriLayer>> GetLayers(List<OrderedMapTreeItem> maps)
        {
            var layers = new List<OrderedEsriLayer>();

            // The cache is updated and any missing maps are loaded under the lock; building the
            // result from the cache happens after it is released.
            using (await s_portalAccessLock.LockAsync())
            {
                m_portal = m_portal ?? await CreatePortal();
                if (m_portal == null)
                {
                    Logger.TraceDebug("Failed to get layers");
                    return layers;
                }

                foreach (var map in maps)
                {
                    // A map already cached is found by tree item reference, so its view model is
                    // reused under the new ordered key instead of being loaded again.
                    if (m_mapViewModels.Keys.Any(i => i.Item == map.Item))
                    {
                        var kvp = m_mapViewModels.FirstOrDefault(i => i.Key.Item == map.Item);
                        m_mapViewModels.Remove(kvp.Key);     // We need to clear the oldItem because hashcode is impacted.
                        m_mapViewModels.Add(map, kvp.Value);
                    }
                    else
                    {
                        // Maps not yet cached are loaded the same way PopulateLayers loads them.
                        var webMapPortalItem = await ArcGISPortalItem.CreateAsync(m_portal, map.Item.Id);
                        var webMap = await WebMap.FromPortalItemAsync(webMapPortalItem);
                        var webMapViewModel = await WebMapViewModel.LoadAsync(webMap, m_portal);
                        m_mapViewModels.Add(map, webMapViewModel);
                    }
                }
            }

            // Cache entries whose key equals none of the requested maps become default pairs with
            // null key and value, which the check below skips.
            foreach (var mapViewModel in m_mapViewModels.Select(i => maps.Any(j => j == i.Key) ? i : default(KeyValuePair<OrderedMapTreeItem, WebMapViewModel>)).ToList())
            {
                if (mapViewModel.Key != null && mapViewModel.Value != null)
                {
                    var mapLayers = mapViewModel.Value.Map.Layers.ToList();
                    // Each map's layers are numbered from its index times 100. For example, index
                    // 2 gives its first layer 200, its second 201, and so on.
                    int count = mapViewModel.Key.Index * NumberOfMapToQuery;
                    foreach (var mapLayer in mapLayers)
                    {
                        // Layers that are not tiled, dynamic, KML or feature layers keep type
                        // Other and an empty address.
                        EsriLayerType type = EsriLayerType.Other;
                        var serviceUri = string.Empty;
                        if (mapLayer is ArcGISTiledMapServiceLayer)
                        {
                            type = EsriLayerType.Tiled;
                            serviceUri = (mapLayer as ArcGISTiledMapServiceLayer).ServiceUri;
                        }
                        else if (mapLayer is ArcGISDynamicMapServiceLayer)
                        {
                            type = EsriLayerType.Dynamic;
                            serviceUri = (mapLayer as ArcGISDynamicMapServiceLayer).ServiceUri;
                        }
                        else if (mapLayer is KmlLayer)
                        {
                            type = EsriLayerType.Kml;
                            serviceUri = (mapLayer as KmlLayer).SourceUri;
                        }
                        else if (mapLayer is FeatureLayer)
                        {
                            type = EsriLayerType.FeatureService;
                            serviceUri = ((mapLayer as FeatureLayer).FeatureTable as ServiceFeatureTable).ServiceUri;
                        }

                        // An empty saved list is treated the same as none.
                        var subLayers = (mapViewModel.Key.Item.VisibleLayers == null || mapViewModel.Key.Item.VisibleLayers.Count == 0 ? null : mapViewModel.Key.Item.VisibleLayers);
                        // A layer with no matching saved entry is displayed when its map is
                        // checked.
                        var isDisplayed = mapViewModel.Key.Item.IsChecked;

                        if (subLayers != null)
                        {
                            var sub = subLayers.FirstOrDefault(i => i.Id.EqualsIgnoreCase(mapLayer.ID));
                            if (sub != null)
                            {
                                // A matching saved entry decides the displayed flag instead of the
                                // map's check state.
                                isDisplayed = sub.IsVisible;
                            }
                            // The layer keeps only its own saved sublayers.
                            subLayers = sub?.SubLayers;
                        }

                        layers.Add(new OrderedEsriLayer(count, new EsriLayer()
                        {
                            Id = mapLayer.ID,
                            Title = mapLayer.DisplayName,
                            Type = type,
                            Url = serviceUri,
                            SubLayers = subLayers,
                            IsDisplayed = isDisplayed,
                        }, mapViewModel.Key.Item.Id));
                        // Advances the number so layers keep their order within the map's block.
                        count++;
                    }
                }
            }

            return layers;
        }

        /// <summary>
        /// Create My Portal Result Tree
        /// </summary>
        /// <returns>List of IMapTreeItem</returns>
        public async Task<IEnumerable<IMapTreeItem>> GetPortalItems()
        {
            var ret = new List<MapTreeItem>();

            using (await s_portalAccessLock.LockAsync())
            {
                // A failed portal creation yields one error item instead of an empty list, so the
                // tree always has something to show.
                m_portal = m_portal ?? await CreatePortal();

                if (m_portal == null)
                {
                    ret.Add(CreateErrorItem($"{TLanguage.GetString(1307)}: Authentication failed, could not log in. Please check credentials."));
                    return ret;
                }

                // Without a current user or a portal id, no search runs and the empty-result error
                // item below is added.
                if (m_portal?.CurrentUser != null)
                {
                    if (!string.IsNullOrEmpty(m_portal.ArcGISPortalInfo?.Id))
                    {
                        // Searches only the portal's own organization, sorted by title, and
                        // returns at most NumberOfMapToQuery results.
                        var query = $"type:(\"web map\" OR \"scene\" OR \"mapserver\" OR \"map server\" NOT \"web mapping application\") orgid:(\"{m_portal.ArcGISPortalInfo.Id}\")";
                        var searchParameters = new SearchParameters
                        {
                            QueryString = query,
                            SortField = "title",
                            SortOrder = QuerySortOrder.Ascending,
                            Limit = NumberOfMapToQuery
                        };
                        try
                        {
                            var items = await m_portal.SearchItemsAsync(searchParameters);
                            if (items?.Results != null)
                            {
                                foreach (var map in items.Results)
                                {
                                    // Results with an id already in the list are skipped, so each
                                    // map appears once.
                                    if (ret.All(i => i.Id != map.Id))
                                    {
                                        ret.Add(CreateMap(null, map.Id, map.Title, map.Url));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.TraceError(ex, "Error while SearchItemsAsync in GetPortalItems");
                            // A failed search becomes an error item carrying the exception
                            // message.
                            ret.Add(CreateErrorItem($"{TLanguage.GetString(1307)}: {ex.Message}"));
                        }
                    }
                }

                // Also covers a search that succeeded but returned nothing.
                if (ret.Count == 0)
                {
                    ret.Add(CreateErrorItem($"{TLanguage.GetString(1307)}: Unable to find maps on the server."));
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the stored Username and Password.
        /// </summary>
        private async Task<ArcGISPortal> CreatePortal(bool useAuthentication = true)
        {
            return await CreatePortal(Username, Password, useAuthentication);
        }

        private async Task<ArcGISPortal> CreatePortal(string username, string password, bool useAuthentication = true)
        {
            // Missing or whitespace credentials, or authentication set to false, give null without
            // contacting the server.
            if (useAuthentication && !string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                ArcGISPortal portal = null;
                try
                {
                    var result = await Authenticate(ServerUrl, username, password);

                    // Any result other than Online leaves the portal null, so the caller sees a
                    // failure.
                    if (result == MapProviderConnectionState.Online)
                    {
                        //#1 : Método utilizado para conectar usuários com ARCGIS sem gerar o token para atualizar ServerUrl corretamente.
                        portal = await ArcGISPortal.CreateAsync(new Uri(ServerUrl));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from authentication or portal creation are traced and turned into
                    // null.
                    Logger.TraceError(ex, $"Error while CreatePortal. Authentication failed to {ServerUrl}.");
                    return null;
                }

                return portal;
            }
            else
            {
                return null;
            }
        }

        private async Task<MapProviderConnectionState> TryCreatePortal(string serverUrl, string username, string password, bool useAuthentication = true)
        {
            // Returns Offline for missing credentials, for authentication set to false, and for
            // any exception; other non-Online authentication results such as TooManyLogins are
            // passed through.
            if (useAuthentication && !string.IsNullOrWhiteSpace(username) && !string.IsNullOrWhiteSpace(password))
            {
                try
                {
                    var result = await Authenticate(serverUrl, username, password);
                    if (result != MapProviderConnectionState.Online)
                    {
                        return result;
                    }

                    // Method used to connect users to ARCGIS without generating the token to correct ServerUrl update.
                    var portal = await ArcGISPortal.CreateAsync(new Uri(serverUrl));

                    // More valid but more exhaustive method:
                    // We have observed that just filling the portal correctly is not enough to ensure that the data is accessible.
                    // The SearchParameters will let us ensure that the data is found.
                    // We found it more valid to connect to the data and had the RequestFailed error handle this situation.
                    var query = $"type:(\"web map\" OR \"scene\" OR \"mapserver\" OR \"map server\" NOT \"web mapping application\") orgid:(\"{portal.ArcGISPortalInfo.Id}\")";
                    // One result is enough to prove the account can reach the organization's maps.
                    var searchParameters = new SearchParameters
                    {
                        QueryString = query,
                        SortField = "title",
                        SortOrder = QuerySortOrder.Ascending,
                        Limit = 1
                    };

                    var items = await portal.SearchItemsAsync(searchParameters);
                    // An empty search returns UnSupported rather than Offline, so reachable
                    // servers with no visible maps are told apart from failures.
                    return items != null && items.Results != null && items.Results.Any() ? MapProviderConnectionState.Online : MapProviderConnectionState.UnSupported;
                }
                catch (Exception ex)
                {
                    Logger.TraceError(ex, $"Error while CreatePortal. Authentication failed to {serverUrl}.");
                    return MapProviderConnectionState.Offline;
                }
            }
            else
            {
                return MapProviderConnectionState.Offline;
            }
        }

        private async Task<MapProviderConnectionState> Authenticate(string serverUrl, string username, string password)
        {
            // Empty username or password returns Offline without contacting the server.
            if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
            {
                try
                {
                    var credential = await IdentityManager.Current.GenerateCredentialAsync(serverUrl, username, password);
                    // The generated credential is added to the process-wide IdentityManager, so
                    // requests made afterwards can use it.
                    IdentityManager.Current.AddCredential(credential);
                    return MapProviderConnectionState.Online;
                }
                catch (Exception ex)
                {
                    // Detected only by this text in the exception message; any other failure
                    // returns Offline.
                    if (ex.Message.Contains("Too many invalid logins."))
                    {
                        Logger.TraceDebug(ex, "Too many invalid logins. Please try again later.");
                        return MapProviderConnectionState.TooManyLogins;
                    }

                    Logger.TraceError(ex, $"Authentication failed to {serverUrl}. Could not log in using username {username} and the provided password. Please check credentials.");

                    return MapProviderConnectionState.Offline;
                }
            }
            else
            {
                return MapProviderConnectionState.Offline;
            }
        }
    }
}
