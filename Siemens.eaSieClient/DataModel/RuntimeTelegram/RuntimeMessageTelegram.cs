/*
 * Builds the answer telegram that an adapter returns for a request, and rebuilds one from received
 * JSON. A fixed slot layout carries an attached document and an answer quality: index 1 file name,
 * 2 file ending name, 3 Base64 file content, 4 quality as integer text, with index 0 left empty.
 * The settings-based constructors fill that layout, the file variant through Initialize. The
 * JObject constructor reads each property case-insensitively, deserializes Slots and then calls
 * CreateDocumentProperty to turn the slots back into a DocumentRepresentation. ToJSonString is the
 * outbound path through Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Siemens.eaSieClient.DataModel.DataStructures;
using Siemens.eaSieClient.Exceptions;

namespace Siemens.eaSieClient.DataModel.RuntimeTelegram
{
    /// <summary>
    /// Needed to interact with eaSie-core infrastructure.
    /// You can use <see cref="Siemens.Welrator.eaSie.Core.Contracts.IInfrastructClient">IInfrastructClient</see> to send telegrams to eaSie-core infrastructure.
    /// </summary>

    public class RuntimeMessageTelegram : BaseTelegram, IComparable<RuntimeMessageTelegram>, IJsonSerializable
    {
        /// <summary>
        /// Taken from a fresh Guid at construction, so it never depends on content; two telegrams
        /// with identical fields almost surely hash differently.
        /// </summary>
        private readonly int _hashCode;

        private const int DefaultAnswerQualityValue = 50;

        /// <summary>
        /// Inclusive bounds checked by the AnswerQuality setter.
        /// </summary>
        private const int MinimumAnswerQuality = 0;

        private const int MaximumAnswerQuality = 100;

        /// <summary>
        /// Slot positions shared by Initialize, which writes them, and CreateDocumentProperty,
        /// which reads them back.
        /// </summary>
        private static readonly int SlotIndexFilename = 1;

        private static readonly int SlotIndexFileEnding = 2;

        private static readonly int SlotIndexRawFileContent = 3;

        private static readonly int SlotIndexAnswerQuality = 4;

        /// <summary>
        /// Used to match answers (messages) to questions (requests)
        /// </summary>
        public Guid RequestID { get; set; }

        /// <summary>
        /// Text to show in Ui client
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Text to produce as speech by Ui client
        /// </summary>
        public string Speech { get; set; }

        /// <summary>
        /// Answer Quality to display, default is 50, only applicable when Slots count >= 5
        /// </summary>
        public int AnswerQuality
        {
            get
            {
                // Slot text is parsed with the invariant culture, so "75" gives 75, while empty or
                // non-numeric text in slot 4 makes int.Parse throw FormatException.
                return Slots != null && Slots.Count >= SlotIndexAnswerQuality + 1 ? int.Parse(Slots[SlotIndexAnswerQuality].Value, CultureInfo.InvariantCulture) : DefaultAnswerQualityValue;
            }

            set
            {
                // Ignores bad input without an error: setting 120 keeps the old value, and setting
                // 80 on a telegram built through Initialize, which has at most four slots, changes
                // nothing.
                if (value >= MinimumAnswerQuality && value <= MaximumAnswerQuality && Slots != null && Slots.Count >= SlotIndexAnswerQuality + 1)
                {
                    Slots[SlotIndexAnswerQuality].Value = value.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// ActionButtons provide additional yes/no options or URLs to the client (Mobile Runtime in Siri and Alexa, Comos Talk)
        /// </summary>
        [JsonProperty("ActionButtons")]
        public ICollection<RuntimeMessageActionButton> ActionButtons { get; set; }

        /// <summary>
        /// Message content of all connected clients.
        /// </summary>
        [JsonProperty("MessageContent")]
        public ICollection<RuntimeMessageContent> MessageContent { get; set; }

        /// <summary>
        /// Slot properties provide additional attributes to the client or to another Adapter and are filled by eaSie-core after interpretation by the Exchange Adapter.
        /// Example: String properties like maintenance events
        /// </summary>
        [JsonProperty("Slots")]
        public IList<RuntimeMessageSlot> Slots { get; set; }

        /// <summary>
        /// Additional descriptive document representation
        /// It is deprecated to use Slot properties for it.
        /// </summary>
        public IFile Document { get; set; }

        /// <summary>
        /// Submits a new message telegram which doesnt contain additional file information.
        /// </summary>
        /// <param name="settings">Adapter settings</param>
        /// <param name="requestId">TelegramID of initial request to identify the request which should be answered.</param>
        public RuntimeMessageTelegram(IAdapterSettings settings, System.Guid requestId)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            TimeStamp = DateTime.UtcNow;
            ClientName = settings.ClientName;
            ComponentName = settings.eaSieComponentName;
            ComponentUser = settings.eaSieComponentUser;
            ComponentType = settings.eaSieComponentTyp;
            ComponentSubType = settings.eaSieComponentSubTyp;
            TelegramType = nameof(RuntimeMessageTelegram);
            RequestID = requestId;
            Text = string.Empty;
            Speech = string.Empty;
            Version = settings.Version;
            this._hashCode = System.Guid.NewGuid().GetHashCode();
            // Pre-sizes the five-slot layout so AnswerQuality can be read and set at once: slots 0
            // to 3 empty (no document), slot 4 holding "50".
            this.Slots = new List<RuntimeMessageSlot>
            {
                new RuntimeMessageSlot { Value = string.Empty },
                new RuntimeMessageSlot { Value = string.Empty },
                new RuntimeMessageSlot { Value = string.Empty },
                new RuntimeMessageSlot { Value = string.Empty },
                new RuntimeMessageSlot { Value = DefaultAnswerQualityValue.ToString(CultureInfo.InvariantCulture) }
            };
        }

        /// <summary>
        /// Submits a message telegram containing additional document properties.
        /// </summary>
        /// <param name="settings">Adapter settings</param>
        /// <param name="requestId">TelegramID of initial request to identify the request which should be answered.</param>
        /// <param name="componentUser">Component user allows functional user impersonation</param>
        public RuntimeMessageTelegram(IAdapterSettings settings, System.Guid requestId, string componentUser)
        {
            // ComponentUser must be non-blank here, and Slots starts empty, so AnswerQuality reads
            // 50 and cannot be set.
            this.Initialize(settings, requestId, componentUser);
            this._hashCode = System.Guid.NewGuid().GetHashCode();
        }

        /// <summary>
        /// Attaches the file as four slots; Document itself stays unset on this path and is rebuilt
        /// from the slots only by the JObject constructor.
        /// </summary>
        public RuntimeMessageTelegram(IAdapterSettings settings, System.Guid requestId, string componentUser, IFile file)
        {
            this.Initialize(settings, requestId, componentUser, file);
            this._hashCode = System.Guid.NewGuid().GetHashCode();
        }

        /// <summary>
        /// A missing key leaves its property unset. Any deserialization failure of ActionButtons,
        /// MessageContent or Slots is rethrown as EaSieClientTelegramErrorExeptions with the whole
        /// JSON appended.
        /// </summary>
        internal RuntimeMessageTelegram(JObject jsonObject)
            : base(jsonObject)
        {
            if (jsonObject.TryGetValue("RequestID", StringComparison.OrdinalIgnoreCase, out var result))
            {
                RequestID = (System.Guid)result;
            }

            if (jsonObject.TryGetValue("Text", StringComparison.OrdinalIgnoreCase, out result))
            {
                Text = (string)result;
            }

            if (jsonObject.TryGetValue("Speech", StringComparison.OrdinalIgnoreCase, out result))
            {
                Speech = (string)result;
            }

            if (jsonObject.TryGetValue("ActionButtons", StringComparison.OrdinalIgnoreCase, out result))
            {
                try
                {
                    ActionButtons = JsonConvert.DeserializeObject<List<RuntimeMessageActionButton>>(result.ToString());
                }
                catch
                {
                    throw new EaSieClientTelegramErrorExeptions("Deserialize RuntimeMessageTelegram failed." + jsonObject?.ToString());
                }
            }

            this.UpdateMessageContent(jsonObject);

            if (jsonObject.TryGetValue("Slots", StringComparison.OrdinalIgnoreCase, out result))
            {
                try
                {
                    Slots = JsonConvert.DeserializeObject<List<RuntimeMessageSlot>>(result.ToString());
                }
                catch
                {
                    throw new EaSieClientTelegramErrorExeptions("Deserialize RuntimeMessageTelegram failed." + jsonObject?.ToString());
                }
            }

            // Must run after Slots is read, because the document is derived only from slots 1 to
            // 3; JSON without a Slots key leaves Document null.
            CreateDocumentProperty();
        }

        /// <summary>
        /// Updates MessageContent from the JSon string
        /// Nested collection property MessageContent with nested collection RuntimeMessageActionButton needs special treatment here
        /// </summary>
        private void UpdateMessageContent(JObject jsonObject)
        {
            // An absent key leaves MessageContent null; a present key that is not an array yields
            // an empty list.
            if (!jsonObject.TryGetValue("MessageContent", StringComparison.OrdinalIgnoreCase, out var result))
            {
                return;
            }

            this.MessageContent = new List<RuntimeMessageContent>();

            try
            {
                string jsonMessageContent = result.ToString();
                if (!jsonMessageContent.StartsWith("[", StringComparison.OrdinalIgnoreCase))
                {
                    return; // MessageContent is not a JSON array
                }

                // Each element must be an object with ActionButtons, LanguageId, Speech and Text;
                // a missing key makes GetValue return null, and the resulting exception, like a
                // failed cast of a non-object element, is rethrown by the catch below.
                foreach (JObject messageContent in JsonConvert.DeserializeObject<JArray>(jsonMessageContent))
                {
                    RuntimeMessageContent item = new RuntimeMessageContent(
                        messageContent.GetValue("ActionButtons", StringComparison.OrdinalIgnoreCase).ToObject<IEnumerable<RuntimeMessageActionButton>>())
                    {
                        LanguageId = messageContent.GetValue("LanguageId", StringComparison.OrdinalIgnoreCase).ToString(),
                        Speech = messageContent.GetValue("Speech", StringComparison.OrdinalIgnoreCase).ToString(),
                        Text = messageContent.GetValue("Text", StringComparison.OrdinalIgnoreCase).ToString()
                    };
                    this.MessageContent.Add(item);
                }
            }
            catch
            {
                throw new EaSieClientTelegramErrorExeptions("Deserialize RuntimeMessageTelegram failed." + jsonObject?.ToString());
            }
        }

        /// <summary>
        /// Example: slots "", "wire1", "PDF", a Base64 string and "50" give Filename "wire1",
        /// FileEnding PDF (so FilenameWithEnding becomes "wire1.PDF") and the decoded bytes. Blank
        /// slots are skipped and keep the DocumentRepresentation defaults.
        /// </summary>
        private void CreateDocumentProperty()
        {
            // Create document instance from existing Slots
            if (this.Slots == null || Slots.Count <= 0)
            {
                return;
            }

            this.Document = new DocumentRepresentation();
            try
            {
                // With only one to three slots the indexer throws ArgumentOutOfRangeException,
                // which is an ArgumentException, so the catch below resets the document.
                if (this.Slots[RuntimeMessageTelegram.SlotIndexFilename] != null && !string.IsNullOrWhiteSpace(this.Slots[RuntimeMessageTelegram.SlotIndexFilename].Value))
                {
                    this.Document.Filename = this.Slots[RuntimeMessageTelegram.SlotIndexFilename].Value;
                }

                if (this.Slots[RuntimeMessageTelegram.SlotIndexFileEnding] != null && !string.IsNullOrWhiteSpace(this.Slots[RuntimeMessageTelegram.SlotIndexFileEnding].Value))
                {
                    // Enum.Parse is case-sensitive here: "PDF" as written by Initialize parses,
                    // while "pdf" throws ArgumentException and falls into the reset.
                    this.Document.FileEnding = (EaSieSupportedFileFormats)Enum.Parse(typeof(EaSieSupportedFileFormats), this.Slots[RuntimeMessageTelegram.SlotIndexFileEnding].Value);
                }

                if (this.Slots[RuntimeMessageTelegram.SlotIndexRawFileContent] != null && !string.IsNullOrWhiteSpace(this.Slots[RuntimeMessageTelegram.SlotIndexRawFileContent].Value))
                {
                    // Invalid Base64 throws FormatException, which also leads to the reset.
                    this.Document.RawFileData = Convert.FromBase64String(this.Slots[RuntimeMessageTelegram.SlotIndexRawFileContent].Value);
                }
            }
            catch (Exception e) when (e is ArgumentNullException || e is OverflowException || e is FormatException || e is ArgumentException)
            {
                this.Document.FileEnding = EaSieSupportedFileFormats.INVALIDFILEFORMAT;
                this.Document.Filename = string.Empty;
                this.Document.RawFileData = new byte[0];
            }
        }

        private void Initialize(IAdapterSettings settings, System.Guid requestId, string componentUser, IFile file = null)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            if (string.IsNullOrWhiteSpace(componentUser))
            {
                throw new EaSieClientDataExeptions($"String is Empty Exception: {nameof(componentUser)}");
            }

            TimeStamp = DateTime.UtcNow;
            ClientName = settings.ClientName;
            ComponentName = settings.eaSieComponentName;
            ComponentUser = componentUser;
            ComponentType = settings.eaSieComponentTyp;
            ComponentSubType = settings.eaSieComponentSubTyp;
            TelegramType = nameof(RuntimeMessageTelegram);
            Version = settings.Version;
            RequestID = requestId;
            Text = string.Empty;
            Speech = string.Empty;
            // Unlike the settings-only constructor's five slots, this list never gets an
            // answer-quality slot.
            this.Slots = new List<RuntimeMessageSlot>();

            // Send attachment
            if (file == null)
            {
                return;
            }

            // Order must match SlotIndexFilename, SlotIndexFileEnding and SlotIndexRawFileContent,
            // with index 0 as a placeholder, so CreateDocumentProperty can read the attachment
            // back.
            this.Slots.Add(new RuntimeMessageSlot());
            this.Slots.Add(new RuntimeMessageSlot { Value = file.Filename });
            this.Slots.Add(new RuntimeMessageSlot { Value = file.FileEnding.ToString() });
            try
            {
                // A null RawFileData makes Convert throw ArgumentNullException; an empty slot is
                // added instead so the count stays at four.
                this.Slots.Add(new RuntimeMessageSlot { Value = Convert.ToBase64String(file.RawFileData) });
            }
            catch (Exception e) when (e is ArgumentNullException || e is ArgumentException || e is FormatException)
            {
                // Error while converting raw file data
                this.Slots.Add(new RuntimeMessageSlot { Value = string.Empty });
            }
        }

        public override int GetHashCode()
        {
            return this._hashCode;
        }

        /// <summary>
        /// Uses Json.NET default settings; the JsonProperty attributes fix the names of
        /// ActionButtons, MessageContent and Slots.
        /// </summary>
        public string ToJSonString()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Always 0, so any comparison-based sort treats every pair of telegrams as equal.
        /// </summary>
        public int CompareTo(RuntimeMessageTelegram other)
        {
            return 0;
        }
    }
}
