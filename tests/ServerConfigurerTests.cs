/*
 * Exercises EsriServerConfigurer against the ArcGIS REST services served by the StandIn fixture.
 * The tests cover credential results, the tree of folders with map and feature services, an
 * unreachable server, saved services restored into their folders, URL joining and token reuse.
 * Each configurer is built by Create with a fresh Guid and initialized before use. Saved services
 * are named by their path below the services root, such as Utilities/Water, and carry sublayer
 * states in the "!" notation of StandIn.Saved.
 */
using System;
using System.Collections.Generic;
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
    public class ServerConfigurerTests : IClassFixture<StandIn>
    {
        private readonly StandIn m_standIn;

        public ServerConfigurerTests(StandIn standIn) => m_standIn = standIn;

        /// <summary>
        /// The user can vary per test, but the password is always the fixture's.
        /// </summary>
        private EsriServerConfigurer Create(string url, string user = User)
        {
            var configurer = new EsriServerConfigurer(Guid.NewGuid());
            configurer.Initialize(url, user, Password);
            return configurer;
        }

        [Fact]
        public async Task TestCredentials_SucceedsOnlyWithTheUsersPassword()
        {
            var configurer = Create(m_standIn.Services);
            Assert.Equal(MapProviderConnectionState.Success, await configurer.TestCredentials(m_standIn.Services, User, Password));
            // A domain prefix before a backslash is accepted as the same user.
            Assert.Equal(MapProviderConnectionState.Success, await configurer.TestCredentials(m_standIn.Services, "CORP\\" + User, Password));
            Assert.Equal(MapProviderConnectionState.Fail, await configurer.TestCredentials(m_standIn.Services, "intruder", "wrong"));
            Assert.Equal(MapProviderConnectionState.Fail, await configurer.TestCredentials("", User, Password));
        }

        [Fact]
        public async Task GetFolderTree_GivesFoldersAndMapAndFeatureServices()
        {
            // Starting from the rest root, with a trailing slash, still lists the services below
            // it.
            var tree = (await Create(m_standIn.Server.Url + "/arcgis/rest/").GetFolderTree()).ToList();

            // Utilities holds the Sewer folder, which contains Sewer/Drains, and the Water
            // service; services inside a folder keep their folder-qualified name as Title.
            Assert.Equal("Utilities(Sewer(Sewer/Drains) Utilities/Water) Transport World", Tree(tree));
            var utilities = tree[0];
            Assert.Equal(MapTreeItemType.Folder, utilities.Type);
            Assert.Equal(m_standIn.Services + "/Utilities/Sewer/Drains/MapServer", utilities.Items[0].Items[0].Path);
            Assert.Equal(m_standIn.Services + "/Utilities/Water/FeatureServer", utilities.Items[1].Path);
            Assert.Equal(m_standIn.Services + "/World/MapServer", tree[2].Path);
        }

        [Fact]
        public async Task GetFolderTree_GivesAnErrorItemWhenTheServerCantBeReached()
        {
            // FreePort gives a port where nothing listens, so the connection fails.
            var closed = $"http://127.0.0.1:{StandInServer.FreePort()}/arcgis/rest/services";

            var item = Assert.Single(await Create(closed).GetFolderTree());
            Assert.Equal(MapTreeItemType.ErrorLocalization, item.Type);
            // The error title starts with code 1308.
            Assert.StartsWith("1308: ", item.Title);
        }

        [Fact]
        public async Task SavedMaps_ComeBackCheckedWithTheirFoldersAndGiveOrderedLayers()
        {
            var configurer = Create(m_standIn.Services);
            // Three saved services: Transport with four sublayer states, Utilities/Water with
            // none, and Sewer/Drains with layer 0 hidden.
            var saved = new List<IMapTreeItem> { Saved(configurer.UniqueId, "Transport", null, "0", "!1", "2", "3"), Saved(configurer.UniqueId, "Utilities/Water", null), Saved(configurer.UniqueId, "Sewer/Drains", null, "!0") };

            var tree = (await configurer.GetFolderTreeForItems(saved)).ToList();

            // World was never saved and does not appear; the folders the saved services need are
            // rebuilt around them.
            Assert.Equal("Utilities(Sewer(Sewer/Drains) Utilities/Water) Transport", Tree(tree));
            var (utilities, transport) = (tree[0], tree[1]);
            Assert.Equal((true, false), (utilities.Items[1].IsChecked, utilities.Items[1].IsPartialChecked));
            Assert.Equal((true, true), (transport.IsChecked, transport.IsPartialChecked));
            // The Utilities folder also comes back both checked and partly checked.
            Assert.Equal((true, true), (utilities.IsChecked, utilities.IsPartialChecked));
            // Drains keeps its saved VisibleLayers after restoring.
            Assert.Equal("!0", Visibility(utilities.Items[0].Items[0].VisibleLayers));

            // Orders 1 and 2 come back below as indexes 100 and 200.
            var layers = await configurer.GetLayers(new List<OrderedMapTreeItem> { new OrderedMapTreeItem(1, transport), new OrderedMapTreeItem(2, utilities.Items[1]) });

            Assert.Equal(new[] { 100, 200 }, layers.Select(i => i.Index));
            Assert.Equal(new[] { transport.Path, utilities.Items[1].Path }, layers.Select(i => i.Layer.Url));
            // GetLayers also filled Transport's Items with its layer tree.
            Assert.Equal("Roads(Highways Streets) Rail", Tree(transport.Items));
            Assert.Equal("0 !1 2 3", Visibility(layers[0].Layer.SubLayers));
        }

        /// <summary>
        /// The rows cover a rest root without "services", a services URL that already ends in the
        /// folder the name repeats (giving Utilities/Water once, not twice), and a trailing slash.
        /// </summary>
        [Theory]
        [InlineData("http://h/arcgis/rest", "World", "MapServer", "http://h/arcgis/rest/services/World/MapServer")]
        [InlineData("http://h/arcgis/rest/services/Utilities", "Utilities/Water", "FeatureServer", "http://h/arcgis/rest/services/Utilities/Water/FeatureServer")]
        [InlineData("http://h/arcgis/rest/services/", "Water", "FeatureServer", "http://h/arcgis/rest/services/Water/FeatureServer")]
        public void GetMapServerFullPath_JoinsFolderServiceAndType(string path, string name, string type, string expected)
        {
            Assert.Equal(expected, Create(path).GetMapServerFullPath(path, name, type));
        }

        [Fact]
        public async Task GetToken_IsKeptWhileUrlAndUserStayTheSame()
        {
            var configurer = Create(m_standIn.Services);
            var token = await configurer.GetToken();

            // Changing only Password keeps the cached token.
            configurer.Password = "changed";
            Assert.Equal(token, await configurer.GetToken());

            // Initializing again with a different URL gives a new token.
            configurer.Initialize(m_standIn.Services + "/Utilities", User, Password);
            Assert.NotEqual(token, await configurer.GetToken());
            // The first token must also be non-empty, so the comparisons above aren't between two
            // empty values.
            Assert.False(string.IsNullOrEmpty(token));
        }
    }
}
