namespace eaSie
{
    /// <summary>
    ///    Please only add resource keys that are really used inside an UI-oriented project, like eaSie. During moves of UI code to the shared
    ///    eaSieClient there will be located resource keys. After such a move is completed, for each such key we should verify on occurrences
    ///    in the client code, and if absent, postpone or drop on the heap :).
    /// </summary>

    public static class ResourceKeys
    {
        #region Converter

        /// <summary>
        ///     Takes the name of an application color resource and converts it to the RGB value of the resource color.
        /// </summary>
        public static readonly string ResourceToColorConverter = "resourceKeyToColorConverter";

        /// <summary>
        ///     Takes the name of an application color resource and converts it to a brush of this resource color.
        /// </summary>
        public static readonly string ResourceToBrushConverter = "resourceKeyToBrushonverter";

        #endregion

        #region Color

        /// <summary>
        ///     General color of the secondary background
        /// </summary>
        public static readonly string PanelBackgroundColor = "PanelBackgroundColor";

        /// <summary>
        ///     The text color of the navigation bar
        /// </summary>
        public static readonly string AppBarTextColorName = "AppBarTextColorName";

        /// <summary>
        ///  Default button color
        /// </summary>
        public static readonly string DefaultButtonBackground = "DefaultButtonBackground";
        /// <summary>
        ///     Color of the user chat messages
        /// </summary>
        public static readonly string ChatUserMessageTextColor = "ChatUserMessageTextColor";

        /// <summary>
        ///     Color of the navigation bar
        /// </summary>
        public static readonly string NavigationBarBackgroundColor = "NavigationBarBackgroundColor";

        /// <summary>
        ///     Color of the navigation bar when the app cannot connect to the main core
        /// </summary>
        public static readonly string NavigationBarBackgroundColorDisconnectedState = "NavigationBarBackgroundColorDisconnectedState";

        /// <summary>
        ///     Color of buttons in it's disabled stated
        /// </summary>
        public static readonly string ButtonDisabledBackgroundColor = "ButtonDisabledBackgroundColor";

        /// <summary>
        ///     Style of a button when the user is hovering it
        /// </summary>
        public static readonly string MouseOverButtonStyle = "MouseOverButtonStyle";

        /// <summary>
        ///     Background color of a chat message from the bot
        /// </summary>
        public static readonly string BotMessageBackgroundColor = "BotMessageBackgroundColor";

        /// <summary>
        ///     The default color of a label inside the applications
        /// </summary>
        public static readonly string DefaultLabelTextColor = "LabelGeneralTextColor";

        /// <summary>
        ///     Color of the text of chat messages from the bot
        /// </summary>
        public static readonly string BotMessageTextColor = "BotMessageTextColor";

        /// <summary>
        ///     Border color of messages from the bot which represent system or service messages
        /// </summary>
        public static readonly string NotificationMessageBorderColor = "NotificationMessageBorderColor";

        /// <summary>
        ///     Border color of documents from the bot in the chat panel
        /// </summary>
        public static readonly string DocumentMessageBorderColor = "DocumentMessageBorderColor";

        /// <summary>
        ///     Color of the text of chat messages from the user
        /// </summary>
        public static readonly string UserMessageTextColor = "UserMessageTextColor";

        #region ChatButton

        /// <summary>
        ///     Name of the background color of a chat button in its natural state
        /// </summary>
        public static readonly string ChatButtonDefaultBackgroundColor = "DefaultButtonBackground";

        /// <summary>
        ///     Name of background color of the chat button when the speech listening is active
        /// </summary>
        public static readonly string RecordingIsActiveBackgroundColor = "AttentionStateChatButtonBackgroundColor";

        #region ChatInputBar
        /// <summary>
        ///     Name of background color of the chat button in chat input bar
        /// </summary>
        public static readonly string BackgroundChatInputBar = "PageBackgroundColor";

        #endregion // ChatInputBar

        #endregion // ChatButton

        #endregion // Color

        #region Font

        /// <summary>
        ///     Default font
        /// </summary>
        public static readonly string FontFamilyDefault = "NormalFont";

        /// <summary>
        ///     Bold font
        /// </summary>
        public static readonly string FontFamilyBold = "BoldFont";

        /// <summary>
        ///     Header font
        /// </summary>
        public static readonly string FontFamilyHeader = "HeaderFont";
        #endregion // Font
    }
}
