/*
 * Connection settings kept as entries of the SettingsBase dictionary, with typed properties
 * reading and writing the keys "ClientId", "ServerAddress" and "Port". Values live only in the
 * dictionary, so typed access and key access see the same data. Port falls back to 443 whenever
 * its entry is missing or unparsable. Serialization writes ServerAddress and Port before the
 * dictionary's own data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using eaSieAppPlatforms.Interfaces;

namespace eaSieAppPlatforms.Services
{
    [Serializable]
    public class ConnectionSettings : SettingsBase, IConnectionSettings, IDictionary<string, object>
    {
        public static readonly int DefaultHttpsPort = 443;
        public static readonly string DefaultServerAddress = string.Empty;

        public static readonly string ClientIdProp = "ClientId";
        public static readonly string BrokerAddressProp = "ServerAddress";
        public static readonly string PortProp = "Port";

        private const string DefaultClientId = "AddId";

        /// <summary>
        /// The base constructor has already stored Version; ServerAddress is not set, so it reads
        /// null.
        /// </summary>
        public ConnectionSettings()
        {
            Port = DefaultHttpsPort;
            ClientId = DefaultClientId;
        }

        public ConnectionSettings(string clientId, string server, int port)
        {
            ClientId = clientId;
            ServerAddress = server;
            Port = port;
        }

        protected ConnectionSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string ClientId
        {
            // The "as string" cast gives null both for a missing key and for a non-string value.
            get => this[ClientIdProp] as string;
            set => this[ClientIdProp] = value;
        }

        public string ServerAddress
        {
            get => this[BrokerAddressProp] as string;
            set => this[BrokerAddressProp] = value;
        }

        public int Port
        {
            // Parses via ToString, so a stored int 8883 or string "8883" gives 8883, while a
            // missing entry or "abc" gives 443.
            get => int.TryParse(this[PortProp]?.ToString(), out int port) ? port : DefaultHttpsPort;
            set => this[PortProp] = value;
        }

        /// <summary>
        /// Routes IDictionary access to SettingsBase's indexer, so a missing key reads null instead
        /// of throwing KeyNotFoundException.
        /// </summary>
        object IDictionary<string, object>.this[string key]
        {
            get => this[key];
            set => this[key] = value;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info?.AddValue("ServerAddress", ServerAddress);
            info?.AddValue("Port", this.Port);

            base.GetObjectData(info, context);
        }
    }
}
