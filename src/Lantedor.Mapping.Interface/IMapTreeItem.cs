using System;
using System.Collections.Generic;
using Lantedor.Mapping.Interface.Layers;

namespace Lantedor.Mapping.Interface
{
    /// <summary>
    ///     An entry of a configurer's tree: a folder, a connection, a map, a layer or an error.
    /// </summary>
    public interface IMapTreeItem
    {
        /// <summary>
        ///     The identifier of the item in its provider.
        /// </summary>
        string Id { get; set; }

        /// <summary>
        ///     The text shown for the item.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        ///     The URL of the item, if any.
        /// </summary>
        string Path { get; set; }

        /// <summary>
        ///     The kind of item.
        /// </summary>
        MapTreeItemType Type { get; set; }

        /// <summary>
        ///     The unique identifier of the configurer that made the item.
        /// </summary>
        Guid Configurer { get; }

        /// <summary>
        ///     The parent item, null at the root.
        /// </summary>
        IMapTreeItem Parent { get; }

        /// <summary>
        ///     The children.
        /// </summary>
        IList<IMapTreeItem> Items { get; }

        /// <summary>
        ///     Adds a child.
        /// </summary>
        void Add(IMapTreeItem item);

        /// <summary>
        ///     True for a placeholder child, which has neither an identifier nor a title.
        /// </summary>
        bool IsEmpty { get; }

        /// <summary>
        ///     True when the item is a map.
        /// </summary>
        bool IsMap { get; }

        /// <summary>
        ///     True when the item holds maps or folders.
        /// </summary>
        bool IsContainer { get; }

        /// <summary>
        ///     True when the item is checked.
        /// </summary>
        bool IsChecked { get; set; }

        /// <summary>
        ///     True when only some of the item's children are checked.
        /// </summary>
        bool IsPartialChecked { get; set; }

        /// <summary>
        ///     True when the item is checked or partly checked.
        /// </summary>
        bool IsCheckedOrPartialChecked { get; }

        /// <summary>
        ///     The saved visibility of the item's layers.
        /// </summary>
        List<VisibleLayer> VisibleLayers { get; set; }

        /// <summary>
        ///     The opacity of the map.
        /// </summary>
        double Opacity { get; set; }

        /// <summary>
        ///     How often the map is refreshed.
        /// </summary>
        TimeSpan RefreshRate { get; set; }

        /// <summary>
        ///     The saved priority of the map.
        /// </summary>
        int Priority { get; set; }

        /// <summary>
        ///     Refreshes the children after they were loaded.
        /// </summary>
        void UpdateChildren();
    }
}
