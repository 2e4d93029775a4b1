/*
 * Exercises EsriXmlConfigurer, which works from a map descriptor file on disk, along with
 * EsriConfiguration's list of configurers. Each test writes into its own temporary folder, which
 * Dispose deletes. Initialize writes a default descriptor to the path when none exists. The tests
 * read that file back with MapDescriptorXml.FromXml and compare it with what TestCredentials,
 * GetFolderTree and GetLayers report. Initialize also splits a domain from the user name.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.Mapping.Engine.ESRI;
using Lantedor.Mapping.Engine.ESRI.Enumerations;
using Lantedor.Mapping.Interface;
using Lantedor.Platform.Maps.Configuration;
using Xunit;

namespace Lantedor.Platform.Maps.Tests
{
    public class XmlConfigurerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder.
        /// </summary>
        private readonly string m_folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(m_folder, true);

        private string PathOf(string name) => Path.Combine(m_folder, name);

        [Fact]
        public void Configuration_KeepsConfigurersUniqueById()
        {
            var id = Guid.NewGuid();
            var stored = new EsriXmlConfigurer(id, PathOf("a.xml"));
            var configuration = new EsriConfiguration();

            // Configurers are matched by id, not by type: an EsriMapConfigurer with the same Guid
            // leaves the first one in place, and removing an EsriServerConfigurer with that Guid
            // takes it out.
            configuration.AddConfigurer(stored);
            configuration.AddConfigurer(new EsriMapConfigurer(id));
            Assert.Same(stored, Assert.Single(configuration.Configurers));

            configuration.RemoveConfigurer(new EsriServerConfigurer(id));
            Assert.Empty(configuration.Configurers);
        }

        [Fact]
        public void Initialize_WritesTheDefaultDescriptorOnlyWhenMissing()
        {
            var path = PathOf("Default.ESRI.xml");
            Assert.True(new EsriXmlConfigurer(Guid.NewGuid(), path).Initialize(path, "user", "pw"));

            var descriptor = MapDescriptorXml.FromXml(File.ReadAllText(path));
            // The default descriptor has six layers and starts at altitude 8000, latitude -37.0
            // and longitude 174.80 in 3D; its first layer is enabled and its last disabled.
            Assert.Equal(6, descriptor.Layers.Count);
            Assert.Equal((8000d, -37.0, 174.80, EsriMapType.MapType3D),
                (descriptor.InitialAltitude, descriptor.InitialLatitude, descriptor.InitialLongitude, descriptor.Type));
            Assert.False(descriptor.Layers.Last().Enabled);
            Assert.True(descriptor.Layers.First().Enabled);

            // Overwriting the file with text that isn't XML shows that Initialize leaves an
            // existing file untouched.
            File.WriteAllText(path, "kept");
            new EsriXmlConfigurer(Guid.NewGuid(), path).Initialize(path, "user", "pw");
            Assert.Equal("kept", File.ReadAllText(path));
        }

        [Fact]
        public async Task TestCredentials_TellsReadableFromMissingAndBrokenDescriptors()
        {
            var good = PathOf("good.xml");
            var broken = PathOf("broken.xml");
            // Null user and password are accepted here.
            new EsriXmlConfigurer(Guid.NewGuid(), good).Initialize(good, null, null);
            File.WriteAllText(broken, "<MapDescriptorXml><Layers>");
            var configurer = new EsriXmlConfigurer(Guid.NewGuid(), good);

            Assert.Equal(MapProviderConnectionState.Ok, await configurer.TestCredentials(good, null, null));
            Assert.Equal(MapProviderConnectionState.UnableToLoad, await configurer.TestCredentials(PathOf("none.xml"), null, null));
            // A missing file and a truncated document both give UnableToLoad.
            Assert.Equal(MapProviderConnectionState.UnableToLoad, await configurer.TestCredentials(broken, null, null));
        }

        [Fact]
        public async Task GetFolderTree_GivesOneItemPerDescriptorLayer()
        {
            var path = PathOf("tree.xml");
            var id = Guid.NewGuid();
            var configurer = new EsriXmlConfigurer(id, path);
            configurer.Initialize(path, null, null);

            var items = (await configurer.GetFolderTree()).ToList();

            // Each item's Title is its layer's ServiceUri, in descriptor order, and each item's
            // Configurer is the owning id.
            Assert.Equal(MapDescriptorXml.FromXml(File.ReadAllText(path)).Layers.Select(i => i.ServiceUri), items.Select(i => i.Title));
            Assert.All(items, i => Assert.Equal(id, i.Configurer));
            // GetLayers given null returns an empty result.
            Assert.Empty(await configurer.GetLayers(null));

            // An empty file gives an empty tree rather than an error.
            File.WriteAllText(path, "");
            Assert.Empty(await configurer.GetFolderTree());
        }

        /// <summary>
        /// A doubled backslash still splits into CORP and jdoe; a trailing backslash with nothing
        /// after it keeps the whole string as the user with an empty domain; null gives two empty
        /// strings.
        /// </summary>
        [Theory]
        [InlineData("CORP\\jdoe", "CORP", "jdoe")]
        [InlineData("CORP\\\\jdoe", "CORP", "jdoe")]
        [InlineData("CORP\\", "", "CORP\\")]
        [InlineData(null, "", "")]
        public void Initialize_SplitsDomainFromUserName(string username, string domain, string user)
        {
            var configurer = new EsriXmlConfigurer(Guid.NewGuid(), PathOf("split.xml"));
            configurer.Initialize(null, username, "pw");
            Assert.Equal((domain, user), (configurer.Domain, configurer.Username));
        }
    }
}
