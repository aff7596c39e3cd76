using System;
using Siemens.eaSieClient.Common;
using Newtonsoft.Json.Linq;

namespace Siemens.eaSieClient.DataModel
{
    /// <summary>
    /// Common header for all telegrams. The header is filled either by a subclass constructor or,
    /// through the JObject constructor, from received JSON.
    /// </summary>
    public abstract class BaseTelegram
    {
        /// <summary>
        /// UTC time stamp of creation.
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary> 
        /// Contains the passed eaSieProtocol version.
        /// </summary> 
        public string Version { get; internal set; }
        /// <summary>
        /// Client originating name in eaSie Backend.
        /// </summary>
        public string ClientName { get; set; }

        /// <summary> 
        /// Contains the passed eaSie adaptor's name. 
        /// </summary> 
        public string ComponentName { get; set; }

        /// <summary>
        /// Originating user name (e.g. "eaSieComponentUser" for Adapters) in eaSie Backend.
        /// </summary>
        public string ComponentUser { get; set; }

        /// <summary>
        /// Language code with format: Lowercase_Uppercase
        /// </summary>
        public string ComponentUserLanguage { get; set; }

        /// <summary>
        /// No longer used
        /// </summary>
        public string ComponentUserPassword { get; set; }

        /// <summary> 
        /// Contains the passed adaptor type (e.g. "Voice", "Text"). 
        /// </summary> 
        public string ComponentType { get; set; }

        /// <summary> 
        /// Contains the passed adaptor subtype (e.g. "MS Speech", "AzureBot"). 
        /// </summary> 
        public string ComponentSubType { get; set; }

        /// <summary>
        /// The type name of the telegram.
        /// </summary>
        public string TelegramType { get; protected set; }

        /// <summary>
        /// Used for serialization.
        /// </summary>
        protected BaseTelegram()
        {            
        }

        /// <summary>
        /// Initializes a data transfer object from a Json string.
        /// </summary>
        /// <param name="jsonObject">The Json string to construct a data transfer object from.</param>
        /// <exception cref="ArgumentNullException">Thrown, if argument jsonObject is null.</exception>
        protected BaseTelegram(JObject jsonObject)
        {
            if (jsonObject == null)
                throw new ArgumentNullException(nameof(jsonObject));

            // Each key is matched case-insensitively against the property name and read only when
            // present. An absent key leaves the default: DateTime.MinValue for TimeStamp, null for
            // the strings. A token that cannot be converted by the explicit cast throws.
            if (jsonObject.TryGetValue(nameof(TimeStamp), StringComparison.OrdinalIgnoreCase, out var jsonToken))
                TimeStamp = (DateTime)jsonToken;

            if (jsonObject.TryGetValue(nameof(Version), StringComparison.OrdinalIgnoreCase, out jsonToken))
                Version = (string)jsonToken;

            if (jsonObject.TryGetValue(nameof(ClientName), StringComparison.OrdinalIgnoreCase, out jsonToken))
                ClientName = (string)jsonToken;

            if (jsonObject.TryGetValue(nameof(ComponentName), StringComparison.OrdinalIgnoreCase, out jsonToken))
                ComponentName = (string)jsonToken;

            if (jsonObject.TryGetValue(nameof(ComponentUser), StringComparison.OrdinalIgnoreCase, out jsonToken))
                ComponentUser = (string)jsonToken;

            if (jsonObject.TryGetValue(nameof(ComponentUserPassword), StringComparison.OrdinalIgnoreCase, out jsonToken))
                ComponentUserPassword = (string)jsonToken;

            if (jsonObject.TryGetValue(nameof(ComponentUserLanguage), StringComparison.OrdinalIgnoreCase, out jsonToken))
                ComponentUserLanguage = (string)jsonToken;

            if (jsonObject.TryGetValue(nameof(ComponentType), StringComparison.OrdinalIgnoreCase, out jsonToken))
                ComponentType = (string)jsonToken;

            if (jsonObject.TryGetValue(nameof(ComponentSubType), StringComparison.OrdinalIgnoreCase, out jsonToken))
                ComponentSubType = (string)jsonToken;

            // TelegramType is taken from the payload. A subclass built from JSON therefore carries
            // whatever type name the sender wrote, not its own class name.
            if (jsonObject.TryGetValue(nameof(TelegramType), StringComparison.OrdinalIgnoreCase, out jsonToken))
                TelegramType = (string)jsonToken;
        }

        /// <summary>
        /// The name match ignores case, so "text" parses to a member named Text. Null throws
        /// ArgumentNullException. Empty or unknown names, or a non-enum T, throw ArgumentException.
        /// Numeric strings parse even without a matching member.
        /// </summary>
        internal T ParseEnum<T>(string value)
        {
            return (T)Enum.Parse(typeof(T), value, true);
        }
    }
}
