// The host's part, as the mapping platform plays it: one configurer, its tree, its maps' layers and the ordered layers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lantedor.Mapping;
using Lantedor.Mapping.Interface;
using Lantedor.Platform.Maps.Configuration;

namespace Lantedor.Platform.Maps.Example
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Anything other than the four known kinds, or a missing second argument, prints the
            // usage line and ends with exit code 2 before any configurer is made.
            if (args.Length < 2 || !new[] { "xml", "map", "server", "portal" }.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <xml|map|server|portal> <descriptor path or URL> [user] [password]");
                return 2;
            }

            var (kind, source) = (args[0], args[1]);
            // ElementAtOrDefault gives null for an omitted user or password, so Initialize and
            // TestCredentials then get null credentials rather than failing on the index.
            var (user, password) = (args.ElementAtOrDefault(2), args.ElementAtOrDefault(3));
            var id = Guid.NewGuid();
            // The xml kind is the only one given the source at construction; the last arm can take
            // "portal" alone because the check at the top already rejected every other value.
            EsriBaseConfigurer configurer = kind switch
            {
                "xml" => new EsriXmlConfigurer(id, source),
                "map" => new EsriMapConfigurer(id),
                "server" => new EsriServerConfigurer(id),
                _ => new EsriPortalConfigurer(id)
            };
            var configuration = new EsriConfiguration();
            // The configurer joins the configuration before it is initialized, so it is registered
            // even if Initialize later returns false.
            configuration.AddConfigurer(configurer);

            configurer.Initialize(source, user, password);
            Console.WriteLine($"TestCredentials: {await configurer.TestCredentials(source, user, password)}");

            // A null tree is treated as an empty one, which leaves maps empty and prints only the
            // "Layers:" heading.
            var tree = (await configurer.GetFolderTree() ?? Enumerable.Empty<IMapTreeItem>()).ToList();
            // Flatten walks the whole tree, so maps nested in folders or connections are found
            // too; PopulateLayers then hangs each map's layers under it.
            var maps = Flatten(tree).Where(i => i.IsMap).ToList();
            foreach (var map in maps)
            {
                await configurer.PopulateLayers(map);
            }

            Print(tree, 0);

            // A user ticking a map in the tree ticks its layers with it.
            foreach (var item in maps.SelectMany(i => Flatten(new[] { i })))
            {
                // Flatten of a single map yields the map itself followed by the layers
                // PopulateLayers added, so checking these marks the map and every layer.
                item.IsChecked = true;
            }

            Console.WriteLine("Layers:");
            // Each map's index is its place in the depth-first order, so the first map found gets
            // 0. The returned layers are then printed sorted by their own Index.
            var layers = await configurer.GetLayers(maps.Select((map, index) => new OrderedMapTreeItem(index, map)).ToList());
            foreach (var layer in layers.OrderBy(i => i.Index))
            {
                Console.WriteLine($"  {layer.Index} {layer.Layer.Type} {layer.Layer.Url} displayed={layer.Layer.IsDisplayed}");
            }

            configurer.Dispose();
            return 0;
        }

        private static IEnumerable<IMapTreeItem> Flatten(IEnumerable<IMapTreeItem> items)
        {
            // The order is pre-order depth-first: a folder F holding map M, which holds layer L,
            // yields F, M, L.
            return items.SelectMany(i => new[] { i }.Concat(Flatten(i.Items)));
        }

        private static void Print(IEnumerable<IMapTreeItem> items, int depth)
        {
            foreach (var item in items)
            {
                Console.WriteLine($"{new string(' ', depth * 2)}[{item.Type}] {item.Title}{(string.IsNullOrEmpty(item.Path) ? "" : " " + item.Path)}");
                Print(item.Items, depth + 1);
            }
        }
    }
}
