namespace Lantedor.Sentinel.Resources
{
    /// <summary>
    ///     The ids of the captions the configurers show; their texts live in the product's language resources.
    /// </summary>
    public static class Captions
    {
        public const int ConnectionFailed = 1308;

        public const int UrlMapProviderHttpException = 1309;
    }
}
