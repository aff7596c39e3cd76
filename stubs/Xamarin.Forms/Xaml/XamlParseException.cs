// Stand-in for Xamarin.Forms.Xaml.XamlParseException of the NuGet package Xamarin.Forms: a XAML file that cannot be
// applied, naming the file, the line and the element.
using System;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message, IXmlLineInfo xmlInfo, Exception innerException = null)
            : base(FormatMessage(message, xmlInfo), innerException)
        {
            XmlInfo = xmlInfo;
        }

        public IXmlLineInfo XmlInfo { get; }

        private static string FormatMessage(string message, IXmlLineInfo xmlInfo)
        {
            if (xmlInfo == null || !xmlInfo.HasLineInfo())
                return message;
            return $"Position {xmlInfo.LineNumber}:{xmlInfo.LinePosition}. {message}";
        }
    }
}
