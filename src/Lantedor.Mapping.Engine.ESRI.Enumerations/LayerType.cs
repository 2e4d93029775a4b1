namespace Lantedor.Mapping.Engine.ESRI.Enumerations
{
    /// <summary>
    ///     The kinds of layer a map descriptor file names.
    /// </summary>
    public enum LayerType
    {
        CachedMapService,
        WeatherRadar,
        FeatureCollection,
        OpenGeospatialConsortiumWms,
        SceneLayer,
        OpenGeospatialConsortiumWmts
    }
}
