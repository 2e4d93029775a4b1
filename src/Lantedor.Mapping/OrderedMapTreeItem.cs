using Lantedor.Mapping.Interface;

namespace Lantedor.Mapping
{
    /// <summary>
    ///     A map tree item with its place in the map's order.
    /// </summary>
    public class OrderedMapTreeItem
    {
        public OrderedMapTreeItem(int index, IMapTreeItem item)
        {
            Index = index;
            Item = item;
        }

        public int Index { get; }

        public IMapTreeItem Item { get; }
    }
}
