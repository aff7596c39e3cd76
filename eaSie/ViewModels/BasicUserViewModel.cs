using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;

namespace eaSie.ViewModels
{
    /// <summary>
    /// Basic <see cref="BaseViewModel"/> that provides username and password.
    /// </summary>
    /// <seealso cref="BaseViewModel" />
    public abstract class BasicUserViewModel : BaseViewModel
    {
        /// <summary>
        /// Gets or sets the Username.
        /// </summary>
        /// <value>
        /// The name of the user.
        /// </value>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets the Password.
        /// </summary>
        /// <value>
        /// The password.
        /// </value>
        public string Password { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BasicUserViewModel" /> class.
        /// </summary>
        /// <param name="userSettings">The user settings.</param>
        protected BasicUserViewModel(IUserSettings userSettings)
        {
            // A null settings object leaves User and Password null instead of throwing, so derived
            // view models must cope with missing credentials.
            if (userSettings != null)
            {
                // Values are copied once here; later changes to the settings do not update these
                // properties.
                this.User = userSettings.Name;
                this.Password = userSettings.Password;
            }
        }
    }
}
