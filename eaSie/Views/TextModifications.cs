using System;
using System.Text;
using System.Text.RegularExpressions;

namespace eaSie.Views
{
    /// <summary>
    /// Class with some helper functions for modificating text's styles.
    /// </summary>
    internal static class TextModifications
    {
        #region Private Constants

        // Tag beginning in xml notation.
        private const string XmlTagStart = "&lt;";

        // Tag beginning in html notation.
        private const string HtmlTagStart = "<";

        // Tag ending in xml notation.
        private const string XmlTagEnd = "&gt;";

        // Tag ending in html notation.
        private const string HtmlTagEnd = ">";

        // Attirbute for using an html paragraph style without padding.
        private const string ParagStyle = "style=\"margin-top:0;margin-bottom:0\"";

        // General html beginning.
        private const string HtmlFullStart = XmlTagStart + "html" + XmlTagEnd + XmlTagStart +
                                   "body " + ParagStyle + XmlTagEnd + XmlTagStart + "p " + ParagStyle + XmlTagEnd;

        // General html ending.
        private const string HtmlFullEnd = XmlTagStart + "/p" + XmlTagEnd + XmlTagStart + "/body" +
                                           XmlTagEnd + XmlTagStart + "/html" + XmlTagEnd;

        // Character sequence to separate two paragraphs.
        private const string HtmlFullLinebreak = XmlTagStart + "/p" + XmlTagEnd +
                                   XmlTagStart + "p " + ParagStyle + XmlTagEnd;

        // Html beginning.
        private const string HtmlSlimStart = "";

        // Html ending.
        private const string HtmlSlimEnd = "";

        // Character sequence to separate two paragraphs.
        private const string HtmlSlimLinebreak = XmlTagStart + "br" + XmlTagEnd;
        #endregion

        /// <summary>
        /// Formats a value to html.
        /// </summary>
        /// <param name="value">Value to be formated.</param>
        /// <param name="useFullHtmlSkeletton"> Enables or disables wrapping of value inside of an html skeleton.</param>
        /// <param name="useHtmlTextEncoding"> Enables or disables text encoding of html text.</param>
        /// <returns>Input value wrapped inside of an html skeleton.</returns>
        public static object FormatToHtml(object value, bool useFullHtmlSkeletton, bool useHtmlTextEncoding)
        {
            var result = new StringBuilder();

            // Non-string, null or empty values skip this block and yield an empty string. A
            // non-empty string guarantees the Substring on the last character below has at least
            // one character to read.
            if (value is string && !(string.IsNullOrEmpty((string) value)))
            {
                // Replace several consecutive line break tags by a single one.
                var inputText = Regex.Replace((string) value, @"(" + "\r\n" + ")+", "\n");

                // Remove final line feed character.
                if (inputText.Substring(inputText.Length - 1).Equals("\n", StringComparison.InvariantCulture))
                {
                    // Only runs of "\r\n" are collapsed, so a bare "\n" is kept one by one. A
                    // trailing "\r\n" run becomes one "\n" and is dropped here, so input of just
                    // "\r\n" yields only the start and end tags.
                    inputText = inputText.Substring(0, inputText.Length - 1);
                }

                // Choose beween full and slim line break.
                var lineBreakTag = useFullHtmlSkeletton ? HtmlFullLinebreak : HtmlSlimLinebreak;
                // The tag must be converted before the Replace below. With the flag true, the
                // escaped constants become real tags. For example, "a\r\n\r\nb\r\n" in slim mode
                // gives "a<br>b", and with the flag false it gives "a&lt;br&gt;b".
                lineBreakTag = useHtmlTextEncoding ? GetTextEncodedHtml(lineBreakTag) : lineBreakTag;

                // Iteratre over html input and replace each line break by special character sequence.
                var stringtext = inputText.Replace("\n", lineBreakTag);

                // Start tag.
                result.Append(GetStart(useFullHtmlSkeletton, useHtmlTextEncoding));

                // Input text
                result.Append(stringtext);

                // End tag.
                result.Append(GetEnd(useFullHtmlSkeletton, useHtmlTextEncoding));
            }

            // The input text itself is never escaped or converted; only the inserted tags are.
            return result.ToString();
        }

        private static string GetEnd(bool useFullHtmlSkeletton, bool useHtmlTextEncoding)
        {
            // Choose beween full and slim end html tags.
            var htmlEnd = useFullHtmlSkeletton ? HtmlFullEnd : HtmlSlimEnd;
            htmlEnd = useHtmlTextEncoding ? GetTextEncodedHtml(htmlEnd) : htmlEnd;

            return htmlEnd;
        }

        private static string GetStart(bool useFullHtmlSkeletton, bool useHtmlTextEncoding)
        {
            // Choose beween full and slim start html tags.
            var htmlStart = useFullHtmlSkeletton ? HtmlFullStart : HtmlSlimStart;
            htmlStart = useHtmlTextEncoding ? GetTextEncodedHtml(htmlStart) : htmlStart;

            return htmlStart;
        }

        /// <summary>
        /// Every constant is stored in the "&amp;lt;"/"&amp;gt;" form, and this turns it into real
        /// angle brackets. Empty input, such as the slim start and end, stays empty.
        /// </summary>
        private static string GetTextEncodedHtml(string xmlEncodedInput)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(xmlEncodedInput))
            {
                // Convert xml text encoded html input to regular text html input.
                result = xmlEncodedInput.Replace(XmlTagStart, HtmlTagStart);
                result = result.Replace(XmlTagEnd, HtmlTagEnd);
            }
            
            return result;
        }
    }
}
