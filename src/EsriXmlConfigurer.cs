/*
 * Points a map configurer at a local XML descriptor file instead of a live server, and lists that
 * file's layers as map tree items. The constructor fixes the file path, Initialize creates a
 * default descriptor file if none exists, and GetFolderTree reads the file again on each call.
 * TestCredentials only checks that a given path exists and parses. The remaining overrides return
 * empty results.
 */
using Lantedor.Mapping;
using Lantedor.Mapping.Engine.ESRI;
using Lantedor.Mapping.Engine.ESRI.Enumerations;
using Lantedor.Mapping.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Lantedor.Platform.Maps.Configuration
{
    /// <summary>
    /// ServerUrl is reused to hold the descriptor file path rather than a server address.
    /// </summary>
    public class EsriXmlConfigurer : EsriBaseConfigurer
    {
        #region public Properties

        public override MapConfigurerType Type => MapConfigurerType.ESRI_Configurer;

        #endregion public Properties

        #region public Constructor

        /// <summary>
        /// A null or empty xmlPath falls back to Default.ESRI.xml in the directory of the executing
        /// assembly. If that directory can't be found, ServerUrl stays empty.
        /// </summary>
        public EsriXmlConfigurer(Guid id, string xmlPath)
        {
            ServerUrl = xmlPath;
            UniqueId = id;
            var executablePath = Assembly.GetExecutingAssembly().Location;
            var executablePathDir = Path.GetDirectoryName(executablePath);
            if (string.IsNullOrEmpty(ServerUrl) && null != executablePathDir)
            {
                ServerUrl = Path.Combine(executablePathDir, "Default.ESRI.xml");
            }
        }

        #endregion public Constructor

        #region Public methods

        public override bool Initialize(string serverUrl, string username, string password)
        {
            // The serverUrl argument is ignored; the path checked is the one fixed in the
            // constructor. An existing file is kept as it is, even if it is empty or holds no
            // layers.
            if (!File.Exists(ServerUrl))
            {
                MapDescriptorXml defaultDescriptor = CreateDefaultDescriptor();
                SaveDescriptor(defaultDescriptor, ServerUrl);
            }

            // The credentials are stored whether or not the file could be written, and the method
            // returns true in every case.
            Password = password;
            SetUsernameDomain(username);
            return true;
        }

        public override Task<MapProviderConnectionState> TestCredentials(string serverUrl, string username, string password)
        {
            // This checks the serverUrl argument, not ServerUrl, and never checks username or
            // password. The result is Ok only if the file exists and parses to a non-null
            // descriptor.
            var descriptorValide = !string.IsNullOrEmpty(serverUrl) && File.Exists(serverUrl);
            if (descriptorValide)
            {
                try
                {
                    descriptorValide = null != LoadDescriptor(serverUrl);
                }
                catch (Exception)
                {
                    // Any exception while reading or parsing counts as UnableToLoad instead of
                    // being passed on.
                    descriptorValide = false;
                }
            }

            return Task.FromResult(descriptorValide ? MapProviderConnectionState.Ok : MapProviderConnectionState.UnableToLoad);
        }

        public override Task<IEnumerable<IMapTreeItem>> GetFolderTree()
        {
            if (string.IsNullOrEmpty(ServerUrl))
            {
                return null;
            }

            // LoadDescriptor returns null when the file is missing or empty, which lists no layers.
            var descriptor = LoadDescriptor(ServerUrl) ?? new MapDescriptorXml();
            // Each layer becomes one tree item tagged with this configurer's id and titled by its
            // service URI. Disabled layers are not filtered out, so the default file yields six
            // items, including the disabled WMTS layer.
            return Task.FromResult(descriptor.Layers.Select(i => new MapTreeItem(UniqueId) { Title = i.ServiceUri }).AsEnumerable<IMapTreeItem>());
        }

        public override Task<IEnumerable<IMapTreeItem>> GetFolderTreeForItems(List<IMapTreeItem> maps)
        {
            // Always returns an empty sequence, whatever maps are passed in.
            return Task.FromResult(new List<IMapTreeItem>().AsEnumerable());
        }

        public override Task PopulateLayers(IMapTreeItem item)
        {
            // Does nothing to the item; the task just finishes on the thread pool.
            return Task.Run(() => { });
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Returns null when the file is missing or its content is empty. Exceptions from reading
        /// or parsing are not caught here.
        /// </summary>
        private MapDescriptorXml LoadDescriptor(string filePath)
        {
            MapDescriptorXml descriptor = null;
            if (File.Exists(filePath))
            {
                using (StreamReader sr = new StreamReader(filePath))
                {
                    var xml = sr.ReadToEnd();
                    if (!string.IsNullOrEmpty(xml))
                    {
                        descriptor = MapDescriptorXml.FromXml(xml);
                    }
                }
            }
            return descriptor;
        }

        private void SaveDescriptor(MapDescriptorXml descriptor, string filePath)
        {
            var xml = descriptor.ToXml();
            // If ToXml returns nothing, no file is written, so the next Initialize will try to
            // create the default again.
            if (!string.IsNullOrEmpty(xml))
            {
                try
                {
                    // A failed write is ignored, so Initialize still succeeds and no file exists
                    // afterwards.
                    File.WriteAllText(filePath, xml);
                }
                catch
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Builds six layers with six different layer types. Only the last layer is disabled, and
        /// it carries its own username and password.
        /// </summary>
        private MapDescriptorXml CreateDefaultDescriptor()
        {
            MapDescriptorXml defaultDescriptor = new MapDescriptorXml();
            var layersXml = new List<LayerDescriptorXml>();
            //Add ESRI street map
            LayerDescriptorXml streetMapLayer = new LayerDescriptorXml
            {
                ServiceUri = @"http://services.arcgisonline.com/ArcGIS/rest/services/World_Street_Map/MapServer",
                Type = LayerType.CachedMapService
            };
            layersXml.Add(streetMapLayer);

            //weather Radar
            LayerDescriptorXml weatherRadarLayer = new LayerDescriptorXml
            {
                ServiceUri = @"http://radar.vlieghinder.nl/",
                Type = LayerType.WeatherRadar
            };
            layersXml.Add(weatherRadarLayer);

            //Add ESRI editing feature layer
            LayerDescriptorXml featureLayer = new LayerDescriptorXml
            {
                ServiceUri = @"http://sampleserver6.arcgisonline.com/arcgis/rest/services/SaveTheBay/FeatureServer/0",
                Type = LayerType.FeatureCollection
            };
            layersXml.Add(featureLayer);

            //Add ESRI sample dynamic map service
            LayerDescriptorXml wmsLayer = new LayerDescriptorXml
            {
                ServiceUri = @"http://sampleserver1.arcgisonline.com/ArcGIS/services/Specialty/ESRI_StatesCitiesRivers_USA/MapServer/WMSServer",
                Type = LayerType.OpenGeospatialConsortiumWms
            };
            layersXml.Add(wmsLayer);

            //3D layer
            LayerDescriptorXml sceneLayer = new LayerDescriptorXml
            {
                ServiceUri = @"http://scene.arcgis.com/arcgis/rest/services/Hosted/Buildings_Montreal/SceneServer/layers/0",
                Type = LayerType.SceneLayer
            };
            layersXml.Add(sceneLayer);

            //WMTS with security
            LayerDescriptorXml wmtsLayersXml = new LayerDescriptorXml
            {
                ServiceUri = @"http://basemap.nationalmap.gov/arcgis/rest/services/USGSHydroNHD/MapServer/WMTS",
                Enabled = false,
                Type = LayerType.OpenGeospatialConsortiumWmts,
                Username = @"user2",
                Password = "user2"
            };
            layersXml.Add(wmtsLayersXml);

            // The default view opens in 3D at altitude 8000, with latitude -37.0 and longitude
            // 174.80.
            defaultDescriptor.InitialAltitude = 8000;
            defaultDescriptor.InitialLatitude = -37.0;
            defaultDescriptor.InitialLongitude = 174.80;
            defaultDescriptor.Layers = layersXml;
            defaultDescriptor.Type = EsriMapType.MapType3D;
            return defaultDescriptor;
        }

        #endregion Private methods
    }
}
