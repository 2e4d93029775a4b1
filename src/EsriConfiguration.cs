/*
 * Keeps a list of map engine configurers in which each UniqueId is added at most once, and removes
 * entries by UniqueId rather than by reference.
 */
using Lantedor.Mapping.Interface;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.Platform.Maps.Configuration
{
    /// <summary>
    /// An implementation of the Esri configuration
    /// </summary>
    public class EsriConfiguration : IMapEngineConfiguration
    {
        public List<IMapEngineConfigurer> Configurers { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EsriConfiguration"/> class.
        /// </summary>
        public EsriConfiguration()
        {
            Configurers = new List<IMapEngineConfigurer>();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configurers"></param>
        public EsriConfiguration(List<IMapEngineConfigurer> configurers)
        {
            // The given list is assigned as is, so any duplicates it already holds are kept and
            // changes through either reference show in both.
            Configurers = configurers;
        }


        /// <inheritdoc />
        public void AddConfigurer(IMapEngineConfigurer configurer)
        {
            // All is true on an empty list, so the first configurer is always added; a repeated
            // UniqueId is silently ignored.
            if (Configurers.All(i => i.UniqueId != configurer.UniqueId))
            {
                Configurers.Add(configurer);
            }
        }

        /// <inheritdoc />
        public void RemoveConfigurer(IMapEngineConfigurer configurer)
        {
            // A different instance with the same UniqueId still removes the stored one.
            var configurerToRemove = Configurers.FirstOrDefault(i => i.UniqueId == configurer.UniqueId);
            if (configurerToRemove != null)
            {
                Configurers.Remove(configurerToRemove);
            }
        }
    }
}
