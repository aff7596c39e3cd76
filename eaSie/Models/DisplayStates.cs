using eaSie.Interfaces;
using eaSie.ViewModels;

namespace eaSie.Models
{
    /// <summary>
    /// View state for the navigation bar: its background colour as hex, the matching resource key,
    /// the symbol image and the connection flag. The two Switch methods always set all four
    /// together.
    /// </summary>
    public class DisplayStates : BaseViewModel
    {
        #region member

        private const string DefaultSymbol = "antenna.png";
        private const string ErrorStateSymbol = "antenna_crossed.png";

        private string _navigationBackgroundColorHex;
        private string _navigationBackgroundResourceName;
        private string _imageSourcePath;
        private readonly string DefaultColorHex = "#F3F3F0";
        private readonly string ErrorColorHex = "#D72339";

        /// <summary>
        /// Starts true so it agrees with the default state before any Switch method runs.
        /// </summary>
        private bool _isChatbotConnected = true;
        /// <summary>
        /// Used until something assigns a value derived from the screen resolution.
        /// </summary>
        private int _chatCharsPerLine = 50;

        #endregion member

        #region properties

        /// <summary>
        /// With this constructor the display properties stay null until SwitchStateToDefault or
        /// SwitchStateToError is called.
        /// </summary>
        public DisplayStates() { }

        public DisplayStates(IApplicationResources appResources) : this()
        {
            // A null appResources short-circuits the whole chain, so the field becomes null
            // instead of keeping its initializer.
            DefaultColorHex = appResources?.GetColorResource(ResourceKeys.NavigationBarBackgroundColor)
                                          .ToHex();
            
            ErrorColorHex = appResources?.GetColorResource(ResourceKeys.NavigationBarBackgroundColorDisconnectedState)
                                         .ToHex();

            // This must run after both colours are resolved, or the initial state would publish
            // the initializer values.
            SwitchStateToDefault();
        }

        /// <summary>
        ///     Hexadecimal string value of the color that reflects the AppState.
        /// </summary>
        public string NavigationBackgroundColorHex
        {
            get => _navigationBackgroundColorHex;
            private set => SetProperty(ref _navigationBackgroundColorHex, value);
        }

        /// <summary>
        ///     The resource name of the color in the resource dictionary that reflects the AppState.
        /// </summary>
        public string NavigationBackgroundResourceName
        {
            get => _navigationBackgroundResourceName;
            private set => SetProperty(ref _navigationBackgroundResourceName, value);
        }

        /// <summary>
        ///     Image path of the image source depending on the state.
        /// </summary>
        public string ImageSourcePath
        {
            get => _imageSourcePath;
            private set => SetProperty(ref _imageSourcePath, value);
        }

        /// <summary>
        ///     Value, if the chatbot is connected to the server or not.
        /// </summary>
        public bool IsChatbotConnected
        {
            get => _isChatbotConnected;
            set => SetProperty(ref _isChatbotConnected, value);
        }

        /// <summary>
        ///     Value that represents the number of characters a line in the chat can occupy depending on the screen resolution.
        /// </summary>
        public int ChatCharactersPerLine
        {
            get => _chatCharsPerLine;
            set => SetProperty(ref _chatCharsPerLine, value);
        }
        #endregion properties

        #region methods
        /// <summary>
        ///     Switches the visual display state to the default one.
        /// </summary>
        public void SwitchStateToDefault()
        {
            IsChatbotConnected = true;
            NavigationBackgroundColorHex = DefaultColorHex;
            // This key must stay paired with DefaultColorHex, because that colour was read from
            // this same resource key.
            NavigationBackgroundResourceName = ResourceKeys.NavigationBarBackgroundColor;
            ImageSourcePath = DefaultSymbol;
        }

        /// <summary>
        ///     Switches the visual display state to the error state.
        /// </summary>
        public void SwitchStateToError()
        {
            IsChatbotConnected = false;
            NavigationBackgroundColorHex = ErrorColorHex;
            NavigationBackgroundResourceName = ResourceKeys.NavigationBarBackgroundColorDisconnectedState;
            ImageSourcePath = ErrorStateSymbol;
        }
        #endregion methods
    }    
}
