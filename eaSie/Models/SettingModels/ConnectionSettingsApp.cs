/*
 * Connection settings backed by the plugin's key/value settings store. ReadSettings rebuilds them
 * only when the stored version marker equals "1" and a client id exists; otherwise it returns
 * null. Reads check the store first and fall back to the base class. Writes put non-null values in
 * the store and then pass every value to the base.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Microsoft.Extensions.Logging;

namespace eaSie.Models.SettingModels
{
    /// <summary>
    ///  Connection Settings are stored a key/value pair conatiner.
    ///  Reading of a values might fail.
    ///  Adding a new property is simple: you only have to declare a property, afterwards your good to go:
    ///  <code>
    ///   public string Description { get => (string) this[Description.PropName]; }
    /// </code>
    /// </summary>
    [Serializable]
    public class ConnectionSettingsApp : ConnectionSettings
    {
        private const string CurrVersion = "1";

        private static ISettings AppSettings => CrossSettings.Current;

        internal static IConnectionSettings ReadSettings()
        {
            var version = AppSettings.GetValueOrDefault(VersionProp, null);

            if (!string.IsNullOrEmpty(version))
            {
                var id = AppSettings.GetValueOrDefault(ClientIdProp, null);

                if (!string.IsNullOrEmpty(id) && CurrVersion == version)
                {
                    var server = AppSettings.GetValueOrDefault(BrokerAddressProp, DefaultServerAddress);
                    // The port is kept as a string. If it does not parse, for example "abc",
                    // DefaultHttpsPort is used instead.
                    var qport = AppSettings.GetValueOrDefault(PortProp, DefaultHttpsPort.ToString(CultureInfo.InvariantCulture));
                    if (!int.TryParse(qport, out int portNr))
                    {
                        portNr = DefaultHttpsPort;
                    }
                    return new ConnectionSettingsApp(id, server, portNr);
                }
            }

            return null;
        }

        public ConnectionSettingsApp(string clientId, string broker, int port)
        {
            // The version marker is written on every construction, so a later ReadSettings finds
            // it.
            AppSettings.AddOrUpdateValue(VersionProp, CurrVersion);
            ClientId = clientId;
            ServerAddress = broker;
            Port = port;
        }

        protected ConnectionSettingsApp(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        public override object ValueReadVirtual(string key)
        {
            var res = AppSettings.GetValueOrDefault(key, null);
            // Only when the store has no string for the key does the base class supply the value.
            return res ?? base.ValueReadVirtual(key);
        }

        public override void ValueSetVirtual(string key, object value)
        {
            // A null value leaves any earlier stored string in place, so later reads still return
            // it.
            if (value != null)
                AppSettings.AddOrUpdateValue(key, value.ToString());
            
            base.ValueSetVirtual(key, value);
        }
    }
}
