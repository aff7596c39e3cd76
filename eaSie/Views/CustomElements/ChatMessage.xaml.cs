/*
 * Shows one chat message and derives its look from the bound IMessage. Assigning MessageItem, by
 * binding or by the setter, reaches OnMessageItemChanged, which binds this view's TimeStamp to the
 * message's Timestamp and then runs SetMessageLayout to pick flow direction, alignments and colors
 * from whether the sender is the bot. A TimeStamp change flows through OnTimeStampPropertyChanged
 * into SetTimestamp, which stores the value and signals DisplayTimestamp so the shown text is
 * reformatted. The layout and color properties are plain fields that raise PropertyChanged, so the
 * view's own bindings pick up each new value.
 */
using eaSie.Resources;
using eaSie.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views.CustomElements
{
    #pragma warning disable CS0108
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatMessage : ContentView
    {
        /// <summary>
        /// The default DateTime.Now is read once, when this static field is initialized, so every
        /// instance without a bound value starts from that same moment rather than its own creation
        /// time; TwoWay lets the binding made in ApplyBinding write changes back to the message.
        /// </summary>
        public static readonly BindableProperty TimeStampProperty = BindableProperty.Create("TimeStamp", typeof(System.DateTime), typeof(ChatMessage), System.DateTime.Now, BindingMode.TwoWay, propertyChanged: OnTimeStampPropertyChanged);
        public System.DateTime TimeStamp
        {
            get => (System.DateTime)GetValue(TimeStampProperty);
            set => SetValue(TimeStampProperty, value);
        }

        public static readonly BindableProperty MessageItemProperty = BindableProperty.Create("MessageItem", typeof(eaSieAppPlatforms.Interfaces.IMessage), typeof(ChatMessage), null, propertyChanged: OnMessageItemChanged);
        public eaSieAppPlatforms.Interfaces.IMessage MessageItem
        {
            get => (eaSieAppPlatforms.Interfaces.IMessage)GetValue(MessageItemProperty);
            set
            {
                SetValue(MessageItemProperty, value);
                // A changed value also reaches OnMessageItemChanged through SetValue, so a direct
                // assignment lays out twice with identical results; this call still covers
                // assigning the same value again, where no change callback fires.
                SetMessageLayout();
            }
        }

        System.DateTime _displayTimestamp;
        public string DisplayTimestamp
        {
            get
            {
                // ToLocalTime treats a value whose Kind is Unspecified as UTC and returns a Local
                // value unchanged.
                var t = _displayTimestamp.ToLocalTime(); // UTC to local time
                // The comparison uses the converted local date: a message stamped today shows only
                // the long time ("T"), while one from yesterday shows date and time ("G").
                return t.ToString(System.DateTime.Today == t.Date ? "T" : "G", AppResources.Culture);
            }
            // Parsing uses invariant rules whatever the UI culture, and a malformed string throws
            // FormatException before anything is stored; a string without zone information yields
            // Kind Unspecified, which the getter then reads as UTC.
            set => SetTimestamp(System.DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
        }
        public void SetTimestamp(System.DateTime dt)
        {
            _displayTimestamp = dt;
#pragma warning disable VSTHRD103 // Call async methods when in an async method
            // Raising the change makes bindings re-run the getter, so the formatted text follows
            // the new value.
            OnPropertyChanged(nameof(DisplayTimestamp));
#pragma warning restore VSTHRD103
        }

        /// <summary>
        /// These backing fields are plain CLR state, not bindable properties, and keep their
        /// default values until SetMessageLayout runs with a non-null MessageItem.
        /// </summary>
        FlowDirection _messageFlowDirection;
        public FlowDirection MessageFlowDirection
        {
            get => _messageFlowDirection;
            set
            {
                _messageFlowDirection = value;
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(MessageFlowDirection));
#pragma warning restore VSTHRD103
            }
        }

        Color _messageBackgroundColor;
        public Color MessageBackgroundColor
        {
            get => _messageBackgroundColor;
            set
            {
                _messageBackgroundColor = value;
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(MessageBackgroundColor));
#pragma warning restore VSTHRD103
            }
        }

        Color _messageTextColor;
        public Color MessageTextColor
        {
            get => _messageTextColor;
            set
            {
                _messageTextColor = value;
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(MessageTextColor));
#pragma warning restore VSTHRD103
            }
        }

        Color _messageBorderColor;
        public Color MessageBorderColor
        {
            get => _messageBorderColor;
            set
            {
                _messageBorderColor = value;
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(MessageBorderColor));
#pragma warning restore VSTHRD103
            }
        }

        TextAlignment _messageTextAlignment;
        public TextAlignment MessageTextAlignment
        {
            get => _messageTextAlignment;
            set
            {
                _messageTextAlignment = value;
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(MessageTextAlignment));
#pragma warning restore VSTHRD103
            }
        }

        TextAlignment _timeStampAlignment;
        public TextAlignment TimeStampAlignment
        {
            get => _timeStampAlignment;
            set
            {
                _timeStampAlignment = value;
#pragma warning disable VSTHRD103 // Call async methods when in an async method
                OnPropertyChanged(nameof(TimeStampAlignment));
#pragma warning restore VSTHRD103
            }
        }

        public ChatMessage()
        {
            InitializeComponent();
        }

        // https://docs.microsoft.com/en-us/xamarin/xamarin-forms/app-fundamentals/custom-renderer/custom-control-properties?tabs=windows
        private static void OnMessageItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var customControl = (ChatMessage)bindable;
            // Binding comes first so TimeStamp is taken from the new message; with a null new
            // value both calls return early, leaving the previous binding and layout in place.
            customControl.ApplyBindingsToMessage(newValue);
            customControl.SetMessageLayout();
        }

        private static void OnTimeStampPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var customControl = (ChatMessage)bindable;
            // A value that is not a DateTime falls back to the current time instead of failing on
            // the cast.
            System.DateTime timePropValue = newValue is System.DateTime ? (System.DateTime)newValue : System.DateTime.Now;
            customControl.SetTimestamp(timePropValue);
        }

        private void SetMessageLayout()
        {
            // With no message nothing is changed, so the last applied layout stays.
            if (MessageItem == null) return;

            if (MessageItem.IsBot)
            {
                MessageFlowDirection = FlowDirection.LeftToRight;
                MessageTextAlignment = TextAlignment.Start;
                TimeStampAlignment = TextAlignment.End;
                // Each resource key must exist in the application resources and hold a Color;
                // otherwise the lookup or the cast throws.
                MessageBackgroundColor = (Color)App.Current.Resources[ResourceKeys.BotMessageBackgroundColor];
                MessageTextColor = (Color)App.Current.Resources[ResourceKeys.BotMessageTextColor];
                // Notification is checked before document, so a bot message that is both gets the
                // notification border; a plain bot message reuses its background color as the
                // border, so no separate outline shows.
                if(MessageItem.IsNotification)
                {
                    MessageBorderColor = (Color)App.Current.Resources[ResourceKeys.NotificationMessageBorderColor];
                }
                else if (MessageItem.IsDocument)
                {
                    MessageBorderColor = (Color)App.Current.Resources[ResourceKeys.DocumentMessageBorderColor];
                }
                else
                {
                    MessageBorderColor = (Color)App.Current.Resources[ResourceKeys.BotMessageBackgroundColor];
                }
            }
            else
            {
                MessageFlowDirection = FlowDirection.RightToLeft;
                MessageTextAlignment = TextAlignment.End;

                // Only the user side's timestamp alignment depends on desktop behavior; bot
                // timestamps are end-aligned in every case.
                if(EaSiePlatformSupport.IsDesktopAppBehavior)
                {
                    TimeStampAlignment = TextAlignment.Start;
                }
                else
                {
                    TimeStampAlignment = TextAlignment.End;
                }

                // Background and border share one color, so user bubbles show no distinct outline.
                var userMessageColor = (Color)App.Current.Resources[ResourceKeys.DefaultButtonBackground];
                MessageBackgroundColor = userMessageColor;
                MessageBorderColor = userMessageColor;
                MessageTextColor = (Color)App.Current.Resources[ResourceKeys.ChatUserMessageTextColor];
            }
        }

        // Handles assignment of MessageItem:
        // To keep the ChatMessage Label control bindings in sync; needed to enable two-way binding to MessageItem
        // as Label controls do not propagate their changes unless the binding is set explicitly in code behind.
        static void ApplyBinding(BindableObject bObj, BindableProperty bProp, object sourceObj, string path = null)
        {
            // Without a source no binding is set, so any earlier binding on the property stays in
            // effect.
            if (sourceObj is null) return;

            // Example: ApplyBinding(view, TimeStampProperty, msg) with no path binds to
            // msg.TimeStamp; passing "Timestamp" overrides that name.
            if (string.IsNullOrEmpty(path)) path = bProp.PropertyName;

            // An explicit Source makes the binding ignore BindingContext, and with no mode given
            // the property's default applies, which is TwoWay for TimeStamp.
            Binding binding = new Binding(bProp.PropertyName)
            {
                Source = sourceObj,
                Path = path,
            };
            // SetBinding replaces any binding already on the property, so reassigning MessageItem
            // moves the TimeStamp binding to the new message.
            bObj.SetBinding(bProp, binding);
        }
        void ApplyBindingsToMessage(object sourceObj)
        {
            if (sourceObj == null) return;

            // The path is spelled "Timestamp", unlike this view's "TimeStamp", so it has to be
            // passed explicitly; without it the binding would look for a member named TimeStamp on
            // the message.
            ApplyBinding(this, TimeStampProperty, sourceObj, "Timestamp");
        }
    }
}
