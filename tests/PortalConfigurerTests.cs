/*
 * Exercises EsriPortalConfigurer against the portal served by the StandIn fixture. The tests cover
 * connection states, including lockout after repeated failures, an organisation without web maps,
 * the list of web maps sorted by title, and turning saved web maps into a checked layer tree and
 * ordered layers. Saved maps are built with StandIn.Saved; for Zoning, SavedZoning also sets one
 * deeper level of sublayer states by hand. A saved map's Items and layers are read only after
 * PopulateLayers has run on it, while Airports loads through IsExpanded and is awaited with Until.
 * The empty-organisation test starts its own server over a temporary folder and deletes the folder
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGisServer;
using Lantedor.Mapping;
using Lantedor.Mapping.Interface;
using Lantedor.Mapping.Interface.Layers;
using Lantedor.Platform.Maps.Configuration;
using Xunit;
using static Lantedor.Platform.Maps.Tests.StandIn;

namespace Lantedor.Platform.Maps.Tests
{
    public class PortalConfigurerTests : IClassFixture<StandIn>
    {
        private readonly StandIn m_standIn;

        public PortalConfigurerTests(StandIn standIn) => m_standIn = standIn;

        /// <summary>
        /// url replaces the fixture's portal address, so a configurer can be pointed at a second
        /// server.
        /// </summary>
        private EsriPortalConfigurer Create(string password = Password, string url = null)
        {
            var configurer = new EsriPortalConfigurer(Guid.NewGuid());
            configurer.Initialize(url ?? m_standIn.Portal, User, password);
            return configurer;
        }

        private MapTreeItem SavedZoning(Guid configurer)
        {
            // Zoning's top-level layer ids in order are world, transport, a hidden parcels and
            // water; Path stays null, and the map is named only by its web map id.
            var zoning = Saved(configurer, "wm-zoning", null, "world", "transport", "!parcels", "water");
            // Index 1 is transport: its sublayers 0 and 3 are visible and 1 is hidden, which
            // GetLayers later reports as "0 !1 3".
            zoning.VisibleLayers[1].SubLayers = new List<VisibleLayer>
            {
                new VisibleLayer { Id = "0", IsVisible = true }, new VisibleLayer { Id = "1" }, new VisibleLayer { Id = "3", IsVisible = true }
            };
            return zoning;
        }

        [Fact]
        public async Task TestCredentials_TellsOnlineOfflineAndLockedOut()
        {
            var configurer = Create();
            Assert.Equal(MapProviderConnectionState.Online, await configurer.TestCredentials(m_standIn.Portal, User, Password));
            Assert.Equal(MapProviderConnectionState.Offline, await configurer.TestCredentials(m_standIn.Portal, User, "wrong"));
            Assert.Equal(MapProviderConnectionState.Offline, await configurer.TestCredentials(m_standIn.Portal, " ", " "));
            // A configurer that was never initialized still reports Online, so this check needs no
            // prior Initialize.
            Assert.Equal(MapProviderConnectionState.Online, await new EsriPortalConfigurer(Guid.NewGuid()).TestCredentials(m_standIn.Portal, User, Password));

            // Three failed sign-ins under the same user name come first, and the fourth attempt
            // below is reported as TooManyLogins instead of Offline.
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(MapProviderConnectionState.Offline, await configurer.TestCredentials(m_standIn.Portal, "intruder", "wrong"));
            }

            Assert.Equal(MapProviderConnectionState.TooManyLogins, await configurer.TestCredentials(m_standIn.Portal, "intruder", "letmein"));
        }

        [Fact]
        public async Task AnOrgWithoutMaps_IsUnsupportedAndListsAnErrorItem()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(folder, "users.json"), $"{{\"{User}\": \"{Password}\"}}");
            // The organisation's only item is a Web Mapping Application rather than a web map, so
            // it has no maps to list.
            File.WriteAllText(Path.Combine(folder, "portal.json"), "{\"id\": \"org9\", \"items\": [{\"id\": \"a\", \"type\": \"Web Mapping Application\", \"orgid\": \"org9\"}]}");
            using (var empty = StandInServer.Start(folder, "http://127.0.0.1:0"))
            {
                var configurer = Create(url: empty.Url + "/portal");
                Assert.Equal(MapProviderConnectionState.UnSupported, await configurer.TestCredentials(empty.Url + "/portal", User, Password));
                // The single error item's Title begins with code 1307 and the missing-maps
                // message.
                Assert.StartsWith("1307: Unable to find maps", Assert.Single(await configurer.GetFolderTree()).Title);
            }

            Directory.Delete(folder, true);
        }

        [Fact]
        public async Task GetFolderTree_GivesTheOrgsWebMapsSortedByTitle()
        {
            var maps = (await Create().GetFolderTree()).ToList();

            // Items are given as id:title, and Airports sorts before Zoning.
            Assert.Equal(new[] { "wm-airports:Airports", "wm-zoning:Zoning" }, maps.Select(i => $"{i.Id}:{i.Title}"));
            Assert.All(maps, i => Assert.Equal(MapTreeItemType.Map, i.Type));

            var error = Assert.Single(await Create("wrong").GetFolderTree());
            // A wrong password gives one error item rather than an exception; it uses the same
            // 1307 code as the missing-maps case.
            Assert.Equal((MapTreeItemType.ErrorLocalization, "1307: Authentication failed, could not log in. Please check credentials."), (error.Type, error.Title));
        }

        [Fact]
        public async Task SavedMaps_ComeBackCheckedAndLoadTheirLayers()
        {
            var configurer = Create();
            var restored = (await configurer.GetFolderTreeForItems(new List<IMapTreeItem> { SavedZoning(configurer.UniqueId), Saved(configurer.UniqueId, "wm-airports", null) })).ToList();
            // The pairs are (IsChecked, IsPartialChecked): Zoning saved layer states and is partly
            // checked, while Airports saved none and is fully checked.
            Assert.Equal(new[] { (true, true), (true, false) }, restored.Select(i => (i.IsChecked, i.IsPartialChecked)));

            var zoning = restored[0];
            await configurer.PopulateLayers(zoning);
            // Called twice to show that a second call adds no layers again, since duplicates would
            // show up in the tree string below.
            await configurer.PopulateLayers(zoning);

            Assert.Equal("World(Countries Capitals) Transport(Roads(Highways) Rail) Parcels Water", Tree(zoning.Items));
            // Top-level checks follow the saved states, with parcels as the one hidden layer.
            Assert.Equal(new[] { true, true, false, true }, zoning.Items.Select(i => i.IsChecked));
            // Roads, Highways and Rail take the saved states visible, hidden and visible in that
            // order, which leaves Transport partly checked.
            Assert.Equal(new[] { true, false, true }, new[] { zoning.Items[1].Items[0], zoning.Items[1].Items[0].Items[0], zoning.Items[1].Items[1] }.Select(i => i.IsChecked));
            Assert.True(zoning.Items[1].IsPartialChecked);
            // World comes back as a tiled layer, as the Tiled entry further down shows, and its
            // sublayers can't be toggled.
            Assert.All(zoning.Items[0].Items.Cast<MapTreeItem>(), i => Assert.False(i.CanChangeVisibility));
            // The KML layer's Path is a file URL on the fixture's server, outside the services
            // root.
            Assert.Equal(m_standIn.Server.Url + "/files/parcels.kml", zoning.Items[2].Path);

            var airports = (MapTreeItem)restored[1];
            airports.IsExpanded = true;
            await Until(() => airports.Items.Count > 0);
            // Airports' one layer, Drains, is the Utilities/Sewer/Drains map service, as listed
            // further down.
            Assert.Equal("Drains(Drains)", Tree(airports.Items));
        }

        [Fact]
        public async Task GetLayers_GivesTheWebMapsLayersInOrder()
        {
            var configurer = Create();
            var zoning = SavedZoning(configurer.UniqueId);
            var airports = Saved(configurer.UniqueId, "wm-airports", null);
            await configurer.PopulateLayers(zoning);

            // Zoning gets order 1 and Airports order 0, and the results are sorted by Index before
            // checking, so the order GetLayers returns them in is not tested.
            var layers = (await configurer.GetLayers(new List<OrderedMapTreeItem> { new OrderedMapTreeItem(1, zoning), new OrderedMapTreeItem(0, airports) })).OrderBy(i => i.Index).ToList();

            var services = m_standIn.Services;
            // Each string holds Index, layer type, URL, IsDisplayed and MapId: the hidden parcels
            // layer is still returned, with IsDisplayed false, and Zoning's four layers take
            // indexes 100 to 103.
            Assert.Equal(new[]
            {
                $"0 Dynamic {services}/Utilities/Sewer/Drains/MapServer True wm-airports",
                $"100 Tiled {services}/World/MapServer True wm-zoning",
                $"101 Dynamic {services}/Transport/MapServer True wm-zoning",
                $"102 Kml {m_standIn.Server.Url}/files/parcels.kml False wm-zoning",
                $"103 FeatureService {services}/Utilities/Water/FeatureServer/0 True wm-zoning"
            }, layers.Select(i => $"{i.Index} {i.Layer.Type} {i.Layer.Url} {i.Layer.IsDisplayed} {i.MapId}"));
            // The tiled World layer gets no SubLayers; only the dynamic Transport layer carries
            // the saved states.
            Assert.Null(layers[1].Layer.SubLayers);
            Assert.Equal("0 !1 3", Visibility(layers[2].Layer.SubLayers));
        }
    }
}
