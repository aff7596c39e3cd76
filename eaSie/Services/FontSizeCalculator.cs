using System.Globalization;
using Xamarin.Forms;

namespace eaSie.Services
{
    class FontSizeCalculator
    {
        /// <summary>
        /// The way how to calculate the font size is described in the following post:
        /// <c>https://forums.xamarin.com/discussion/2671/how-do-i-calculate-maximum-font-size-based-on-text-and-button-height-and-width</c>
        /// It uses the average ratio. If the <c>Text</c> is upper case <c>_ratioForUpperCaseLetters</c> is used, otherwise <c>_ratioInGeneral</c> is used.
        /// <c>_ratioForUpperCaseLetters</c> is bigger because we need more place for an upper case letter.
        /// </summary>
        private const double _ratioForUpperCaseLetters = 0.7;
        private const double _ratioInGeneral = 0.6;
        /// <summary>
        /// Overwritten on every call, so it only holds the ratio of the latest Text.
        /// </summary>
        private double Ratio = _ratioInGeneral; // Default Ratio

        /// <summary>
        /// Calculate maximum fontsize based on the button with.
        ///  You can calculate the max font size required to fit a given text on a button width.
        /// </summary>
        /// <param name="view">View for that the font size of the Text should displayed.</param>
        /// <param name="ElementWidthRequest">Total button width.</param>
        /// <param name="Text">Text that should be displayed on the button</param>
        /// <returns></returns>
        public double CalculateMaxFontSize(BindableObject view, double ElementWidthRequest, string Text)
        {
            // check upper case
            if(string.Equals(Text.ToUpper(CultureInfo.InvariantCulture), Text, System.StringComparison.InvariantCulture))
            {
                // Text without letters, such as digits or punctuation, also equals its upper-case
                // form and gets this wider ratio.
                Ratio = _ratioForUpperCaseLetters;
            }
            else // if not upper case
            {
                Ratio = _ratioInGeneral;
            }

            // calculate the current allowed padding
            Thickness margin = (Thickness)view.GetValue(Page.PaddingProperty);

            // decrease the margin form the screen width
            double totalDisplayWidth = Application.Current.MainPage.Width - margin.HorizontalThickness;

            // calculate the element width request   
            // this is the desired element width request for a certain portion
            double totalElementWidthRequest = totalDisplayWidth < ElementWidthRequest ? totalDisplayWidth : ElementWidthRequest;

            // max font size based on the element with an the length of the text
            double maxFontSizeForTextAndWith = totalElementWidthRequest / (Ratio * Text.Length);

            // Example: a page width of 360 with padding of 20 on each side gives 320. A request of
            // 400 is capped to 320, and "CANCEL" (6 letters, ratio 0.7) gives 320 / 4.2 ≈ 76.2. An
            // empty Text divides by zero and gives infinity for a positive width.
            return maxFontSizeForTextAndWith;
        }
    }
}
