/*
 * Builds connection settings for the app, replacing a missing client id with a fresh
 * "UI_"-prefixed GUID and a missing server or negative port with the ConnectionSettings defaults,
 * and delegates reading stored settings to ConnectionSettingsApp.
 */
using System;
using eaSie.Models.SettingModels;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;

namespace eaSie.Services
{
    /// <inheritdoc />
    public class ConnectionSettingsFactory : IConnectionSettingsFactory
    {
        public IConnectionSettings CreateConnectionSettings(string clientId, string server, int port)
        {

            if(String.IsNullOrEmpty(clientId))
            {
                clientId = $"UI_{Guid.NewGuid()}";
            }

            if(String.IsNullOrEmpty(server))
            {
                server = ConnectionSettings.DefaultServerAddress;
            }

            // Only negative ports are replaced; a port of 0 passes through unchanged.
            if( port < 0 )
            {
                port = ConnectionSettings.DefaultHttpsPort;
            }
            
            return new ConnectionSettingsApp(clientId, server, port);
        }

        public IConnectionSettings ReadConnectionSettings() => ConnectionSettingsApp.ReadSettings();
    }
}
