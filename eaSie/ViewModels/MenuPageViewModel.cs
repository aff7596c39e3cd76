/*
 * Builds and maintains the flyout menu's item list. The constructor adds a fixed set of entries:
 * chat, settings, privacy, about, imprint and a logout action. It then adds or leaves out the NFC
 * and analysis entries, based on the current user settings resolved from the dependency service.
 * Afterwards it listens to change notifications from the settings view model. When the NFC or
 * analysis flag name arrives, it re-checks that flag and adds or removes the matching entry.
 * Because the collection is observable, bound menu views follow each change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using eaSie.Annotations;
using eaSie.Models;
using eaSie.Resources;
using eaSie.Views;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using selnoVik;
using Microsoft.Extensions.Logging;
using IConnectionService = eaSieAppPlatforms.Interfaces.IConnectionService;

namespace eaSie.ViewModels
{
    public class MenuPageViewModel : BaseViewModel
    {
        private readonly ILogger logger;
        /// <summary>
        /// Optional entries are appended at the end, so their order depends on when they were
        /// enabled. For example, disabling and then re-enabling NFC places it after Analysis.
        /// </summary>
        public ObservableCollection<HomeMenuItem> FlyoutPageItems { get; private set; }


        public MenuPageViewModel(SettingsViewModel settings, ILogger log)
        {
            // Neither `settings` nor `log` may be `null` here.
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            logger = log ?? throw new ArgumentNullException(nameof(log));
            // This subscription keeps the NFC and analysis entries in step with later settings
            // changes. It is never detached in this class, so the settings view model keeps a
            // reference to this object.
            settings.PropertyChanged += OnUserSettingsPropertyChanged;

            FlyoutPageItems = new ObservableCollection<HomeMenuItem>();

            InitMenuList();
        }

        private void OnUserSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            logger?.LogDebug("User Settings Property Changed : " + e.PropertyName);
            // Names are compared case-insensitively with the two constants.
            // SettingsViewModel.SettingsChanged raises exactly these names after copying the
            // flags.
            if (UserSettings.NfcEnabledString.Equals(e.PropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                AddOrRemoveNfcPage();
            }

            if (UserSettings.AnalysisViewEnabledString.Equals(e.PropertyName, StringComparison.InvariantCultureIgnoreCase))
            {
                AddOrRemoveAnalysisPage();
            }
        }

        private void InitMenuList()
        {
            FlyoutPageItems.Add(new HomeMenuItem
            {
                Id = MenuItemType.Chat,
                Title = AppResources.Chat,
                TargetType = typeof(ChatViewPage)
            });

            FlyoutPageItems.Add(new HomeMenuItem
            {
                Id = MenuItemType.Settings,
                Title = AppResources.Settings,
                TargetType = typeof(SettingsPage)
            });

            FlyoutPageItems.Add(new HomeMenuItem
            {
                Id = MenuItemType.Privacy,
                Title = AppResources.Privacy,
                TargetType = typeof(PrivacyPage)
            });

            FlyoutPageItems.Add(new HomeMenuItem
            {
                Id = MenuItemType.About,
                Title = AppResources.About,
                TargetType = typeof(ReadmePage)
            });

            FlyoutPageItems.Add(new HomeMenuItem
            {
                Id = MenuItemType.Imprint,
                Title = AppResources.Imprint,
                TargetType = typeof(ImprintPage)
            });

            // This entry carries an action instead of a page type. Logout runs on a thread-pool
            // task so the tap returns at once. Nothing happens when no connection service is
            // registered.
            FlyoutPageItems.Add(new HomeMenuItem
            {
                Id = MenuItemType.DirectAction,
                Title = AppResources.Logout,
                TargetAction = () =>
                {
                    var connectionService = Xamarin.Forms.DependencyService.Resolve<IConnectionService>();
                    if (connectionService != null)
                    {
                        Task.Run(async () => await connectionService.LogoutAsync());
                    }
                }
            });

            // Runs after the fixed entries, so on first build the optional ones come last.
            AddOrRemoveNfcPage();
            AddOrRemoveAnalysisPage();
        }

        private void AddOrRemoveNfcPage()
        {
            var eaSieSettings = Xamarin.Forms.DependencyService.Resolve<IEaSieSettings>();
            // When the current settings are null or not a UserSettings instance, the menu is left
            // unchanged.
            if (eaSieSettings.CurUserSettings is UserSettings user)
            {
                if (user.NfcEnabled)
                {
                    AddPage(MenuItemType.Nfc);
                }
                else
                {
                    RemovePage(MenuItemType.Nfc);
                }
            }
        }

        private void AddOrRemoveAnalysisPage()
        {
            var eaSieSettings = Xamarin.Forms.DependencyService.Resolve<IEaSieSettings>();
            if (eaSieSettings.CurUserSettings is UserSettings user)
            {
                if (user.AnalysisViewEnabled)
                {
                    AddPage(MenuItemType.Analysis);
                }
                else
                {
                    RemovePage(MenuItemType.Analysis);
                }
            }
        }

        /// <summary>
        /// Adding is idempotent: an existing entry with the same id ends the method, so repeated
        /// enable notifications create no duplicates. Only Nfc and Analysis have definitions here;
        /// any other id is ignored.
        /// </summary>
        private void AddPage(MenuItemType menuItemToAdd)
        {
            // Check if already exists
            foreach (var menuItem in FlyoutPageItems)
            {
                if (menuItem.Id == menuItemToAdd)
                    return;
            }

            HomeMenuItem newMenuItem;
            switch (menuItemToAdd)
            {
                case MenuItemType.Nfc:
                    newMenuItem = new HomeMenuItem
                    {
                        Id = MenuItemType.Nfc,
                        Title = AppResources.Nfc,
                        TargetType = typeof(NfcPage),
                    };
                    break;
                case MenuItemType.Analysis:
                    newMenuItem = new HomeMenuItem
                    {
                        Id = MenuItemType.Analysis,
                        Title = AppResources.Analysis,
                        TargetType = typeof(AnalysisPage),
                    };
                    break;
                default:
                    newMenuItem = null;
                    break;
            }

            if (newMenuItem != null)
            {
                FlyoutPageItems.Add(newMenuItem);
            }
        }

        /// <summary>
        /// Scans the whole list and removes the last entry with the given id. If no entry has that
        /// id, the list is unchanged.
        /// </summary>
        private void RemovePage(MenuItemType menuItemToRemove)
        {
            HomeMenuItem foundEntry = null;
            foreach (var menuItem in FlyoutPageItems)
            {
                if (menuItem.Id == menuItemToRemove)
                {
                    foundEntry = menuItem;
                }
            }

            if (foundEntry != null)
            {
                FlyoutPageItems.Remove(foundEntry);
            }
        }
    }
}
