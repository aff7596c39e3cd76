/*
 * Builds the app-wide resource dictionary of colors, fonts, converters and control styles in code.
 */
using System;
using System.Collections.Generic;
using eaSie.Services;
using eaSie.Views;
using Xamarin.Forms;

namespace eaSie
{
    public partial class App : Application, IDisposable
    {
        private void InitializeComponent()
        {
            var resources = new ResourceDictionary();
            Resources = resources;

            var loginBackground = new OnPlatform<ImageSource>();
            loginBackground.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "login_background.png" });
            loginBackground.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "login_background.png" });
            loginBackground.Platforms.Add(new On { Platform = new List<string> { "UWP" }, Value = "login_background.png" });
            loginBackground.Platforms.Add(new On { Platform = new List<string> { "WPF" }, Value = "pack://application:,,,/eaSie.WPF;component/login_background.png" });
            resources.Add("LoginBackground", loginBackground);

            resources.Add("resourceKeyToColorConverter", new ResourceNameToColorConverter());
            resources.Add("resourceBreakLongLinesConverter", new ChatMessageConverter());
            resources.Add("resourceDebugConverter", new DebugConverter());

            var defaultButtonBackground = Color.FromRgb(0, 121, 147);
            var buttonTextColor = Color.White;
            var secondaryButtonBackgroundColor = Color.White;
            var secondaryButtonBorderColor = Color.FromRgb(0, 121, 147);
            var secondaryButtonTextColor = Color.FromRgb(0, 121, 147);
            var panelBackgroundColor = Color.White;
            var labelGeneralTextColor = Color.FromRgb(0, 0, 40);
            var labelColorError = Color.FromRgb(215, 35, 57);
            var labelColorInformation = Color.FromRgb(125, 128, 153);
            var labelColorSuccess = Color.FromRgb(0, 175, 142);

            resources.Add("NavigationBarBackgroundColor", Color.White);
            resources.Add("DefaultButtonBackground", defaultButtonBackground);
            resources.Add("ButtonTextColor", buttonTextColor);
            resources.Add("AppBarTextColorName", Color.Black);
            resources.Add("SecondaryButtonBackgroundColor", secondaryButtonBackgroundColor);
            resources.Add("SecondaryButtonBorderColor", secondaryButtonBorderColor);
            resources.Add("SecondaryButtonTextColor", secondaryButtonTextColor);
            resources.Add("DefaultButtonPressedBackground", Color.FromRgb(25, 98, 105));
            resources.Add("SettingsSectionFontColor", Color.FromRgb(0, 85, 124));
            resources.Add("PageBackgroundColor", Color.White);
            resources.Add("TransparentBackgroundColor", Color.Transparent);
            resources.Add("PanelBackgroundColor", panelBackgroundColor);
            resources.Add("BackgroundColorFrame", Color.FromRgb(243, 243, 240));
            resources.Add("ChatBotBackgroundColor", Color.FromRgb(243, 243, 240));
            resources.Add("StartScreenBackgroundColor", Color.FromRgb(243, 243, 240));
            resources.Add("ChatUserMessageBackgroundColor", Color.FromRgb(51, 116, 122));
            resources.Add("ChatUserMessageTextColor", Color.White);
            resources.Add("BotMessageBackgroundColor", Color.FromRgb(232, 232, 227));
            resources.Add("BotMessageTextColor", Color.FromRgb(0, 0, 40));
            resources.Add("LabelGeneralTextColor", labelGeneralTextColor);
            resources.Add("NotificationMessageBorderColor", Color.FromRgb(255, 215, 50));
            resources.Add("DocumentMessageBorderColor", Color.FromRgb(0, 121, 147));
            resources.Add("DefaultTextInput", Color.FromRgb(235, 247, 248));
            resources.Add("SwitchCtrlOnColor", Color.FromRgb(0, 81, 89));
            resources.Add("SwitchCtrlThumbColor", Color.FromRgb(125, 128, 153));
            resources.Add("ButtonDisabledBackgroundColor", Color.FromRgb(204, 204, 212));
            resources.Add("ActivityOverlayBackgroundColor", Color.White);
            resources.Add("ActivityIndicatorColor", Color.Black);
            resources.Add("PlaceholderColor", Color.FromRgb(102, 102, 126));
            resources.Add("LabelColorError", labelColorError);
            resources.Add("LabelColorInformation", labelColorInformation);
            resources.Add("LabelColorSuccess", labelColorSuccess);
            resources.Add("NavigationBarBackgroundColorDisconnectedState", Color.FromRgb(215, 35, 57));
            resources.Add("AttentionStateChatButtonBackgroundColor", Color.FromRgb(215, 35, 57));

            var normalFont = "Siemens Sans";
            var boldFont = "Siemens Sans Bold";
            var headerFont = "Siemens Sans Black";
            resources.Add("NormalFont", normalFont);
            resources.Add("BoldFont", boldFont);
            resources.Add("HeaderFont", headerFont);

            var labelLarge = Device.GetNamedSize(NamedSize.Large, typeof(Label));
            var labelTitle = Device.GetNamedSize(NamedSize.Title, typeof(Label));
            var labelSmall = Device.GetNamedSize(NamedSize.Small, typeof(Label));
            var buttonLarge = Device.GetNamedSize(NamedSize.Large, typeof(Button));

            resources.Add("SectionLabelStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = headerFont },
                    new Setter { Property = Label.FontSizeProperty, Value = 24d },
                    new Setter { Property = Label.TextColorProperty, Value = labelGeneralTextColor }
                }
            });

            resources.Add("EaSieButtonStyle", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Button.FontSizeProperty, Value = buttonLarge },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = Button.TextColorProperty, Value = buttonTextColor },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = defaultButtonBackground },
                    new Setter { Property = Button.TextTransformProperty, Value = TextTransform.None },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(5, 0, 5, 0) },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 0 }
                }
            });

            resources.Add("EaSieSecondaryButtonStyle", new Style(typeof(Button))
            {
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Button.FontSizeProperty, Value = buttonLarge },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand },
                    new Setter { Property = Button.TextColorProperty, Value = secondaryButtonTextColor },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = secondaryButtonBackgroundColor },
                    new Setter { Property = Button.BorderColorProperty, Value = secondaryButtonBorderColor },
                    new Setter { Property = Button.BorderWidthProperty, Value = 1d },
                    new Setter { Property = Button.TextTransformProperty, Value = TextTransform.None },
                    new Setter { Property = Button.PaddingProperty, Value = new Thickness(5, 0, 5, 0) },
                    new Setter { Property = Button.CornerRadiusProperty, Value = 0 }
                }
            });

            resources.Add("NavigationBarTitleStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Label.TextColorProperty, Value = labelGeneralTextColor },
                    new Setter { Property = Label.FontSizeProperty, Value = labelTitle },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            resources.Add("LabelCommonStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.TextColorProperty, Value = labelGeneralTextColor },
                    new Setter { Property = Label.FontFamilyProperty, Value = normalFont },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            resources.Add("LabelAuthProgressStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Label.TextColorProperty, Value = labelColorInformation },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = panelBackgroundColor },
                    new Setter { Property = Label.FontSizeProperty, Value = labelLarge },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.PaddingProperty, Value = new Thickness(15, 0, 15, 0) }
                }
            });

            resources.Add("LabelAuthSuccessStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Label.TextColorProperty, Value = labelColorSuccess },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = panelBackgroundColor },
                    new Setter { Property = Label.FontSizeProperty, Value = labelLarge },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            resources.Add("LabelAuthFailureStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Label.TextColorProperty, Value = labelColorError },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = panelBackgroundColor },
                    new Setter { Property = Label.FontSizeProperty, Value = labelTitle },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.CenterAndExpand },
                    new Setter { Property = Label.PaddingProperty, Value = new Thickness(15, 0, 15, 0) }
                }
            });

            resources.Add("LabelAuthFailureHintStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Label.TextColorProperty, Value = labelGeneralTextColor },
                    new Setter { Property = VisualElement.BackgroundColorProperty, Value = panelBackgroundColor },
                    new Setter { Property = Label.FontSizeProperty, Value = labelSmall },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center },
                    new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            resources.Add("LabelTitleStyle", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Label.TextColorProperty, Value = labelGeneralTextColor },
                    new Setter { Property = Label.FontSizeProperty, Value = labelTitle },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            resources.Add("LabelTitleStyleError", new Style(typeof(Label))
            {
                Setters =
                {
                    new Setter { Property = Label.FontFamilyProperty, Value = boldFont },
                    new Setter { Property = Label.TextColorProperty, Value = labelColorError },
                    new Setter { Property = Label.FontSizeProperty, Value = labelTitle },
                    new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center }
                }
            });

            resources.Add(new Style(typeof(NavigationPage))
            {
                Setters =
                {
                    new Setter { Property = NavigationPage.BarBackgroundColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("NavigationBarBackgroundColor") },
                    new Setter { Property = NavigationPage.BarTextColorProperty, Value = Color.Black }
                }
            });

            resources.Add("ChatMessageControlTemplate", new ControlTemplate(LoadChatMessageTemplate));
        }
    }
}
