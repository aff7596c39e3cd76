namespace eaSie.Interfaces
{
    /// <summary>
    ///     The base url of the local web content of the platform.
    /// </summary>
    public interface IBaseUrl
    {
        /// <summary>
        /// Returns the base URL under which the platform serves local web content.
        /// </summary>
        string Get();
    }
}
