/*
 * Builds left-aligned, bold, 18-point labels whose text color comes from the app's shared
 * resources.
 */
using Xamarin.Forms;

namespace eaSie.Views
{
    internal class LabelFactory
    {
        public LabelFactory()
        {
        }

        public Label CreateLabel()
        {
            var txtColor = Application.Current.Resources[ResourceKeys.DefaultLabelTextColor];
            // The resource is cast as a nullable color. If the entry holds some other type, such
            // as a string, the cast gives null and the text falls back to black.
            var textColor = txtColor as Color? ?? Color.Black;

            return new Label
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                FontFamily = ResourceKeys.FontFamilyBold,
                TextColor = textColor,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 18
            };
        }
    }
}
