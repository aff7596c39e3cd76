/*
 * Measures text width at a font size and cuts text to fit a width.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IFontSizeCalc
    {
        double GetWidth(string text, double fontSize);

        string GetFittingSubstring(string text, double fontSize, double maxWidth);
    }
}
