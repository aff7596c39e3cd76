/*
 * Frame preset for border effects: with a transparent background and no shadow only its content
 * and any BorderColor show, and it fills its parent both ways.
 */
using Xamarin.Forms;

namespace eaSie.Views.CustomElements
{
    // https://blog.uictools.com/xamarin-crafting-remarkable-border-effects-for-ios-and-android-without-any-code/
    public class NeatFrame : Frame
    {
        public NeatFrame()
        {
            // turn off shadows
            HasShadow = false;

            // make stretch
            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;
            BackgroundColor = Color.Transparent;
        }
    }
}
