namespace Lantedor.Mapping.Engine.ESRI
{
    /// <summary>
    ///     A token with the server URL and user name it was generated for.
    /// </summary>
    public class EsriToken
    {
        public string Url { get; set; }

        public string Username { get; set; }

        public string Token { get; set; }
    }
}
