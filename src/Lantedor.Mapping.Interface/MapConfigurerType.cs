namespace Lantedor.Mapping.Interface
{
    /// <summary>
    ///     The kinds of Esri configurer.
    /// </summary>
    public enum MapConfigurerType
    {
        ESRI_Configurer,
        ESRI,
        EsriServer,
        EsriPortal
    }
}
