/*
 * Lists the possible outcomes of TestCredentials. The enum holds no behaviour, and its members
 * take default numbering, starting with Ok at 0.
 */
namespace Lantedor.Mapping.Interface
{
    /// <summary>
    ///     The answers of TestCredentials.
    /// </summary>
    public enum MapProviderConnectionState
    {
        Ok,
        UnableToLoad,
        Connected,
        Failed,
        Success,
        Fail,
        Online,
        Offline,
        UnSupported,
        TooManyLogins
    }
}
