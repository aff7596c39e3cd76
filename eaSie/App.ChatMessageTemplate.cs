/*
 * Builds the visual tree for one chat message bubble in code and returns it as a data template
 * root. LoadChatMessageTemplate creates a new ChatMessageTemplate on each call, so every returned
 * tree is separate and never shared. The tree nests a FlexLayout root, a horizontal orientation
 * row, a vertical message column, a border frame around a background frame around the content row,
 * and finally a timestamp label. Per-message values come through TemplateBinding from the
 * templated parent. Colors, fonts and the text converter are read from
 * Application.Current.Resources, so those keys must be present before the first call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace eaSie
{
    public partial class App : Application
    {
        #region DataProviders
        private static object LoadChatMessageTemplate()
        {
            // A new instance per call means each message gets its own controls and its own name
            // scope.
            return new ChatMessageTemplate().LoadDataTemplate();
        }

        private sealed partial class ChatMessageTemplate
        {
            internal object LoadDataTemplate()
            {
                var root = new FlexLayout
                {
                    Direction = FlexDirection.Column,
                    Wrap = FlexWrap.Wrap
                };

                var orientationLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(5.0, 2.0)
                };

                // The scope is attached to the root, so the name "OrientationLayout" resolves only
                // inside this tree. A fresh scope per call avoids the duplicate-name error a
                // shared scope would raise.
                var nameScope = new NameScope();
                NameScope.SetNameScope(root, nameScope);
                ((INameScope)nameScope).RegisterName("OrientationLayout", orientationLayout);
                // StyleId is assigned only when still null, so a value already present is kept.
                if (orientationLayout.StyleId == null)
                {
                    orientationLayout.StyleId = "OrientationLayout";
                }
                // Binding FlowDirection on the outer row lets one template mirror the whole
                // bubble, for example placing it on the left or the right.
                orientationLayout.SetBinding(VisualElement.FlowDirectionProperty, new TemplateBinding("MessageFlowDirection"));

                var messageLayout = new StackLayout
                {
                    Orientation = StackOrientation.Vertical
                };

                // The outer frame's 2-unit padding exposes its MessageBorderColor as a 2-unit ring
                // around the inner frame, which paints MessageBackgroundColor.
                var borderFrame = new Views.CustomElements.NeatFrame
                {
                    Padding = new Thickness(2.0),
                    CornerRadius = 5f,
                    HasShadow = false
                };
                borderFrame.SetBinding(VisualElement.BackgroundColorProperty, new TemplateBinding("MessageBorderColor"));

                var backgroundFrame = new Views.CustomElements.NeatFrame
                {
                    Padding = new Thickness(15.0, 10.0),
                    CornerRadius = 5f,
                    HasShadow = false
                };
                backgroundFrame.SetBinding(VisualElement.BackgroundColorProperty, new TemplateBinding("MessageBackgroundColor"));

                var contentLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0.0)
                };

                var documentLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0.0)
                };
                // The document row, holding the spinner and the icon button, shows only while
                // MessageItem.IsDocument is true. OneWay means the view never writes the value
                // back.
                documentLayout.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("MessageItem.IsDocument", BindingMode.OneWay));

                var busyIndicator = new ActivityIndicator();
                // Running and visibility follow the same IsBusy path, so the spinner takes no
                // space while it is idle.
                busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new TemplateBinding("MessageItem.IsBusy", BindingMode.OneWay));
                busyIndicator.SetBinding(VisualElement.IsVisibleProperty, new TemplateBinding("MessageItem.IsBusy", BindingMode.OneWay));
                busyIndicator.Color = (Color)FindResource("ActivityIndicatorColor");
                busyIndicator.BackgroundColor = (Color)FindResource("PanelBackgroundColor");
                busyIndicator.HorizontalOptions = LayoutOptions.Start;
                busyIndicator.VerticalOptions = LayoutOptions.Center;
                // Scale 0.5 halves the rendered size without changing the layout size the spinner
                // requests.
                busyIndicator.Scale = 0.5;
                documentLayout.Children.Add(busyIndicator);

                var documentButton = new ImageButton
                {
                    Source = ImageSource.FromFile("Document_pos_rgb_small.png"),
                    HeightRequest = 45.0,
                    WidthRequest = 45.0,
                    BorderWidth = 0.0,
                    Padding = new Thickness(0.0)
                };
                documentButton.BackgroundColor = (Color)FindResource("PanelBackgroundColor");
                documentButton.VerticalOptions = LayoutOptions.Start;
                documentLayout.Children.Add(documentButton);
                contentLayout.Children.Add(documentLayout);

                var messageLabel = new Label();
                // Models.Settings.DisplayStates is read once, here, and becomes the fixed
                // converter parameter for this tree.
                messageLabel.SetBinding(Label.TextProperty, new TemplateBinding(
                    "MessageItem.Text",
                    BindingMode.Default,
                    (IValueConverter)FindResource("resourceBreakLongLinesConverter"),
                    Models.Settings.DisplayStates));
                messageLabel.FontFamily = (string)FindResource("NormalFont");
                messageLabel.SetBinding(Label.TextColorProperty, new TemplateBinding("MessageTextColor"));
                messageLabel.VerticalOptions = LayoutOptions.Center;
                messageLabel.SetBinding(Label.HorizontalTextAlignmentProperty, new TemplateBinding("MessageTextAlignment"));
                messageLabel.FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label));
                messageLabel.LineBreakMode = LineBreakMode.WordWrap;
                // The text is parsed as HTML, so any markup produced by the converter is rendered
                // rather than shown literally.
                messageLabel.TextType = TextType.Html;
                // On iOS and Android a -17 bottom padding pulls the label's bottom edge up by 17
                // units. Other platforms use zero.
                messageLabel.Padding = Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android
                    ? new Thickness(0.0, 0.0, 0.0, -17.0)
                    : new Thickness(0.0, 0.0, 0.0, 0.0);
                contentLayout.Children.Add(messageLabel);

                backgroundFrame.Content = contentLayout;
                borderFrame.Content = backgroundFrame;
                messageLayout.Children.Add(borderFrame);

                var timestampLabel = new Label();
                timestampLabel.SetBinding(Label.TextProperty, new TemplateBinding("DisplayTimestamp"));
                timestampLabel.FontSize = 9.0;
                timestampLabel.FontFamily = (string)FindResource("NormalFont");
                timestampLabel.TextColor = (Color)FindResource("LabelGeneralTextColor");
                // The -5 top margin draws the timestamp 5 units up into the space below the
                // bubble. The 10-unit right padding keeps end-aligned text off the edge.
                timestampLabel.Margin = new Thickness(0.0, -5.0, 0.0, 0.0);
                timestampLabel.Padding = new Thickness(0.0, 0.0, 10.0, 0.0);
                timestampLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
                timestampLabel.SetBinding(Label.HorizontalTextAlignmentProperty, new TemplateBinding("TimeStampAlignment"));
                messageLayout.Children.Add(timestampLabel);

                orientationLayout.Children.Add(messageLayout);
                root.Children.Add(orientationLayout);
                return root;
            }

            private static object FindResource(string key)
            {
                // The ResourceDictionary indexer throws KeyNotFoundException for a missing key. A
                // value of the wrong type fails at the caller's cast.
                return Application.Current.Resources[key];
            }
        }
        #endregion
    }
}
