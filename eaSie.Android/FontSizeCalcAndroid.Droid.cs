using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace eaSie.Droid
{
    /// <summary>
    /// This class measures the width of a text on android
    /// </summary>
    class FontSizeCalcAndroid : eaSieAppPlatforms.FontSizeCalc
    {
        /// <summary>
        /// This method gets the width of a field
        /// </summary>
        /// <param name="text">The text we want the width of</param>
        /// <param name="fontSize">Font size in pixels</param>
        /// <returns>the width of the text with a certain font size</returns>
        public override double GetWidth(string text, double fontSize)
        {
            // If string is empty function should return 0
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }

            // Get the width of label
            var label = new TextView(Android.App.Application.Context);
            label.SetText(text, TextView.BufferType.Normal);
            // The size is in pixels, so no density scaling is applied to the result.
            label.SetTextSize(ComplexUnitType.Px, (float)fontSize);

            // Measures the text as a single unwrapped line with the view's paint. The width is in
            // pixels.
            var width = label.Paint.MeasureText(text);

            return width;
        }
    }
}
