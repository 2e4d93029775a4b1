namespace Lantedor.Sentinel.Resources
{
    /// <summary>
    ///     Gives the texts of the product's captions. The language resources that hold them are not part of this
    ///     repository, so a caption reads as its id.
    /// </summary>
    public static class TLanguage
    {
        public static string GetString(int id)
        {
            return id.ToString();
        }
    }
}
