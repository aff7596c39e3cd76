/*
 * Shared names for button image files and for color resources. The color entries are resource keys
 * that are looked up by name, not color values.
 */
namespace eaSie.Models
{
    public static class LayoutConst
    {
        public static readonly string SendButtonImage = "send_button.png";
        public static readonly string MicButtonImage = "mic_button.png";
        public static readonly string QrButtonImage = "qr_button.png";

        public static readonly string BackgroundColorNameAppDefault = "PanelBackgroundColor";
        public static readonly string BackgroundColorNameDisabledBtn = "ButtonDisabledBackgroundColor";
        public static readonly string BackgroundColorNameBtnDefault = "DefaultButtonBackground";
    }
}
