// Stand-in for the markup extension syntax of the XAML loader of the NuGet package Xamarin.Forms: parses
// "{Name positional, Key=Value, Key={Nested ...}}" into a tree that XamlLoader turns into values.
using System;
using System.Collections.Generic;
using System.Text;

namespace Xamarin.Forms.Xaml
{
    internal sealed class MarkupExpression
    {
        public string Name { get; private set; }

        // Each argument is a string or a nested MarkupExpression.
        public List<object> Positional { get; } = new List<object>();

        public List<KeyValuePair<string, object>> Named { get; } = new List<KeyValuePair<string, object>>();

        public static bool IsMarkup(string value)
        {
            return value != null && value.StartsWith("{", StringComparison.Ordinal) && !value.StartsWith("{}", StringComparison.Ordinal);
        }

        public static MarkupExpression Parse(string text)
        {
            var position = 0;
            var expression = ParseExpression(text, ref position);
            SkipWhiteSpace(text, ref position);
            if (position != text.Length)
                throw new FormatException($"Unexpected text after the markup extension: \"{text.Substring(position)}\"");
            return expression;
        }

        private static MarkupExpression ParseExpression(string text, ref int position)
        {
            SkipWhiteSpace(text, ref position);
            if (position >= text.Length || text[position] != '{')
                throw new FormatException($"A markup extension must start with '{{': \"{text}\"");
            position++;
            SkipWhiteSpace(text, ref position);
            var nameStart = position;
            while (position < text.Length && !char.IsWhiteSpace(text[position]) && text[position] != '}' && text[position] != ',')
                position++;
            var expression = new MarkupExpression { Name = text.Substring(nameStart, position - nameStart) };
            if (expression.Name.Length == 0)
                throw new FormatException($"A markup extension has no name: \"{text}\"");

            while (true)
            {
                SkipWhiteSpace(text, ref position);
                if (position >= text.Length)
                    throw new FormatException($"A markup extension is not closed with '}}': \"{text}\"");
                if (text[position] == '}')
                {
                    position++;
                    return expression;
                }
                if (text[position] == ',')
                {
                    position++;
                    SkipWhiteSpace(text, ref position);
                }

                var value = ParseValue(text, ref position, true, out var quoted);
                SkipWhiteSpace(text, ref position);
                if (!quoted && value is string name && position < text.Length && text[position] == '=')
                {
                    position++;
                    SkipWhiteSpace(text, ref position);
                    expression.Named.Add(new KeyValuePair<string, object>(name.Trim(), ParseValue(text, ref position, false, out _)));
                }
                else
                    expression.Positional.Add(value is string plain && !quoted ? plain.Trim() : value);
            }
        }

        private static object ParseValue(string text, ref int position, bool stopAtEquals, out bool quoted)
        {
            quoted = false;
            if (position < text.Length && text[position] == '{')
            {
                if (position + 1 < text.Length && text[position + 1] == '}')
                    position += 2;
                else
                    return ParseExpression(text, ref position);
            }
            if (position < text.Length && (text[position] == '\'' || text[position] == '"'))
            {
                quoted = true;
                var quote = text[position++];
                var quotedValue = new StringBuilder();
                while (position < text.Length && text[position] != quote)
                {
                    if (text[position] == '\\' && position + 1 < text.Length)
                        position++;
                    quotedValue.Append(text[position++]);
                }
                if (position >= text.Length)
                    throw new FormatException($"A quoted value is not closed: \"{text}\"");
                position++;
                return quotedValue.ToString();
            }

            var value = new StringBuilder();
            var depth = 0;
            while (position < text.Length)
            {
                var character = text[position];
                if (character == '\\' && position + 1 < text.Length)
                {
                    value.Append(text[position + 1]);
                    position += 2;
                    continue;
                }
                if (depth == 0 && (character == ',' || character == '}' || (stopAtEquals && character == '=')))
                    break;
                if (character == '{')
                    depth++;
                else if (character == '}')
                    depth--;
                value.Append(character);
                position++;
            }
            return value.ToString();
        }

        private static void SkipWhiteSpace(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
                position++;
        }
    }
}
