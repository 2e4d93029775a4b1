using Esri.ArcGISRuntime.ArcGISServices;
using Esri.ArcGISRuntime.Layers;
using Esri.ArcGISRuntime.Security;
using Lantedor.Diagnostics.Logging;
using Lantedor.Mapping;
using Lantedor.Mapping.Interface;
using Lantedor.Mapping.Interface.Layers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Lantedor.Mapping.Engine.ESRI;

namespace Lantedor.Platform.Maps.Configuration
{
    /// <summary>
    ///     IMapConfigurer implementation that provides fundamental framework for connecting to and switching to any esri
    ///     source.
    /// </summary>
    public abstract class EsriBaseConfigurer : IMapEngineConfigurer
    {
        internal static readonly ILogger BaseConfigurerLogger = GlobalLogManager.GetClassLogger(typeof(EsriBaseConfigurer));

        /// <summary>
        ///     The domain part of the user account, if any.
        /// </summary>
        public string Domain { get; set; } = string.Empty;

        #region Abstract Methods

        /// <summary>
        ///     Initializes the configurer. This method will be called before any other methods are called.
        ///     It is also possible that this method will be called multiple times, based on user behaviour.
        ///     Thus, please dispose of objects, such as timers, before reinitializing.
        /// </summary>
        /// <param name="serverUrl">The server URL.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public abstract bool Initialize(string serverUrl, string username, string password);

        /// <inheritdoc />
        public abstract Task<IEnumerable<IMapTreeItem>> GetFolderTree();

        /// <inheritdoc />
        public abstract Task<IEnumerable<IMapTreeItem>> GetFolderTreeForItems(List<IMapTreeItem> maps);

        /// <inheritdoc />
        public abstract Task PopulateLayers(IMapTreeItem item);

        #endregion

        #region Virtual Methods

        /// <inheritdoc />
        public virtual void Dispose()
        {
        }

        /// <inheritdoc />
        public virtual Task<List<OrderedEsriLayer>> GetLayers(List<OrderedMapTreeItem> maps) => Task.FromResult(new List<OrderedEsriLayer>());
        

        #endregion

        #region Public Properties

        /// <inheritdoc />
        public string Name { get; set; }

        /// <summary>
        ///     Allows client to inform his username to generate token
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        ///     Allows client to inform his password to generate token
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Allows client to inform url to generate token
        /// </summary>
        public string ServerUrl { get; set; }


        /// <inheritdoc />
        public bool IsInDesignMode { get; set; }

        /// <inheritdoc />
        public Guid UniqueId { get; set; }


        /// <inheritdoc />
        public abstract Task<MapProviderConnectionState> TestCredentials(string serverUrl, string username, string password);

        /// <inheritdoc cref="IMapEngineConfigurer.Type"/>
        public abstract MapConfigurerType Type { get; }

        /// <summary>
        /// Data class to store token information
        /// </summary>
        protected EsriToken Token { get; set; }

        #endregion

        #region Protected Methods

        /// <summary>
        ///     Gets the token for use with a specified service.
        /// </summary>
        /// <returns>The token to use with the service.</returns>
        public async Task<string> GetToken()
        {
            // The cached token is reused only while both the server URL and user name match the
            // ones it was generated for; a change in either forces a new token. The password is
            // not compared, so changing only the password keeps the old token.
            if (Token == null || Token.Url != ServerUrl || Token.Username != Username)
            {
                var eToken = new EsriToken
                {
                    Username = Username,
                    Url = ServerUrl,
                    Token = await GenerateToken(ServerUrl, Username, Password, BaseConfigurerLogger)
                };

                // The token is cached even when generation failed and returned an empty string, so
                // a failed login is not retried until the URL or user name changes.
                Token = eToken;
            }
            return Token.Token;
        }


        /// <summary>
        /// Prepare a service url with tokens, if applicable
        /// </summary>
        /// <returns></returns>
        protected async Task<string> GetRequestedUrl()
        {
           return await GetRequestedUrl(ServerUrl);
        }

        /// <summary>
        /// Prepare a service url with tokens, if applicable
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        protected async Task<string> GetRequestedUrl(string url)
        {
            var requestedUrl = url.GetJson();
            // An empty or whitespace token means no token could be generated, and the URL is then
            // used without a token parameter.
            var token = await GetToken();
            if (!string.IsNullOrWhiteSpace(token))
            {
                // The token is appended with "&", which assumes GetJson already produced a query
                // string for this URL.
                requestedUrl += "&token=" + token;
            }

            return requestedUrl;
        }

        /// <summary>
        /// Generates a token for use with a secure ArcGiS server instance with an enabled ArcGIS token server.
        /// </summary>
        /// <param name="url"></param>
        /// <param name="username">The username to use for validation on the ArcGIS secured service. This can be a local ArcGIS server account, or a domain account.</param>
        /// <param name="password">The password for the user account.</param>
        /// <param name="logger"></param>
        /// <returns></returns>
        /// <returns>The token required to connect to the secured ArcGIS service.</returns>
        protected async Task<string> GenerateToken(string url, string username, string password, ILogger logger)
        {
            logger.TraceDebug("Trying to generate Token for {0} with username {1}", url, username);

            try
            {
                var generateTokenOptions = new GenerateTokenOptions
                {
                    // Set as long-term token as possibile
                    TokenValidity = -1,
                    // Use client token authentication
                    TokenAuthenticationType = TokenAuthenticationType.ArcGISToken,
                };

                var credential = await IdentityManager.Current.GenerateCredentialAsync(url, username, password, generateTokenOptions);
                // The credential is registered with the shared IdentityManager so that runtime
                // layers requesting the same server can pick it up without passing the token
                // explicitly.
                IdentityManager.Current.AddCredential(credential);

                logger.TraceDebug("Token created successfully for {0} with username {1}", url, username);

                return credential.Token;
            }
            catch (Exception exception)
            {
                // This matches on the server's message text, so the extra warning only appears
                // when the message is worded exactly like this.
                if (exception.Message.Contains("Too many invalid logins."))
                {
                    logger.TraceWarning(exception, "Too many invalid logins. Please try again later.");
                }
                logger.TraceWarning(exception, $"Unable to generate token to {url}. Could not log in using username {username} and the provided password. Please check credentials. If your server does not support Tokens, you can ignore that warning.");
            }

            // Every failure ends here with an empty string rather than an exception, and callers
            // treat empty as "no token".
            return string.Empty;
        }

        /// <summary>
        /// Set domain, username attributes
        /// </summary>
        /// <param name="username"></param>
        protected void SetUsernameDomain(string username)
        {
            // A doubled backslash, as in "CORP\\\\jdoe" typed with an escaped separator, is
            // collapsed to a single one before splitting.
            username = username?.Replace("\\\\", "\\");

            // Only the first backslash separates the domain. "CORP\\jdoe" gives Domain "CORP" and
            // Username "jdoe". A name ending in a backslash, such as "CORP\\", is kept whole with
            // no domain. Null gives an empty domain and an empty user name.
            if (username != null && username.Contains("\\") && !username.EndsWith("\\"))
            {
                Domain = username.Substring(0, username.IndexOf("\\", StringComparison.Ordinal));
            }
            else
            {
                Domain = string.Empty;
            }
            if (username != null && username.Contains("\\") && !username.EndsWith("\\"))
            {
                Username = username.Substring(username.IndexOf("\\", StringComparison.Ordinal) + 1);
            }
            else
            {
                Username = username ?? string.Empty;
            }
        }

        /// <summary>
        /// This matches top-level entries only, ignoring case. Sub-layers are not searched.
        /// </summary>
        private bool IsLayerSupported(List<VisibleLayer> supportedLayers, string id)
        {
            foreach (var layer in supportedLayers)
            {
                if (layer.Id.EqualsIgnoreCase(id))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This searches depth-first through sub-layers. A match returns its own visibility, but a
        /// hidden match found inside sub-layers does not stop the search of later siblings.
        /// </summary>
        private bool IsLayerChecked(List<VisibleLayer> supportedLayers, string id)
        {
            foreach (var layer in supportedLayers)
            {
                if (layer.Id.EqualsIgnoreCase(id))
                {
                    return layer.IsVisible;
                }

                if (layer.SubLayers != null && layer.SubLayers.Count > 0)
                {
                    if (IsLayerChecked(layer.SubLayers, id))
                    {
                        return true;
                    }
                }

            }

            return false;
        }


        /// <summary>
        ///     Selects all layers.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        protected bool SelectAllLayers(IMapTreeItem item)
        {
            if (item == null)
            {
                return false;
            }

            // When visibility data exists, it decides the result alone. Everything is selected
            // only if every layer and each of its direct sub-layers is visible.
            if (item.VisibleLayers != null && item.VisibleLayers.Count > 0)
            {
                return item.VisibleLayers.All(layer => layer.IsVisible && (layer.SubLayers == null || layer.SubLayers.Count == 0 || layer.SubLayers.All(j => j.IsVisible)));
            }

            // A single empty placeholder child means the children were never loaded, which counts
            // as fully selected.
            if (item.Items.Count == 1 && item.Items[0].IsEmpty)
            {
                return true;
            }

            if (item.IsChecked && item.Items.Count == 0)//Whole connection is visible
            {
                return true;
            }

            return false;
        }


        /// <summary>
        ///     Fills the sub layers for a folder/connection item.
        /// </summary>
        /// <param name="parentTreeItem">The parent tree item.</param>
        /// <param name="parentId">The parent identifier.</param>
        /// <param name="layers">The layers.</param>
        /// <param name="canChangeLayerVisibility">The map checkbox checked status</param>
        protected void FillSubLayers(IMapTreeItem parentTreeItem, int parentId, List<FeatureServiceLayerInfo> layers, bool canChangeLayerVisibility)
        {
            if (parentTreeItem == null)
            {
                return;
            }

            foreach (var layer in layers)
            {
                // With a visibility list present, layers whose IDs are absent from its top level
                // are skipped entirely, together with their children, in this pass.
                if (parentTreeItem.VisibleLayers != null && parentTreeItem.VisibleLayers.Count > 0)
                {
                    if (!IsLayerSupported(parentTreeItem.VisibleLayers, layer.ID.ToString()))
                    {
                        continue;
                    }
                }


                // A parentId of -1 selects root layers, meaning those without a parent. Any other
                // value selects the direct children of that layer ID. Each recursion level
                // therefore rescans the full list.
                if (parentId == -1 && layer.ParentLayer == null || (parentId != -1 && layer.ParentLayer != null && layer.ParentLayer.ID == parentId))
                {
                    var layerPath = string.Empty;
                    // Only feature layers get a path. It is built from the nearest
                    // ServiceConnection ancestor.
                    if (layer.Type == "Feature Layer")
                    {
                        layerPath = RetrieveLayerPath((MapTreeItem)parentTreeItem, layer.ID);
                    }

                    if (layer.DrawingInfo?.Renderer != null)
                    {
                        // Renderers whose JSON contains a null line or fill symbol style draw
                        // nothing, so the layer may appear missing on the map. It is only logged,
                        // not altered.
                        if (layer.DrawingInfo.Renderer.ToJson().Contains("esriSLSNull", StringComparison.OrdinalIgnoreCase)
                            || layer.DrawingInfo.Renderer.ToJson().Contains("esriSFSNull", StringComparison.OrdinalIgnoreCase))
                        {
                            BaseConfigurerLogger.TraceWarning(
                                    "[Layer '{0}'] WARNING, we found a Renderer with a NULL value, so it may be hidden in our map!!",
                                    layer.Name);
                        }
                    }

                    var hasSubLayers = layers.Where(l => l.ParentLayer != null && l.ParentLayer.ID == layer.ID)
                        .Any();


                    var layerItem = CreateLayer((MapTreeItem)parentTreeItem, layer.ID.ToString(), layer.Name, layerPath,
                        hasSubLayers);
                    // Children share the parent's visibility list instance, so nested levels check
                    // against the same top-level list.
                    layerItem.VisibleLayers = parentTreeItem.VisibleLayers;
                    layerItem.CanChangeVisibility = canChangeLayerVisibility;

                    // With no visibility list on a checked parent, every child is checked. With an
                    // empty non-null list, IsChecked is left unchanged.
                    if (parentTreeItem.IsCheckedOrPartialChecked && parentTreeItem.VisibleLayers != null && parentTreeItem.VisibleLayers.Count > 0)
                    {
                        layerItem.IsChecked = IsLayerChecked(parentTreeItem.VisibleLayers, layer.ID.ToString());
                    }
                    else if (parentTreeItem.IsChecked && parentTreeItem.VisibleLayers == null)
                    {
                        layerItem.IsChecked = true;
                    }

                    // Duplicate IDs, compared case-insensitively, are ignored, so repeated
                    // population does not add the same layer twice.
                    if (parentTreeItem.Items.Any(i => i.Id.EqualsIgnoreCase(layerItem.Id)) == false)
                    {
                        parentTreeItem.Add(layerItem);

                        if (hasSubLayers)
                        {
                            FillSubLayers(layerItem, layer.ID, layers, canChangeLayerVisibility);

                            // A checked group whose children are not all fully checked is shown as
                            // partially checked.
                            if (layerItem.IsChecked && layerItem.Items != null)
                            {
                                if (layerItem.Items.Any(i => !i.IsChecked || i.IsPartialChecked))
                                {
                                    layerItem.IsPartialChecked = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Retrieves the layer path.
        /// </summary>
        /// <param name="parentTreeItem">The parent tree item.</param>
        /// <param name="layerId">The layer identifier.</param>
        /// <returns></returns>
        protected string RetrieveLayerPath(MapTreeItem parentTreeItem, int layerId)
        {
            // This climbs parents until a ServiceConnection is found. If that connection has an
            // empty path, or there is no such ancestor, the result is empty.
            if (parentTreeItem.Type == MapTreeItemType.ServiceConnection)
            {
                if (!string.IsNullOrEmpty(parentTreeItem.Path))
                {
                    // For example, the path ".../MapServer" with layer 3 gives ".../MapServer/3".
                    return $"{parentTreeItem.Path}/{layerId}";
                }
            }
            else if (parentTreeItem.Parent != null)
            {
                return RetrieveLayerPath((MapTreeItem)parentTreeItem.Parent, layerId);
            }

            return string.Empty;
        }

        #endregion

        #region Protected MapTreeItem Helpers

        /// <summary>
        ///     Creates a folder, a container for maps or other folders.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="subFolder">The sub folder.</param>
        /// <returns></returns>
        protected MapTreeItem CreateFolder(IMapTreeItem parent, string subFolder)
        {
            var finalURL = ServerUrl;

            if(this is EsriServerConfigurer)
            {
                if (finalURL.EndsWith("/rest", StringComparison.InvariantCultureIgnoreCase))
                    finalURL += "/services";

                if (finalURL.EndsWith("/rest/", StringComparison.InvariantCultureIgnoreCase))
                    finalURL += "services";
            }

            // Root folders are built from the server URL, and nested folders are built from the
            // parent's path.
            var path = (parent == null) ? $"{finalURL}/{subFolder}" : $"{parent.Path}/{subFolder}";
            return CreateBaseMapTreeItem(parent, subFolder, subFolder, path, MapTreeItemType.Folder);
        }

        /// <summary>
        ///     Creates a map connection.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <param name="path">The path.</param>
        /// <param name="type"></param>
        /// <returns></returns>
        protected MapTreeItem CreateMap(IMapTreeItem parent, string name, string path, MapTreeItemType type)
        {
            var result = CreateBaseMapTreeItem(parent, name, name, path, type);
            // Maps subscribe so that expanding them in the tree loads their layers on demand.
            // UnsubscribeFromMapTreeItem must be called to release the handler.
            SubscribeToMapTreeItem(result);
            return result;
        }


        /// <summary>
        /// Creates a map connection.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="id">Id of the map connection.</param>
        /// <param name="name">The name.</param>
        /// <param name="path">The path.</param>
        /// <param name="type"></param>
        /// <returns></returns>
        protected MapTreeItem CreateMap(IMapTreeItem parent,string id ,string name, string path, MapTreeItemType type = MapTreeItemType.Map)
        {
            var result = CreateBaseMapTreeItem(parent, id, name, path, type);
            SubscribeToMapTreeItem(result);
            return result;
        }


        /// <summary>
        ///     Creates a map layer.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="title">The title.</param>
        /// <param name="path">The path.</param>
        /// <param name="isGroupLayer"></param>
        /// <returns></returns>
        protected MapTreeItem CreateLayer(IMapTreeItem parent, string id, string title, string path, bool isGroupLayer = false)
        {
            return CreateBaseMapTreeItem(parent, id, title, path, isGroupLayer ? MapTreeItemType.GroupLayer : MapTreeItemType.Layer);
        }

        /// <summary>
        ///     Creates the base map tree item.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="title">The title.</param>
        /// <param name="path">The path.</param>
        /// <param name="type"></param>
        /// <returns></returns>
        protected MapTreeItem CreateBaseMapTreeItem(IMapTreeItem parent, string id, string title, string path, MapTreeItemType type)
        {
            return new MapTreeItem(UniqueId, parent)
            {
                Id = id,
                Title = title,
                Path = path,
                Type = type,
            };
        }



        /// <summary>
        ///     Retrieves Layer Information. Internetconnection required.
        /// </summary>
        /// <param name="serviceLayer"></param>
        /// <param name="logger"></param>
        /// <returns></returns>
        protected async Task<AllLayersServiceInfo> GetLayersServiceInfo(Layer serviceLayer, ILogger logger = null)
        {
            AllLayersServiceInfo details = null;
            // This condition is always true here, because details was just set to null.
            if (details == null)
            {
                var dynamicMap = serviceLayer as ArcGISDynamicMapServiceLayer;
                if (dynamicMap != null)
                {
                    try
                    {
                        details = await dynamicMap.GetAllDetailsAsync();
                    }
                    catch (Exception exception)
                    {
                        logger?.TraceError(exception, "Failed to do: dynamicMap.GetAllDetailsAsync() on " + dynamicMap.ServiceUri);
                    }
                }

                // When neither type matches, or a request fails, the result is null.
                var tiledMap = serviceLayer as ArcGISTiledMapServiceLayer;

                if (tiledMap != null)
                {
                    try
                    {
                        details = await tiledMap.GetAllDetailsAsync();
                    }
                    catch (Exception exception)
                    {
                        logger?.TraceError(exception, "Failed to do: tiledMap.GetAllDetailsAsync() on " + tiledMap.ServiceUri);
                    }
                }
            }
            

            return details;
        }


        /// <summary>
        /// Create WebClient
        /// </summary>
        protected WebClient CreateWebClient()
        {
            // The domain comes from SetUsernameDomain, so that must run before this for domain
            // accounts.
            return CreateWebClient(new NetworkCredential(Username, Password, Domain));
        }

        /// <summary>
        /// Create WebClient
        /// </summary>
        protected WebClient CreateWebClient(ICredentials credentials)
        {
            var webClient = new WebClient();
            webClient.Credentials = credentials;
            webClient.Headers["Content-Type"] = "application/json;charset=UTF-8";
            webClient.Headers.Add("Accept-Language", " en-US");
            webClient.Headers.Add("Accept", " text/html, application/xhtml+xml, */*");
            webClient.Headers.Add("User-Agent", "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0)");
            return webClient;
        }


        /// <summary>
        ///     Gets the visibility of all sublayers under the maptreeitem.
        /// </summary>
        /// <param name="item">Note this really should be a folder item.</param>
        /// <returns></returns>
        protected virtual async Task<List<VisibleLayer>> GetAllSelectedSubLayers(IMapTreeItem item)
        {
            var result = new List<VisibleLayer>();
            if (item == null)
            {
                // Null is returned both for a null item and when nothing is found, never as an
                // empty list.
                return null;
            }

            // An item with visibility data but no loaded children is populated first, so the saved
            // visibility can be reported.
            if (!item.Items.Any() && item.VisibleLayers != null && item.VisibleLayers.Count > 0)
            {
                await PopulateLayers(item);
            }

            foreach (var map in item.Items.Where(i => i != null && !i.IsEmpty))
            {
                result.Add(new VisibleLayer
                {
                    Id = map.Id,
                    IsVisible = map.IsChecked
                });

                // Descendants are appended after their parent, which flattens the tree
                // depth-first.
                var visibleLayers = await GetAllSelectedSubLayers(map);

                if (visibleLayers != null)
                {
                    result.AddRange(visibleLayers);
                }
            }

            return result.Count == 0 ? null : result;
        }

        /// <summary>
        /// Get Esri Layer
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected async Task<IEsriLayer> GetLayer(IMapTreeItem item)
        {
            // The map passed is a map once path is set.
            // The map may contain layers, but not mandatory, only map is mandatory
            if (item.IsMap)
            {
                return new EsriLayer
                {
                    Id = item.Path,
                    Title = item.Title,
                    Type = EsriLayerType.Map,
                    Url = item.Path,
                    IsDisplayed = item.IsChecked,
                    Opacity = item.Opacity,
                    RefreshRateTs = item.RefreshRate,
                    Token = await GetToken(),
                };
            }

            // The map passed is a container. Iterate over to find a map.
            // Useful for service connection with multiple maps.
            foreach (var map in item.Items)
            {
                // Esri does not support maps buried in maps.
                // Thus, only the first retrieved map will be treated.
                if (map.IsMap)
                {
                    return new EsriLayer
                    {
                        Id = map.Path,
                        Title = map.Title,
                        Type = EsriLayerType.Map,
                        Url = map.Path,
                        IsDisplayed = map.IsChecked,
                        Opacity = map.Opacity,
                        RefreshRateTs = map.RefreshRate,
                        Token = await GetToken(),
                    };
                }

                // Search for the map connection. Folders are skipped.
                // This is useful when using ArcGIS Server, ArcGIS Online or Portal for ArcGIS configurer.
                if (map.IsContainer)
                {
                    // This performs a depth-first search. The first map found in item order wins,
                    // and containers without a map are passed over.
                    var result = await GetLayer(map);
                    if (result != null) return result;
                }
            }

            // This either means that there are no map connections under the tree item,
            // or it means that the entry item is misconstrued.
            return null;
        }

        #endregion

        /// <summary>
        /// Subscribes to map tree item.
        /// </summary>
        /// <param name="item">The item.</param>
        protected void SubscribeToMapTreeItem(MapTreeItem item)
        {
            if (item != null)
            {
                item.PopulateChildrenRequested += OnPopulateChildrenRequested;
            }
        }

        /// <summary>
        /// Unsubscribes from map tree item.
        /// </summary>
        /// <param name="item">The item.</param>
        protected void UnsubscribeFromMapTreeItem(IMapTreeItem item)
        {
            if (item is MapTreeItem result)
            {
                result.PopulateChildrenRequested -= OnPopulateChildrenRequested;
            }
        }


        /// <summary>
        /// Handles the PopulateChildrenRequested event of the item control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private async void OnPopulateChildrenRequested(object sender, EventArgs e)
        {
            if (sender is IMapTreeItem item)
            {
                await PopulateLayers(item);
            }
        }

        /// <summary>
        /// Creates an error item.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns></returns>
        protected MapTreeItem CreateErrorItem(string message)
        {
            return new MapTreeItem(UniqueId, null)
            {
                Type = MapTreeItemType.ErrorLocalization,
                Title = message,
            };
        }
    }
}
