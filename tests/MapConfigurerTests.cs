/*
 * Exercises EsriMapConfigurer against the map services served by the shared StandIn fixture. The
 * tests cover credential checks, the folder tree of a single map service, the error item for a bad
 * password, and turning saved maps into ordered layers. Each test builds its own configurer
 * through Create, which gives it a fresh Guid and calls Initialize before any other method. One
 * fixture serves the whole class, so its data is only read here. The web-tier case starts a second
 * server over a temporary folder and deletes that folder at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGisServer;
using Lantedor.Mapping;
using Lantedor.Mapping.Interface;
using Lantedor.Platform.Maps.Configuration;
using Xunit;
using static Lantedor.Platform.Maps.Tests.StandIn;

namespace Lantedor.Platform.Maps.Tests
{
    public class MapConfigurerTests : IClassFixture<StandIn>
    {
        private readonly StandIn m_standIn;

        public MapConfigurerTests(StandIn standIn) => m_standIn = standIn;

        private string Transport => m_standIn.Services + "/Transport/MapServer";

        /// <summary>
        /// password defaults to the fixture's own password, so passing any other value gives a
        /// configurer whose stored credentials fail.
        /// </summary>
        private EsriMapConfigurer Create(string url, string password = Password)
        {
            var configurer = new EsriMapConfigurer(Guid.NewGuid());
            configurer.Initialize(url, User, password);
            return configurer;
        }

        [Fact]
        public async Task TestCredentials_ConnectsOnlyWithTheUsersPassword()
        {
            var configurer = Create(Transport);
            Assert.Equal(MapProviderConnectionState.Connected, await configurer.TestCredentials(Transport, User, Password));
            Assert.Equal(MapProviderConnectionState.Failed, await configurer.TestCredentials(Transport, "intruder", "wrong"));
            // An empty url gives Failed rather than an exception.
            Assert.Equal(MapProviderConnectionState.Failed, await configurer.TestCredentials("", User, Password));

            // Behind web-tier authentication the web client's own sign-in is what counts.
            var folder = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(folder, "services"));
            File.Copy(Path.Combine(AppContext.BaseDirectory, "data", "services", "Transport.MapServer.json"), Path.Combine(folder, "services", "Transport.MapServer.json"));
            // The second server gets only the Transport service description and a webtier.json
            // that pairs the fixture's user with its password.
            File.WriteAllText(Path.Combine(folder, "webtier.json"), $"{{\"{User}\": \"{Password}\"}}");
            using (var webTier = StandInServer.Start(folder, "http://127.0.0.1:0"))
            {
                var url = webTier.Url + "/arcgis/rest/services/Transport/MapServer";
                Assert.Equal(MapProviderConnectionState.Connected, await Create(url).TestCredentials(url, User, Password));
            }

            // The folder is deleted after the using block, so the second server is disposed before
            // its files go.
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData("World", false)]
        [InlineData("Transport", true)]
        public async Task GetFolderTree_GivesTheMapWhoseExpansionLoadsItsLayers(string service, bool canChangeVisibility)
        {
            var url = $"{m_standIn.Services}/{service}/MapServer";
            var map = (MapTreeItem)Assert.Single(await Create(url).GetFolderTree());
            Assert.Equal((MapTreeItemType.Map, url), (map.Type, map.Path));

            // Setting IsExpanded starts the layer load in the background, so Until polls every 50
            // ms, for about 5 seconds at most, until children appear.
            map.IsExpanded = true;
            await Until(() => map.Items.Count > 0);

            // Strings follow Tree's format, where children sit in brackets, so Roads holds
            // Highways and Streets; World's layers are expected not to be toggleable, while
            // Transport's are.
            var expected = canChangeVisibility ? "Roads(Highways Streets) Rail" : "Countries Capitals";
            Assert.Equal(expected, Tree(map.Items));
            Assert.All(map.Items.Cast<MapTreeItem>(), i => Assert.Equal(canChangeVisibility, i.CanChangeVisibility));
        }

        [Fact]
        public async Task GetFolderTree_GivesAnErrorItemForWrongCredentials()
        {
            var item = Assert.Single(await Create(Transport, "wrong").GetFolderTree());
            Assert.Equal(MapTreeItemType.ErrorLocalization, item.Type);
        }

        [Fact]
        public async Task SavedMaps_ComeBackAsMapsAndGiveOrderedLayers()
        {
            var configurer = Create(Transport);
            var world = m_standIn.Services + "/World/MapServer";
            // The Transport entry saves four sublayer states, and "!1" hides layer 1; World saves
            // none, so its VisibleLayers stays null.
            var saved = new List<IMapTreeItem> { Saved(configurer.UniqueId, world, world), Saved(configurer.UniqueId, Transport, Transport, "0", "!1", "2", "3") };

            var restored = (await configurer.GetFolderTreeForItems(saved)).ToList();
            Assert.All(restored, i => Assert.True(i.IsMap));
            // Only the map with saved sublayer states comes back partly checked.
            Assert.Equal(new[] { false, true }, restored.Select(i => i.IsPartialChecked));

            // Each restored map is paired with its position, 0 and 1, as its order.
            var layers = await configurer.GetLayers(restored.Select((item, index) => new OrderedMapTreeItem(index, item)).ToList());

            // Orders 0 and 1 come back as indexes 0 and 100, a step of 100 per map order.
            Assert.Equal(new[] { 0, 100 }, layers.Select(i => i.Index));
            Assert.Equal(new[] { world, Transport }, layers.Select(i => i.Layer.Url));
            Assert.All(layers, i => Assert.False(string.IsNullOrEmpty(i.Layer.Token)));
            // World saved no layer states, so it gets no SubLayers.
            Assert.Null(layers[0].Layer.SubLayers);
            Assert.Equal("0 !1 2 3", Visibility(layers[1].Layer.SubLayers));
        }
    }
}
