/*
 * Exposes the stored message count and saves user settings. On logout with local caching off, it
 * first deletes the downloads and all messages, then passes the settings to the settings
 * repository.
 */
using System.Threading.Tasks;
using eaSieAppPlatforms.Interfaces;

namespace eaSie.Services
{
    public class AppStateService : IAppStateService
    {
        private readonly ISettingsRepository settingsRepo;
        private readonly IMessagesRepository messagesRepo;

        public AppStateService(ISettingsRepository settingsRepo, IMessagesRepository messagesRepo)
        {
            this.settingsRepo = settingsRepo;
            this.messagesRepo = messagesRepo;
        }

        public int MessageCount
        {
            get { return messagesRepo.CountMessages(); }
        }

        public Task<bool> SaveUser(IUserSettings userSettings, bool isLogout)
        {
            // All three conditions must hold. A logout with null settings or with local cache
            // enabled keeps the stored messages.
            if (isLogout && userSettings != null && !userSettings.LocalCacheEnabled)
            {
                messagesRepo.DeleteDownloads();
                messagesRepo.DeleteAllMessages();
            }
            settingsRepo?.AddOrUpdateUserSettings(userSettings);
            return Task.FromResult(true);
        }

    }
}
