namespace Lantedor.Mapping.Engine.ESRI.Enumerations
{
    /// <summary>
    ///     The kinds of map view a map descriptor file names.
    /// </summary>
    public enum EsriMapType
    {
        MapType3D
    }
}
