using System;
using Siemens.eaSieClient.Common;
using Siemens.eaSieClient.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Siemens.eaSieClient.DataModel.RuntimeTelegram
{
    /// <summary>
    /// The object to encapsulate a FIIS status message.
    /// </summary>
    public class RuntimeCommandTelegram : BaseTelegram, IJsonSerializable
    {
        /// <summary>
        /// Alternate JSON key for Content. If both keys are present, Action wins because it is read
        /// last.
        /// </summary>
        private const string ActionProperty = "Action";

        /// <summary>
        /// The optional UUID reference to the original request from the eaSie hub service.
        /// May be needed for administrative callbacks to the eaSie hub.
        /// </summary>
        public Guid RequestID { get; set; }

        /// <summary>
        /// The content of the message. May contain an action token or the message, Logging parameter is set below
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// True: Logging enabled / False: Logging disabled
        /// </summary>
        public bool Logging { get; set; }

        /// <summary>
        /// Header fields are copied from the settings once, at construction. Later changes to the
        /// settings do not reach this telegram.
        /// </summary>
        public RuntimeCommandTelegram(IAdapterSettings _settings, Guid _requestID, string _content, bool _logging)
        {
            if (_settings == null)
                throw new ArgumentNullException(nameof(_settings));
            // Null content gives ArgumentNullException. Empty or whitespace content gives the
            // library's data exception instead.
            if (_content == null)
                throw new ArgumentNullException(nameof(_content));
            if (string.IsNullOrWhiteSpace(_content))
                throw new EaSieClientDataExeptions("String is Empty Exception: " + nameof(_content));

 
            // _setting is needed for API backward compatibility to eaSie 6.0.0 and 6.1.0
            TimeStamp = DateTime.UtcNow;
            ClientName = _settings.ClientName;
            ComponentName = _settings.eaSieComponentName;
            ComponentUser = _settings.eaSieComponentUser;

            // this parameter is not longer used by the serve in the authentication/authorization
            ComponentUserPassword = _settings.ComponentUserPasswordHash;
            ComponentType = _settings.eaSieComponentTyp;
            ComponentSubType = _settings.eaSieComponentSubTyp;
            TelegramType = nameof(RuntimeCommandTelegram);

            // language code (format: [Lowercase_Uppercase]) e.g. [en_US]
            ComponentUserLanguage = _settings.eaSieUserLanguage;

            Version = _settings.Version;
            RequestID = _requestID;
            
            Content = _content;
            Logging = _logging;
        }

        /// <summary>
        /// Unlike the other overload, null content raises the data exception here rather than
        /// ArgumentNullException. ComponentUserPassword is also left unset.
        /// </summary>
        public RuntimeCommandTelegram(IAdapterSettings _settings, Guid _requestID, string _content, bool _logging, string _componentUser)
        {
            if (_settings == null)
                throw new ArgumentNullException(nameof(_settings));

            if (string.IsNullOrWhiteSpace(_content))
                throw new EaSieClientDataExeptions("String is Empty Exception: " + nameof(_content));

            if(string.IsNullOrWhiteSpace(_componentUser))
                throw new EaSieClientDataExeptions("String is Empty Exception: " + nameof(_componentUser));


            // _setting is needed for API backward compatibility to eaSie 6.0.0 and 6.1.0
            TimeStamp = DateTime.UtcNow;
            ClientName = _settings.ClientName;
            ComponentName = _settings.eaSieComponentName;
            ComponentUser = _componentUser;
            ComponentType = _settings.eaSieComponentTyp;
            ComponentSubType = _settings.eaSieComponentSubTyp;
            TelegramType = nameof(RuntimeCommandTelegram);

            // language code (format: [Lowercase_Uppercase]) e.g. [en_US]
            ComponentUserLanguage = _settings.eaSieUserLanguage;

            Version = _settings.Version;
            RequestID = _requestID;

            Content = _content;
            Logging = _logging;
        }

        /// <summary>
        /// Initializes a data transfer object from a Json string.
        /// </summary>
        /// <param name="jsonObject">The Json string to construct a data transfer object from.</param>
        internal RuntimeCommandTelegram(JObject jsonObject) : base(jsonObject)
        {
            // The base constructor has already thrown on a null jsonObject. A missing RequestID
            // leaves Guid.Empty, and a non-GUID value makes the cast throw.
            if (jsonObject.TryGetValue(nameof(RequestID), StringComparison.OrdinalIgnoreCase, out var jsonToken))
                RequestID = (Guid)jsonToken;

            if (jsonObject.TryGetValue(nameof(Content), StringComparison.OrdinalIgnoreCase, out jsonToken))
                Content = (string)jsonToken;

            if (jsonObject.TryGetValue(ActionProperty, StringComparison.OrdinalIgnoreCase, out jsonToken))
                Content = (string)jsonToken;

            // A missing key leaves Logging false.
            if (jsonObject.TryGetValue(nameof(Logging), StringComparison.OrdinalIgnoreCase, out jsonToken))
                Logging = jsonToken.ToObject<bool>();
        }

        /// <summary>
        /// Writes every public property under its own name, including the header fields, so Content
        /// is always written as Content and never as Action.
        /// </summary>
        public string ToJSonString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
