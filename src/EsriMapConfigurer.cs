/*
 * Connects to a single ArcGIS map service and turns it into map tree items and ordered layers.
 * Initialize stores the server URL, password and username; ValidateCredentials then downloads the
 * JSON at the URL from GetRequestedUrl. A response with a "mapName" property and no "error" text
 * counts as a working connection. GetFolderTree uses that check to return either one map item for
 * the server or an error item. PopulateLayers loads the service as a tiled layer, falls back to a
 * dynamic one, and fills the item's sub-layer tree. GetLayers and GetAllSelectedSubLayers turn
 * chosen tree items into ordered layers with visibility lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Layers;

using Lantedor.Mapping;
using Lantedor.Mapping.Engine.ESRI;
using Lantedor.Mapping.Interface;
using Lantedor.Mapping.Interface.Layers;

using Lantedor.Diagnostics.Logging;
using Newtonsoft.Json.Linq;

namespace Lantedor.Platform.Maps.Configuration
{
    public class EsriMapConfigurer : EsriBaseConfigurer
    {
        internal static readonly ILogger Logger = GlobalLogManager.GetClassLogger(typeof(EsriMapConfigurer));

        public override MapConfigurerType Type => MapConfigurerType.ESRI;

        public EsriMapConfigurer(Guid id)
        {
            UniqueId = id;
        }

        public override bool Initialize(string serverUrl, string username, string password)
        {
            ServerUrl = serverUrl;
            Password = password;
            // The username goes through SetUsernameDomain rather than a plain property. Initialize
            // never contacts the server, so it returns true for any input.
            SetUsernameDomain(username);
            return true;
        }

        public override async Task<MapProviderConnectionState> TestCredentials(string serverUrl, string username, string password)
        {
            // A null or empty URL fails at once, before any web client is created or any token is
            // requested.
            if (string.IsNullOrEmpty(serverUrl))
            {
                return MapProviderConnectionState.Failed;
            }

            // The client uses the credentials passed in, not the stored ones, so this test can run
            // before Initialize.
            var client = CreateWebClient(new NetworkCredential(username, password));

            //First we need to create a token
            var token = await GenerateToken(serverUrl, username, password, Logger);

            var requestUrl = serverUrl.GetJson();
            // If GenerateToken returns null, empty or whitespace, the request goes out with no
            // token parameter.
            if (!string.IsNullOrWhiteSpace(token))
            {
                requestUrl += $"&token={token}";
            }

            try
            {
                Logger.TraceDebug("Trying to download data from: {0}", serverUrl.GetJson());
                var data = await client.DownloadStringTaskAsync(requestUrl);
                Logger.TraceDebug("Response received: {0}", data);
                // Success needs both a top-level "mapName" property and no "error" substring
                // anywhere in the lowercased body. A body that is not JSON makes JObject.Parse
                // throw, which is logged and reported as Failed.
                return JObject.Parse(data)["mapName"] != null && !data.ToLower().Contains("error") ? MapProviderConnectionState.Connected : MapProviderConnectionState.Failed;
            }
            catch (Exception e)
            {
                Logger.TraceError(e, "Test credentials failed");
                return MapProviderConnectionState.Failed;
            }
            finally
            {
                // The client is disposed on every path once it exists, whether the download
                // succeeded or threw.
                client.Dispose();
            }
        }

        /// <summary>
        /// Does the same check as TestCredentials, but with stored state and the URL from
        /// GetRequestedUrl. Any exception returns false without being logged.
        /// </summary>
        public async Task<bool> ValidateCredentials()
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                return false;
            }

            var client = CreateWebClient();
            var requestUrl = await GetRequestedUrl();
            try
            {
                Logger.TraceDebug("Trying to download data from: {0}", requestUrl);
                var data = await client.DownloadStringTaskAsync(requestUrl);
                Logger.TraceDebug("Response received: {0}", data);
                return JObject.Parse(data)["mapName"] != null && !data.ToLower().Contains("error");
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                client.Dispose();
            }
        }

        public override async Task<IEnumerable<IMapTreeItem>> GetFolderTree()
        {
            var result = new List<IMapTreeItem>();

            // Each call makes a fresh network round trip. A failed check yields a single error
            // item instead of throwing.
            var credentialsAreValid = await ValidateCredentials();
            if (credentialsAreValid)
            {

                // The tree holds exactly one map entry, built from the server URL with a null
                // first argument.
                var defaultItem = CreateMap(null, ServerUrl, ServerUrl, MapTreeItemType.Map);
                result.Add(defaultItem);
            }
            else
            {
                var defaultItem = CreateErrorItem("Error: Unable to establish connection with the server.");
                result.Add(defaultItem);
            };

            return result.AsEnumerable();
        }

        /// <summary>
        /// Re-attaches saved items without any network call and forces each one to the Map type.
        /// </summary>
        public override Task<IEnumerable<IMapTreeItem>> GetFolderTreeForItems(List<IMapTreeItem> maps)
        {
            var res = new List<IMapTreeItem>();

            foreach (var map in maps)
            {
                if (map.VisibleLayers != null && map.VisibleLayers.Count > 0)
                {
                    // A checked map with at least one hidden saved layer is marked partially
                    // checked. The flag is only ever set here, never cleared.
                    if (map.IsChecked && map.VisibleLayers.Any(l => !l.IsVisible))
                    {
                        map.IsPartialChecked = true;
                    }
                }
                map.Type = MapTreeItemType.Map;
                // The as cast passes null for item implementations that are not MapTreeItem.
                SubscribeToMapTreeItem(map as MapTreeItem);
                res.Add(map);
            }

            return Task.FromResult(res.AsEnumerable());
        }

        public override async Task PopulateLayers(IMapTreeItem item)
        {
            if (item.Type != MapTreeItemType.Map)
            {
                return;
            }

            Logger.TraceInformation("Fetching details for layer : {0}", item.Path);

            try
            {
                bool canChangeLayerVisibility = true;

                // A malformed path throws here and is caught by the outer handler, so the item
                // still gets UpdateChildren.
                var mapUri = new Uri(item.Path);

                var token = await GetToken();

                Layer serviceLayer;
                try
                {
                    // A tiled layer is tried first. If InitializeAsync throws, the code builds a
                    // dynamic layer instead and does not initialize it.
                    serviceLayer = new ArcGISTiledMapServiceLayer(mapUri);
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        ((ArcGISTiledMapServiceLayer)serviceLayer).Token = token;
                    }
                    await serviceLayer.InitializeAsync();
                    // Only reached when the tiled load succeeds. FillSubLayers then receives
                    // false, so sub-layer visibility cannot be changed.
                    canChangeLayerVisibility = false;
                    Logger.TraceInformation("Map is a ArcGISTiledMapServiceLayer");
                }
                catch (Exception e)
                {
                    Logger.TraceInformation(e, "Map is a ArcGISDynamicMapServiceLayer");
                    serviceLayer = new ArcGISDynamicMapServiceLayer(mapUri);
                    if (!string.IsNullOrWhiteSpace(token))
                    {
                        ((ArcGISDynamicMapServiceLayer)serviceLayer).Token = token;
                    }
                }

                // there is an issue with dynamic map layers where the field "interval" is not correctly serialized for the query
                // we must call use the serviceInformationPage directly to bypass the serialization issues
                var layers = await GetLayersServiceInfo(serviceLayer, Logger);
                // Filling only happens when at least one layer has no parent. The -1 passed to
                // FillSubLayers marks the root level.
                if (layers != null && layers.Layers.Where(i => i.ParentLayer == null).Any())
                {
                    FillSubLayers(item, -1, layers.Layers.ToList(), canChangeLayerVisibility);
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e, "Failed to populate layers");
            }
            // Runs after both success and failure, so the item's children are refreshed either
            // way.
            item.UpdateChildren();
        }

        public override async Task<List<OrderedEsriLayer>> GetLayers(List<OrderedMapTreeItem> maps)
        {
            var layers = new List<OrderedEsriLayer>();
            foreach (var map in maps)
            {
                var layer = await GetLayer(map.Item);
                if (layer != null)
                {
                    layer.IsInDesignMode = IsInDesignMode;
                    // Sub-layers are computed only when the item has non-empty children or saved
                    // visibility entries. Otherwise SubLayers keeps whatever GetLayer set.
                    if (map.Item.Items.Any(i => i != null && !i.IsEmpty) || (map.Item.VisibleLayers != null && map.Item.VisibleLayers.Any(i => i != null)))
                    {
                        layer.SubLayers = await GetAllSelectedSubLayers(map.Item);
                    }

                    // Scaling the index by 100 leaves gaps between maps: the map at index 2 gets
                    // order 200.
                    layers.Add(new OrderedEsriLayer(map.Index * 100, layer, map.Item.Id));
                }
            }
            return layers;
        }

        /// <summary>
        /// Flattens the tree depth-first. Each non-empty child adds its own entry, followed by the
        /// entries of all its descendants.
        /// </summary>
        protected override async Task<List<VisibleLayer>> GetAllSelectedSubLayers(IMapTreeItem item)
        {
            var result = new List<VisibleLayer>();
            if (item == null)
            {
                return null;
            }
            // Children are loaded from the server on demand, only when none are loaded yet but
            // saved visibility exists.
            if (!item.Items.Any() && item.VisibleLayers != null && item.VisibleLayers.Count > 0)
            {
                await PopulateLayers(item);
            }

            foreach (var subItem in item.Items.Where(i => i != null && !i.IsEmpty))
            {
                var isVisible = subItem.IsChecked;
                // Saved visibility overrides the checkbox. For example, a checked sub-item whose
                // saved entry has IsVisible false is reported as not visible.
                if ((item.VisibleLayers != null && item.VisibleLayers.Any(i => i != null && i.Id == subItem.Id)))
                {
                    var vlayer = item.VisibleLayers.FirstOrDefault(i => i != null && i.Id == subItem.Id);
                    if (vlayer != null)
                    {
                        isVisible = vlayer.IsVisible;
                    }
                }

                result.Add(new VisibleLayer()
                {
                    Id = subItem.Id,
                    IsVisible = isVisible
                });

                var subLayers = await GetAllSelectedSubLayers(subItem);
                if (subLayers != null)
                {
                    result.AddRange(subLayers);
                }
            }

            // Returns null rather than an empty list. The null check in the recursion and in
            // GetLayers relies on this.
            return result.Count == 0 ? null : result;
        }
    }
}
