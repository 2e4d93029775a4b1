using System;

namespace Lantedor.Mapping
{
    /// <summary>
    ///     String helpers for ArcGIS REST URLs and catalog values.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        ///     Gives the URL of the JSON form of a REST resource; further parameters follow with "&amp;".
        /// </summary>
        public static string GetJson(this string url)
        {
            return url + "?f=json";
        }

        /// <summary>
        ///     Compares two strings ordinally, ignoring case.
        /// </summary>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        ///     True for the catalog service type of a map service.
        /// </summary>
        public static bool IsMapServer(this string serviceType)
        {
            return serviceType.EqualsIgnoreCase("MapServer");
        }

        /// <summary>
        ///     True for the catalog service type of a feature service.
        /// </summary>
        public static bool IsFeatureServer(this string serviceType)
        {
            return serviceType.EqualsIgnoreCase("FeatureServer");
        }
    }
}
