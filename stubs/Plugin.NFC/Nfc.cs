// Stand-in for Plugin.NFC: CrossNFC with the members eaSie calls, its tag and NDEF record types and NFCUtils.
// A tag reaches the app as on Android: the phone's NFC antenna (NfcAntenna.Hold, called by the launcher) hands it to
// the activity on top (foreground dispatch, OnNewIntent) or, while the app does not listen, to the activity whose
// intent filter takes the tag's MIME type (tag dispatch); its CrossNFC.OnNewIntent raises OnMessageReceived, or,
// while the app publishes, OnTagDiscovered; PublishMessage and ClearMessage write the tag and raise OnMessagePublished.
namespace Plugin.NFC
{
    using System;
    using System.Linq;
    using System.Text;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.StandIn;

    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

    public delegate void NdefMessagePublishedEventHandler(ITagInfo tagInfo);

    public delegate void TagDiscoveredEventHandler(ITagInfo tagInfo, bool format);

    public delegate void OnNfcStatusChangedEventHandler(bool isEnabled);

    public enum NFCNdefTypeFormat
    {
        Empty = 0,
        WellKnown = 1,
        Mime = 2,
        Uri = 3,
        External = 4,
        Unknown = 5,
        Unchanged = 6,
        Reserved = 7,
    }

    public class NFCNdefRecord
    {
        public NFCNdefTypeFormat TypeFormat { get; set; }

        public string MimeType { get; set; }

        public byte[] Payload { get; set; }

        /// <summary>The payload as text.</summary>
        public string Message => Payload == null ? null : Encoding.UTF8.GetString(Payload);
    }

    public interface ITagInfo
    {
        byte[] Identifier { get; }

        bool IsWritable { get; }

        bool IsSupported { get; }

        bool IsEmpty { get; }

        NFCNdefRecord[] Records { get; set; }
    }

    /// <summary>An NFC tag: its id, whether it can still be written, and its NDEF records.</summary>
    public class TagInfo : ITagInfo
    {
        public TagInfo(byte[] identifier, bool isNdef = true)
        {
            Identifier = identifier;
            IsSupported = isNdef;
        }

        public byte[] Identifier { get; }

        public bool IsWritable { get; set; } = true;

        public bool IsSupported { get; }

        public bool IsEmpty => Records == null || Records.Length == 0 || Records.All(record => record.TypeFormat == NFCNdefTypeFormat.Empty);

        public NFCNdefRecord[] Records { get; set; } = Array.Empty<NFCNdefRecord>();
    }

    public interface INFC
    {
        event NdefMessageReceivedEventHandler OnMessageReceived;

        event NdefMessagePublishedEventHandler OnMessagePublished;

        event TagDiscoveredEventHandler OnTagDiscovered;

        event OnNfcStatusChangedEventHandler OnNfcStatusChanged;

        event EventHandler OniOSReadingSessionCancelled;

        bool IsAvailable { get; }

        bool IsEnabled { get; }

        void StartListening();

        void StopListening();

        void StartPublishing(bool clearMessage = false);

        void StopPublishing();

        void PublishMessage(ITagInfo tagInfo, bool makeReadOnly = false);

        void ClearMessage(ITagInfo tagInfo);
    }

    public static class CrossNFC
    {
        private static readonly NfcImplementation Implementation = new NfcImplementation();

        public static bool IsSupported => true;

        public static INFC Current => Implementation;

        internal static NfcImplementation Nfc => Implementation;

        internal static Activity Activity { get; private set; }

        public static void Init(Activity activity) => Activity = activity;

        public static void OnResume()
        {
        }

        /// <summary>Takes the tag an NFC intent carries.</summary>
        public static void OnNewIntent(Intent intent)
        {
            if ((intent?.Action == NfcAntenna.ActionNdefDiscovered || intent?.Action == NfcAntenna.ActionTagDiscovered)
                && intent.GetParcelableExtra(NfcAntenna.ExtraTag) is NfcAntenna.Tag tag)
            {
                Implementation.Discovered(tag.Info);
            }
        }
    }

    internal sealed class NfcImplementation : INFC
    {
        private bool listening;
        private bool publishing;
        private bool clearing;

        public event NdefMessageReceivedEventHandler OnMessageReceived;

        public event NdefMessagePublishedEventHandler OnMessagePublished;

        public event TagDiscoveredEventHandler OnTagDiscovered;

        public event OnNfcStatusChangedEventHandler OnNfcStatusChanged;

        public event EventHandler OniOSReadingSessionCancelled;

        public bool IsAvailable => Phone.Features.Contains(PackageManager.FeatureNfc);

        public bool IsEnabled => IsAvailable && NfcAntenna.IsEnabled;

        /// <summary>Whether the app takes tags now: it listens or publishes.</summary>
        internal bool IsReading => listening || publishing;

        public void StartListening() => listening = true;

        public void StopListening() => listening = false;

        public void StartPublishing(bool clearMessage = false)
        {
            publishing = true;
            clearing = clearMessage;
        }

        public void StopPublishing() => publishing = false;

        public void PublishMessage(ITagInfo tagInfo, bool makeReadOnly = false) => Write(tagInfo, tagInfo.Records, makeReadOnly);

        public void ClearMessage(ITagInfo tagInfo) => Write(tagInfo, Array.Empty<NFCNdefRecord>(), false);

        internal void Discovered(ITagInfo tag)
        {
            if (publishing)
            {
                OnTagDiscovered?.Invoke(tag, clearing);
            }
            else
            {
                OnMessageReceived?.Invoke(tag);
            }
        }

        internal void StatusChanged(bool isEnabled) => OnNfcStatusChanged?.Invoke(isEnabled);

        private void Write(ITagInfo tagInfo, NFCNdefRecord[] records, bool makeReadOnly)
        {
            if (!publishing)
            {
                throw new InvalidOperationException("NFC publishing has not been started.");
            }

            if (!tagInfo.IsWritable)
            {
                throw new InvalidOperationException("The tag is read only.");
            }

            tagInfo.Records = records ?? Array.Empty<NFCNdefRecord>();
            if (makeReadOnly && tagInfo is TagInfo tag)
            {
                tag.IsWritable = false;
            }

            Phone.Print(tagInfo.IsEmpty ? "the NFC tag is cleared" : "the NFC tag holds: " + tagInfo.Records[0].Message + (makeReadOnly ? " (read only)" : string.Empty));
            OnMessagePublished?.Invoke(tagInfo);
        }
    }

    public static class NFCUtils
    {
        public static string ByteArrayToHexString(byte[] bytes, string separator = null) =>
            bytes == null ? string.Empty : string.Join(separator ?? string.Empty, bytes.Select(b => b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture)));

        public static byte[] EncodeToByteArray(string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);
    }

    /// <summary>
    /// Not part of Plugin.NFC: the phone's NFC antenna, which the launcher holds tags to. A held tag goes to the app
    /// as Android's foreground dispatch sends it (NDEF_DISCOVERED to the activity on top, which passes it to
    /// CrossNFC.OnNewIntent); without a running activity the plugin takes it at once. While the app does not listen,
    /// a tag with a record goes by Android's tag dispatch to the app's activity whose intent filter takes its MIME type.
    /// </summary>
    public static class NfcAntenna
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";
        private static bool isEnabled = true;

        /// <summary>The phone's NFC switch; turning it raises OnNfcStatusChanged.</summary>
        public static bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    CrossNFC.Nfc.StatusChanged(value);
                }
            }
        }

        /// <summary>
        /// Holds a tag to the phone: with <paramref name="text"/> it carries one record of
        /// <paramref name="mimeType"/> (default: the MIME type of the app's NDEF_DISCOVERED intent filter); with no
        /// text it is empty. Returns the tag, which shows what the app wrote to it once the phone is idle.
        /// </summary>
        public static TagInfo Hold(string text, string mimeType = null)
        {
            var identifier = new byte[7];
            Random.Shared.NextBytes(identifier);
            var tag = new TagInfo(identifier);
            if (!string.IsNullOrEmpty(text))
            {
                mimeType ??= AppNdefMimeType();
                tag.Records = new[] { new NFCNdefRecord { TypeFormat = NFCNdefTypeFormat.Mime, MimeType = mimeType, Payload = NFCUtils.EncodeToByteArray(text) } };
            }

            return Hold(tag);
        }

        /// <summary>Holds the tag (one held before, as the app left it) to the phone again.</summary>
        public static TagInfo Hold(TagInfo tag)
        {
            var mimeType = tag.IsEmpty ? null : tag.Records[0].MimeType;
            Phone.Print("an NFC tag is held to the phone" + (tag.IsEmpty ? " (empty)" : ": " + tag.Records[0].Message) + (tag.IsWritable ? string.Empty : " (read only)"));
            var intent = new Intent(tag.IsEmpty ? ActionTagDiscovered : ActionNdefDiscovered) { Type = mimeType };
            intent.PutExtra(ExtraTag, new Tag(tag));
            if (IsEnabled && CrossNFC.Nfc.IsReading)
            {
                if (CrossNFC.Activity != null && Phone.CurrentActivity != null)
                {
                    Phone.DispatchToForeground(intent);
                }
                else
                {
                    CrossNFC.Nfc.Discovered(tag);
                }
            }
            else if (!IsEnabled || tag.IsEmpty || !Phone.Dispatch(intent))
            {
                Phone.Print("nothing reads the NFC tag");
            }

            return tag;
        }

        private static string AppNdefMimeType() =>
            Phone.App?.GetTypes()
                .SelectMany(type => (IntentFilterAttribute[])Attribute.GetCustomAttributes(type, typeof(IntentFilterAttribute)))
                .FirstOrDefault(filter => filter.Actions.Contains(ActionNdefDiscovered) && filter.DataMimeType != null)?.DataMimeType
            ?? "text/plain";

        /// <summary>The tag as an NFC intent carries it.</summary>
        internal sealed class Tag : Java.Lang.Object
        {
            public Tag(TagInfo info)
            {
                Info = info;
            }

            public TagInfo Info { get; }
        }
    }
}
