/*
 * Finds a prefix of text whose width, measured by a subclass's GetWidth, fits within maxWidth. It
 * first estimates the cut point from the width ratio, then moves one character at a time, growing
 * the prefix while it is narrower than maxWidth or shrinking it while it is wider.
 */
using eaSieAppPlatforms.Interfaces;

namespace eaSieAppPlatforms
{
    public abstract class FontSizeCalc : IFontSizeCalc
    {
        public abstract double GetWidth(string text, double fontSize);

        public string GetFittingSubstring(string text, double fontSize, double maxWidth)
        {
            var actWidth = GetWidth(text, fontSize);
            // Text strictly narrower than maxWidth is returned whole, without trimming.
            if (actWidth < maxWidth)
                return text;

            // Proportional estimate: width 200, maxWidth 100 and 20 characters give index 10.
            int index = (int)(maxWidth / actWidth * text?.Length);
            string actString = text?.Substring(0, index);
            actWidth = GetWidth(actString, fontSize);

            if (actWidth < maxWidth)
                while (actWidth < maxWidth)
                {
                    index++;
                    actString = text?.Substring(0, index);
                    actWidth = GetWidth(actString, fontSize);
                }
            else
            {
                while (actWidth > maxWidth)
                {
                    index--;
                    actString = text?.Substring(0, index);
                    actWidth = GetWidth(actString, fontSize);
                }

                return actString;
            }

            // The growing loop stops on the first prefix at or above maxWidth, so index - 1 is the
            // last length that was below it.
            return text?.Substring(0, index - 1); //because the while loop where always one step too far
        }
    }
}
