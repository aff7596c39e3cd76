namespace Siemens.eaSieClient.DataModel
{
    /// <summary>
    /// Objects which can be serialized into a JSON string.
    /// </summary>
    public interface IJsonSerializable
    {
        /// <summary>
        /// Serializes the object into a JSON string.
        /// </summary>
        /// <returns>the JSON representation of the object.</returns>
        string ToJSonString();
    }
}
