namespace Lantedor.Mapping.Interface
{
    /// <summary>
    ///     Keeps the configurers of a map engine.
    /// </summary>
    public interface IMapEngineConfiguration
    {
        /// <summary>
        ///     Adds a configurer.
        /// </summary>
        void AddConfigurer(IMapEngineConfigurer configurer);

        /// <summary>
        ///     Removes a configurer.
        /// </summary>
        void RemoveConfigurer(IMapEngineConfigurer configurer);
    }
}
