using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Mapping.Interface;
using Lantedor.Mapping.Interface.Layers;

namespace Lantedor.Mapping
{
    /// <summary>
    ///     An entry of a configurer's tree, as a tree view shows it.
    /// </summary>
    public class MapTreeItem : IMapTreeItem
    {
        #region Fields

        private readonly List<IMapTreeItem> m_items = new List<IMapTreeItem>();
        private bool m_isExpanded;

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="MapTreeItem"/> class. It is not added to the parent: callers add it.
        /// </summary>
        /// <param name="configurer">The unique identifier of the configurer that makes the item.</param>
        /// <param name="parent">The parent item, null at the root.</param>
        public MapTreeItem(Guid configurer, IMapTreeItem parent = null)
        {
            Configurer = configurer;
            Parent = parent;
        }

        /// <summary>
        ///     Raised when the item's children are to be loaded, as when a tree view expands it.
        /// </summary>
        public event EventHandler PopulateChildrenRequested;

        #region Properties

        public string Id { get; set; }

        public string Title { get; set; }

        public string Path { get; set; }

        public MapTreeItemType Type { get; set; }

        public Guid Configurer { get; }

        public IMapTreeItem Parent { get; }

        public IList<IMapTreeItem> Items => m_items;

        public bool IsEmpty => string.IsNullOrEmpty(Id) && string.IsNullOrEmpty(Title);

        public bool IsMap => Type == MapTreeItemType.Map;

        public bool IsContainer => Type == MapTreeItemType.Folder || Type == MapTreeItemType.ServiceConnection;

        public bool IsChecked { get; set; }

        public bool IsPartialChecked { get; set; }

        public bool IsCheckedOrPartialChecked => IsChecked || IsPartialChecked;

        public List<VisibleLayer> VisibleLayers { get; set; }

        public double Opacity { get; set; } = 1;

        public TimeSpan RefreshRate { get; set; }

        public int Priority { get; set; }

        /// <summary>
        ///     True when the user may show or hide the layer on its own.
        /// </summary>
        public bool CanChangeVisibility { get; set; } = true;

        /// <summary>
        ///     Set by a tree view; expanding the item asks for its children.
        /// </summary>
        public bool IsExpanded
        {
            get => m_isExpanded;
            set
            {
                if (m_isExpanded == value)
                {
                    return;
                }

                m_isExpanded = value;
                if (value)
                {
                    PopulateChildrenRequested?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Methods

        public void Add(IMapTreeItem item)
        {
            m_items.Add(item);
        }

        /// <inheritdoc />
        public void UpdateChildren()
        {
            // Placeholder children only stand for children not loaded yet.
            if (m_items.Any(i => !i.IsEmpty))
            {
                m_items.RemoveAll(i => i.IsEmpty);
            }
        }

        /// <summary>
        ///     Sets the check state from the children: checked when all are, partly checked when only some are.
        /// </summary>
        public void UpdateCheckState()
        {
            var children = m_items.Where(i => !i.IsEmpty).ToList();
            if (children.Count == 0)
            {
                return;
            }

            IsChecked = children.Any(i => i.IsCheckedOrPartialChecked);
            IsPartialChecked = IsChecked && children.Any(i => !i.IsChecked || i.IsPartialChecked);
        }

        #endregion
    }
}
