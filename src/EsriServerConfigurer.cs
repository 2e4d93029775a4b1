/*
 * Builds a browsable tree of folders and map or feature services from an ArcGIS Server REST
 * directory, and turns chosen tree items into ordered ESRI layers. GetFolderTree and
 * GetFolderTreeForItems download the root JSON listing, add one folder item per listed folder,
 * recurse into the folders concurrently, then add an item for each MapServer or FeatureServer
 * service; the ForItems variant keeps only services that match a supplied list and copies their
 * check state. PopulateLayers loads a service's sub-layers into a map item on demand, and
 * GetLayers converts the selected items into OrderedEsriLayer objects. The full tree is held in
 * m_tree, which is cleared and unsubscribed before each rebuild and on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Layers;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mapping;
using Lantedor.Mapping.Engine.ESRI;
using Lantedor.Mapping.Interface;
using Lantedor.Mapping.Interface.Layers;
using Lantedor.Sentinel.Resources;
using Newtonsoft.Json.Linq;

namespace Lantedor.Platform.Maps.Configuration
{
    /// <summary>
    /// Connects to one server whose URL and credentials are stored by Initialize; every request
    /// afterwards uses ServerUrl or a tree item's Path, with a token appended when one is
    /// available.
    /// </summary>
    public class EsriServerConfigurer : EsriBaseConfigurer
    {
        /// <summary>
        /// Shared by all instances and also handed to GenerateToken and GetLayersServiceInfo, so
        /// their trace output goes to the same class logger.
        /// </summary>
        internal static readonly ILogger Logger = GlobalLogManager.GetClassLogger(typeof(EsriServerConfigurer));

        public override MapConfigurerType Type => MapConfigurerType.EsriServer;
        /// <summary>
        /// Root items of the tree built by the public GetFolderTree. The method returns this same
        /// list object, so clearing it here also empties any list a caller received earlier. Error
        /// items from nested folder loads are also added here at the root.
        /// </summary>
        private readonly List<MapTreeItem> m_tree = new List<MapTreeItem>();

        public EsriServerConfigurer(Guid uniqueId)
        {
            UniqueId = uniqueId;
        }
        ///  <inheritdoc />
        public override void Dispose()
        {
            // Releases the subscriptions held by every map item and empties the tree before the
            // base class disposes.
            UnsubscribeMapTreeItems();
            base.Dispose();
        }

        private void UnsubscribeMapTreeItems()
        {
            // Walks only the root list; UnsubscribeItem handles the nested levels.
            foreach (MapTreeItem item in m_tree)
            {
                UnsubscribeItem(item);
            }
            m_tree.Clear();
        }

        /// <summary>
        /// Depth-first walk: null items are skipped, containers are descended into, and only items
        /// of type Map are unsubscribed, so folders and error items are only traversed.
        /// </summary>
        private void UnsubscribeItem(MapTreeItem item)
        {
            if (item == null)
                return;

            if (item.IsContainer)
            {
                foreach (MapTreeItem childItem in item.Items)
                {
                    UnsubscribeItem(childItem);
                }
            }

            if (item.Type == MapTreeItemType.Map)
                UnsubscribeFromMapTreeItem(item);
        }

        /// <inheritdoc />
        public override bool Initialize(string serverUrl, string username, string password)
        {
            // remove trailing /
            if (serverUrl.EndsWith("/"))
            {
                // Only one trailing slash is removed, so "…/services//" becomes "…/services/". A
                // null serverUrl throws here, because EndsWith is called on it.
                serverUrl = serverUrl.Remove(serverUrl.Length - 1);
            }

            // check if username contains domain in the input, with format of UserDomain\User
            // if so, we strip out UserDomain part and assign it to the Username
            ServerUrl = serverUrl;
            Password = password;
            SetUsernameDomain(username);

            // No network call is made here, so the result is true for any non-null URL; use
            // TestCredentials to check the connection.
            return true;
        }

        /// <inheritdoc />
        public override async Task<MapProviderConnectionState> TestCredentials(string serverUrl, string username, string password)
        {
            // An empty URL fails at once, without any request.
            if (string.IsNullOrEmpty(serverUrl))
                return MapProviderConnectionState.Fail;
            try
            {
                // there may be cases where the username doesn't contain "\", so Substring part may throw an exception
                // in order to prevent that, check if string contains reqired character before or not.
                string domain = username != null && username.Contains("\\") && !username.EndsWith("\\")
                    ? username.Substring(0, username.IndexOf("\\"))
                    : string.Empty;

                // if we have a domain, fetch the username and assign it aswhen creating the NetworkCredential
                if (username != null && username.Contains("\\") && !username.EndsWith("\\"))
                {
                    // Example: "CORP\jdoe" gives domain "CORP" and username "jdoe"; "jdoe" keeps
                    // the username and leaves the domain empty; "CORP\" fails the EndsWith check,
                    // so it stays as the username and the domain is empty.
                    username = username.Substring(username.IndexOf("\\") + 1);
                }
            
                // The token is requested with the stripped username. A null or whitespace token
                // means the request is sent without a token parameter and relies on the network
                // credential alone.
                string token = await GenerateToken(serverUrl, username, password, Logger);
                string requestedUrl = serverUrl.GetJson();

                if (!string.IsNullOrWhiteSpace(token))
                    requestedUrl += "&token=" + token;

                // Domain credentials go on the WebClient as well as the token, which covers
                // servers that use either form of authentication; the using block disposes the
                // client on every path.
                using (WebClient webClient = CreateWebClient(new NetworkCredential(username, password, domain)))
                {
                    Logger.TraceDebug("Trying to download data from: {0}", requestedUrl);
                    string response = await webClient.DownloadStringTaskAsync(requestedUrl);

                    Logger.TraceDebug("Response received: {0}", response);
                    // Success needs the body to parse as a JSON object and to contain no "error"
                    // text in any letter case anywhere, including inside folder or service names.
                    // Invalid JSON makes Parse throw, and the catch then returns Fail.
                    return JObject.Parse(response) != null && !response.ToLower().Contains("error")
                        ? MapProviderConnectionState.Success
                        : MapProviderConnectionState.Fail;
                }
            }
            catch (Exception e)
            {
                // Token, network and parse failures all end here and become Fail, not an
                // exception.
                Logger.TraceError(e);
            }

            return MapProviderConnectionState.Fail;
        }

        /// <inheritdoc />
        public override async Task<IEnumerable<IMapTreeItem>> GetFolderTree()
        {
            // Clears the previous tree, so repeated calls do not pile up items or leave old
            // subscriptions active.
            UnsubscribeMapTreeItems();

            var webClient = CreateWebClient();
            Logger.TraceDebug("Get folder tree for : " + ServerUrl);
            string requestedUrl = await GetRequestedUrl();

            try
            {
                Logger.TraceDebug("Trying to download data from: {0}", requestedUrl);
                string response = await webClient.DownloadStringTaskAsync(requestedUrl);

                Logger.TraceDebug("Response received: {0}", response);
                JObject jObj = JObject.Parse(response);
                List<Task> taskList = new List<Task>();
                var folders =  jObj.GetFolders();
                if (folders != null)
                {
                    foreach (var folder in folders)
                    {
                        string folderName = (string)folder;
                        // Root folders have no parent item.
                        MapTreeItem mapFolder = CreateFolder(null, folderName);
                        m_tree.Add(mapFolder);
                        // The subtree load for each folder starts without being awaited, so
                        // sibling folders download concurrently. UpdateCheckState then runs as
                        // soon as the load has started.
                        taskList.Add(GetFolderTree(mapFolder));
                        mapFolder.UpdateCheckState();
                    }

                    if (taskList.Any())
                    {
                        // Waits for every folder subtree, all the way down, before services are
                        // read, so root folders come before root services in m_tree.
                        await Task.WhenAll(taskList.ToArray());
                    }
                }

                var services = jObj.GetServices();
                if (services != null)
                { 
                    foreach (var service in services)
                    {
                        string mapType = service.Type();
                        string mapName = service.Name();

                        // Only MapServer and FeatureServer services become tree items; every other
                        // type is logged and skipped.
                        if (mapType.IsMapServer() || mapType.IsFeatureServer())
                        {
                            // Root services are resolved against ServerUrl; nested ones use their
                            // folder's Path in the private overload.
                            string fullPath = GetMapServerFullPath(ServerUrl, mapName, mapType);

                            m_tree.Add(CreateMap(null, mapName, fullPath, MapTreeItemType.Map));
                            continue;
                        }

                        Logger.TraceDebug("Cannot load '{0}', we do not support that type of item: {1}", mapName, mapType);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                // An ArgumentException gets a message that shows the requested URL, while other
                // exceptions show their own message. In both cases the failure becomes an error
                // item in the tree and is not thrown to the caller.
                var errorMessage = string.Format("{0}: {1}", TLanguage.GetString(Captions.ConnectionFailed), string.Format(TLanguage.GetString(Captions.UrlMapProviderHttpException), requestedUrl));
                m_tree.Add(CreateErrorItem(errorMessage));
                Logger.TraceError(ex, ex.Message);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format("{0}: {1}", TLanguage.GetString(Captions.ConnectionFailed), ex.Message);
                m_tree.Add(CreateErrorItem(errorMessage));
                Logger.TraceError(ex, ex.Message);
            }
            finally
            {
                // The client is created outside the try, so the finally releases it whether the
                // download succeeds or fails.
                webClient.Dispose();
            }

            // Returns the field itself, not a copy.
            return m_tree;
        }

        /// <inheritdoc />
        public override async Task<IEnumerable<IMapTreeItem>> GetFolderTreeForItems(List<IMapTreeItem> maps)
        {
            // Builds a new local list: m_tree and its subscriptions are left untouched, and every
            // call returns a separate tree.
            List<IMapTreeItem> tree = new List<IMapTreeItem>();
            var webClient = CreateWebClient();
            Logger.TraceDebug("Get folder tree for : " + ServerUrl);
            string requestedUrl = await GetRequestedUrl();
            try
            {
                Logger.TraceDebug("Trying to download data from: {0}", requestedUrl);
                string response = await webClient.DownloadStringTaskAsync(requestedUrl);

                Logger.TraceDebug("Response received: {0}", response);
                JObject jObj = JObject.Parse(response);

                var folders =  jObj.GetFolders();
                if (folders != null)
                {
                    List<Task> taskList = new List<Task>();
                    foreach (var treeFolder in folders)
                    {
                        var folderStr = (string)treeFolder;
                        MapTreeItem mapFolder = CreateFolder(null, folderStr);
                        // Every listed folder is added even if nothing in it matches maps, so the
                        // result can contain empty folders.
                        tree.Add(mapFolder);
                        taskList.Add(GetFolderTreeForMaps(mapFolder, maps));
                        mapFolder.UpdateCheckState();

                    }

                    if (taskList.Any())
                    {
                        await Task.WhenAll(taskList.ToArray());
                    }
                }

                var services = jObj.GetServices();
                if (services != null)
                {
                    foreach (var service in services)
                    {
                        // At the root, services are matched to maps by Id, ignoring case; inside
                        // folders the match is by Title. If several entries match, the first one
                        // wins.
                        IMapTreeItem predefinedMap = maps.FirstOrDefault(m => m.Id.EqualsIgnoreCase(service.Name()));

                        string mapType = service.Type();
                        string mapName = service.Name();

                        if (mapType.IsMapServer() || mapType.IsFeatureServer())
                        {
                            if (predefinedMap != null)
                            {
                                var all = SelectAllLayers(predefinedMap);
                                string fullPath = GetMapServerFullPath(ServerUrl, mapName, mapType);
                                MapTreeItem mapItem = CreateMap(null, mapName, fullPath, MapTreeItemType.Map);
                                mapItem.VisibleLayers = predefinedMap.VisibleLayers;
                                mapItem.Priority = predefinedMap.Priority;
                                // Check-state example: with visible layers [A shown, B hidden],
                                // IsChecked is true and IsPartialChecked is true; with [A hidden,
                                // B hidden] and all false, the map stays unchecked; with a null or
                                // empty list, IsChecked is simply the SelectAllLayers result.
                                if (predefinedMap.VisibleLayers != null && predefinedMap.VisibleLayers.Count > 0)
                                {
                                    mapItem.IsChecked = all || predefinedMap.VisibleLayers.Any(l => l.IsVisible);
                                    if (mapItem.IsChecked)
                                    {
                                        if (predefinedMap.VisibleLayers.Any(l => l.IsVisible == false))
                                        {
                                            mapItem.IsPartialChecked = true;
                                        }
                                    }
                                }
                                else
                                {
                                    mapItem.IsChecked = all;
                                }
                               
                                tree.Add(mapItem);
                                continue;
                            }
                        }

                        // Also reached by supported services that have no match in maps, so those
                        // are left out of the tree, with the same log line as unsupported types.
                        Logger.TraceDebug("Cannot load '{0}', we do not support that type of item: {1}", mapName, mapType);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                var errorMessage = string.Format("{0}: {1}", TLanguage.GetString(Captions.ConnectionFailed), string.Format(TLanguage.GetString(Captions.UrlMapProviderHttpException), requestedUrl));
                tree.Add(CreateErrorItem(errorMessage));
                Logger.TraceError(ex, ex.Message);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format("{0}: {1}", TLanguage.GetString(Captions.ConnectionFailed), ex.Message);
                tree.Add(CreateErrorItem(errorMessage));
                Logger.TraceError(ex, ex.Message);
            }
            finally
            {
                webClient.Dispose();
            }
            // The result holds only the matched services, but keeps every folder.
            return tree;
        }

        /// <inheritdoc />
        public override async Task PopulateLayers(IMapTreeItem item)
        {
            // we are opening a specific service, we need to look for the servces/folders to populate with.
            if (item.Type != MapTreeItemType.Map)
                return;

            WebClient webClient = CreateWebClient();
            Logger.TraceInformation("Fetching details for layer : {0}", item.Path);

            try
            {
                // Starts as true and is cleared only when the service loads as a tiled layer,
                // because a tiled map service serves pre-rendered tiles whose sub-layer visibility
                // cannot be switched.
                bool canChangeLayerVisibility = true;

                // A malformed Path throws here; the outer catch logs it, and the item still gets
                // UpdateChildren.
                Uri mapUri = new Uri(item.Path);
                string token = await GetToken();

                // temp layer
                Layer serviceLayer;
                try
                {
                    // Tries a tiled layer first and falls back to a dynamic layer if that
                    // initialisation throws for any reason. An exception from the dynamic attempt
                    // goes to the outer catch.
                    serviceLayer = new ArcGISTiledMapServiceLayer(mapUri);
                    if (!string.IsNullOrWhiteSpace(token))
                        ((ArcGISTiledMapServiceLayer)serviceLayer).Token = token;
                    await serviceLayer.InitializeAsync();
                    canChangeLayerVisibility = false;
                    Logger.TraceInformation("Map is a ArcGISTiledMapServiceLayer");
                }
                catch (Exception)
                {
                    serviceLayer = new ArcGISDynamicMapServiceLayer(mapUri);
                    if (!string.IsNullOrWhiteSpace(token))
                        ((ArcGISDynamicMapServiceLayer)serviceLayer).Token = token;
                    await serviceLayer.InitializeAsync();
                    Logger.TraceInformation("Map is a ArcGISDynamicMapServiceLayer");
                }

                var layersServiceInfo = await GetLayersServiceInfo(serviceLayer, Logger);
                if (layersServiceInfo != null)
                {
                    // Sub-layers are filled only when at least one layer has no parent. Passing -1
                    // as the parent id starts FillSubLayers from the top level.
                    if (layersServiceInfo.Layers.Where(i => i.ParentLayer == null).Any())
                    {
                        FillSubLayers(item, -1, layersServiceInfo.Layers.ToList(), canChangeLayerVisibility);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.TraceError(e, "Failed to populate layers");
            }
            finally
            {
                webClient.Dispose();
            }

            // Runs after failures too, so the item always refreshes whatever children it has.
            item.UpdateChildren();
        }

        /// <inheritdoc />
        public override async Task<List<OrderedEsriLayer>> GetLayers(List<OrderedMapTreeItem> maps)
        {
            List<OrderedEsriLayer> layers = new List<OrderedEsriLayer>();
            foreach (OrderedMapTreeItem map in maps)
            {
                // Spaces each map's ordering value 100 apart, for example Index 3 gives 300. Maps
                // are processed one after another, in list order.
                int index = map.Index * 100;
                var layer = await GetLayer(map.Item);
                // Items for which GetLayer returns null are left out, and their index slot stays
                // unused.
                if (layer != null)
                {
                    layer.SubLayers = await GetAllSelectedSubLayers(map.Item);

                    layers.Add(new OrderedEsriLayer(index, layer, map.Item.Id));
                }
            }

            return layers;
        }

        /// <summary>
        /// Recursive per-folder loader used by the public GetFolderTree: it adds child folders and
        /// services to the given folder and starts the loads of child folders concurrently.
        /// </summary>
        private async Task GetFolderTree(MapTreeItem folder)
        {
            if (folder == null)
                return;

            var webClient = CreateWebClient();
            // A token is fetched for each folder request, not once for the whole tree.
            string token = await GetToken();
            string requestedUrl = folder.Path.GetJson();

            if (!string.IsNullOrWhiteSpace(token))
                requestedUrl += "&token=" + token;

            try
            {
                Logger.TraceDebug("Trying to download data from: {0}", requestedUrl);
                string response = await webClient.DownloadStringTaskAsync(requestedUrl);

                Logger.TraceDebug("Response received: {0}", response);
                JObject jObj = JObject.Parse(response);
                var folders = jObj.GetFolders();
                if (folders != null)
                {
                    List<Task> taskList = new List<Task>();
                    foreach (var folderResult in folders)
                    {
                        string folderName = (string)folderResult;
                        MapTreeItem mapFolder = CreateFolder(folder, folderName);
                        folder.Add(mapFolder);
                        taskList.Add(GetFolderTree(mapFolder));
                        mapFolder.UpdateCheckState();
                        
                    }

                    if (taskList.Any())
                    {
                        await Task.WhenAll(taskList.ToArray());
                    }
                }

                var services = jObj.GetServices();
                if (services != null)
                {
                    foreach (var service in services)
                    {
                        string mapType = service.Type();
                        string mapName = service.Name();

                        if (mapType.IsMapServer() || mapType.IsFeatureServer())
                        {
                            // Service names in a folder listing may already carry the folder
                            // prefix; GetMapServerFullPath removes the duplicate segment.
                            string fullPath = GetMapServerFullPath(folder.Path, mapName, mapType);

                            folder.Add(CreateMap(folder, mapName, fullPath, MapTreeItemType.Map));
                            continue;
                        }

                        Logger.TraceDebug("Cannot load '{0}', we do not support that type of item: {1}", mapName, mapType);
                    }
                }
            }
            catch (ArgumentException ex)
            {
                var errorMessage = string.Format("{0}: {1}", TLanguage.GetString(Captions.ConnectionFailed), string.Format(TLanguage.GetString(Captions.UrlMapProviderHttpException), requestedUrl));
                // Errors from nested folders are added to the root list m_tree and not to the
                // folder that failed.
                m_tree.Add(CreateErrorItem(errorMessage));
                
                Logger.TraceError(ex, ex.Message);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format("{0}: {1}", TLanguage.GetString(Captions.ConnectionFailed), ex.Message);
                m_tree.Add(CreateErrorItem(errorMessage));
                Logger.TraceError(ex, ex.Message);
            }
            finally
            {
                webClient.Dispose();
            }
        }

        /// <summary>
        /// Same recursion as the private GetFolderTree, but services are filtered against maps and
        /// failures of every exception type become an error item inside this folder.
        /// </summary>
        private async Task GetFolderTreeForMaps(MapTreeItem folder, List<IMapTreeItem> maps)
        {
            if (folder == null || maps == null)
                return;

            var webClient = CreateWebClient();
            Logger.TraceDebug("Get folder tree for : " + folder.Path);
            string token = await GetToken();
            string requestedUrl = folder.Path.GetJson();

            if (!string.IsNullOrWhiteSpace(token))
                requestedUrl += "&token=" + token;

            try
            {
                Logger.TraceDebug("Trying to download data from: {0}", requestedUrl);
                string response = await webClient.DownloadStringTaskAsync(requestedUrl);

                Logger.TraceDebug("Response received: {0}", response);
                JObject jObj = JObject.Parse(response);
                var folders = jObj.GetFolders();
                if (folders != null)
                {
                    List<Task> taskList = new List<Task>();
                    foreach (var treeFolder in folders)
                    {
                        string folderName = (string)treeFolder;
                        MapTreeItem mapFolder = CreateFolder(folder, folderName);
                        folder.Add(mapFolder);
                        taskList.Add(GetFolderTreeForMaps(mapFolder, maps));
                        mapFolder.UpdateCheckState();
                    }

                    if (taskList.Any())
                    {
                        await Task.WhenAll(taskList.ToArray());
                    }
                }

                var services = jObj.GetServices();
                if (services != null)
                {
                    foreach (var service in services)
                    {
                        // Inside folders the match is on Title, not on Id as at the root.
                        IMapTreeItem predefinedMap = maps.FirstOrDefault(m => m.Title.EqualsIgnoreCase(service.Name()));

                        string mapType = service.Type();
                        string mapName = service.Name();

                        if (mapType.IsMapServer() || mapType.IsFeatureServer())
                        {
                            if (predefinedMap != null)
                            {
                                var all = SelectAllLayers(predefinedMap);
                                string fullPath = GetMapServerFullPath(folder.Path, mapName, mapType);
                                MapTreeItem mapItem = CreateMap(folder, mapName, fullPath, MapTreeItemType.Map);
                                mapItem.VisibleLayers = predefinedMap.VisibleLayers;
                                mapItem.Priority = predefinedMap.Priority;
                                if (predefinedMap.VisibleLayers != null && predefinedMap.VisibleLayers.Count > 0)
                                {
                                    mapItem.IsChecked = all || predefinedMap.VisibleLayers.Any(l => l.IsVisible);
                                    if (mapItem.IsChecked)
                                    {
                                        if (predefinedMap.VisibleLayers.Any(l => l.IsVisible == false))
                                        {
                                            mapItem.IsPartialChecked = true;
                                        }
                                    }
                                }
                                else
                                {
                                    mapItem.IsChecked = all;
                                }
                                
                                folder.Add(mapItem);
                                // Recomputed after each matched map, so the folder's check state
                                // reflects the children added so far.
                                folder.UpdateCheckState();
                                continue;
                            }
                        }

                        Logger.TraceDebug("Cannot load '{0}', we do not support that type of item: {1}", mapName, mapType);
                    }
                }
            }
            catch (Exception ex)
            {
                folder.Add(CreateErrorItem(string.Format("{0}: {1}", TLanguage.GetString(Captions.ConnectionFailed), ex.Message)));
                Logger.TraceError(ex, ex.Message);
            }
            finally
            {
                webClient.Dispose();
            }
        }

        /// <summary>
        /// Creates an MapServer full path (including specific service)
        /// </summary>
        public string GetMapServerFullPath(string path, string mapId, string type)
        {
            // append "services" after a trailing "rest" part if any
            string fullPath = path;
            // Lets a bare ".../rest" or ".../rest/" path resolve to the services directory. Only
            // one of the two checks can fire, since the first leaves the path ending in
            // "/services".
            if (fullPath.EndsWith("/rest", StringComparison.InvariantCultureIgnoreCase)) fullPath += "/services";
            if (fullPath.EndsWith("/rest/", StringComparison.InvariantCultureIgnoreCase)) fullPath += "services";

            // standardize the url
            string folder = fullPath.Substring(fullPath.LastIndexOf("/") + 1);
            // Listing names include their folder. Example: path ".../services/Utilities" with
            // mapId "Utilities/Water" trims the path to ".../services/", which gives
            // ".../services/Utilities/Water/MapServer" and not ".../Utilities/Utilities/Water".
            if (mapId.StartsWith(folder + "/"))
            {
                fullPath = fullPath.Substring(0, fullPath.LastIndexOf("/") + 1);
            }

            // Adds a separator unless one side already supplies it. For example ".../rest" with
            // "Water" becomes ".../rest/services/Water/MapServer".
            if (!fullPath.EndsWith("/") && !mapId.StartsWith("/"))
            {
                fullPath += "/";
            }

            if (type.IsMapServer())
                fullPath = fullPath + mapId + "/MapServer";

            else if (type.IsFeatureServer())
            {
                fullPath = fullPath + mapId + "/FeatureServer";
            }
                
            // If type is neither MapServer nor FeatureServer, the base path is returned with its
            // trailing slash and without mapId.
            return fullPath;
        }
    }
}
