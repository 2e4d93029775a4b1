namespace Lantedor.Mapping.Interface
{
    /// <summary>
    ///     The kinds of tree item.
    /// </summary>
    public enum MapTreeItemType
    {
        Folder,
        Map,
        Layer,
        GroupLayer,
        ServiceConnection,
        ErrorLocalization
    }
}
