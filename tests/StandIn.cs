using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ArcGisServer;
using Lantedor.Mapping;
using Lantedor.Mapping.Interface;
using Lantedor.Mapping.Interface.Layers;

namespace Lantedor.Platform.Maps.Tests
{
    /// <summary>
    ///     The stand-in server on a free loopback port with the tests' data, one per test class.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "analyst", Password = "s3cret";

        public StandInServer Server { get; } = StandInServer.Start(Path.Combine(AppContext.BaseDirectory, "data"), "http://127.0.0.1:0");

        public string Services => Server.Url + "/arcgis/rest/services";

        public string Portal => Server.Url + "/portal";

        public void Dispose() => Server.Dispose();

        /// <summary>
        ///     Waits for what an event handler loads in the background.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }

            if (!condition())
            {
                throw new TimeoutException();
            }
        }

        /// <summary>
        ///     A map as the host saved it: checked, with the visibility of its layers by id ("!" hides one).
        /// </summary>
        public static MapTreeItem Saved(Guid configurer, string id, string path, params string[] layers) => new MapTreeItem(configurer)
        {
            Id = id,
            Title = id,
            Path = path,
            IsChecked = true,
            VisibleLayers = layers.Length == 0 ? null : layers.Select(i => new VisibleLayer { Id = i.TrimStart('!'), IsVisible = !i.StartsWith("!") }).ToList()
        };

        public static string Visibility(List<VisibleLayer> layers) => string.Join(" ", layers.Select(i => (i.IsVisible ? "" : "!") + i.Id));

        /// <summary>
        ///     The titles of a tree, each item's children in brackets after it.
        /// </summary>
        public static string Tree(IEnumerable<IMapTreeItem> items) =>
            string.Join(" ", items.Select(i => i.Title + (i.Items.Count > 0 ? $"({Tree(i.Items)})" : "")));
    }
}
