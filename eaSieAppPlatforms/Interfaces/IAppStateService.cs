/*
 * Exposes the stored message count and saves the user's settings, also on logout.
 */
using System.Threading.Tasks;

namespace eaSieAppPlatforms.Interfaces
{
    public interface IAppStateService
    {
        int MessageCount { get; }

        Task<bool> SaveUser(IUserSettings userSettings, bool isLogout);
    }
}
