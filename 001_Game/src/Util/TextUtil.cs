/*
 * Text formatting helpers: StringBuilder extensions for resetting and adding newlines, and
 * TextUtil, which builds dot-leader lines, color tags and markup tags. Every TextUtil method
 * builds in one shared static StringBuilder and empties it through ToStringAndReset before
 * returning. For that reason, calls must not interleave while a string is being built.
 * MakeThreeColumnLine stays correct because its first call returns, and clears the buffer, before
 * its second call starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Game.Util
{
    /// <summary>
    /// Extensions to StringBuilder makes it behave more like a List<string> at the cost of readability maybe
    /// </summary>
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Convert a stringbuilder to string and then clear it
        /// </summary>
        public static string ToStringAndReset(this StringBuilder sb)
        {
            var result = sb.ToString();
            sb.Length = 0; // Clear the buffer so we can add more strings on.
            return result;
        }


        /// <summary>
        /// Append a "\n" `count` times if the string is not empty
        /// </summary>
        public static void AppendLinesIfNotEmpty(this StringBuilder sb, int count)
        {
            // An empty builder gets no newlines, so blank lines are never written before the first
            // text.
            if (sb.Length > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    sb.AppendLine();
                }
            }
        }



        /// <summary>
        ///  Append text to a StringBuilder and then append a bunch of newline characters afterwards.
        /// </summary>
        public static void AppendLine(this StringBuilder sb, string text, int countNewlines)
        {
            // If text is empty and the builder was empty, the newlines are also skipped.
            sb.Append(text);
            sb.AppendLinesIfNotEmpty(countNewlines);
        }        
    }


    public class TextUtil
    {

        const int LINE_PADDING = 1;
        /// <summary>
        /// Shared by every method below and always left empty on return.
        /// </summary>
        static StringBuilder _sb = new StringBuilder();

        /// <summary>
        /// e.g.   name .......... 123 .. 123.456
        /// </summary>
        public static string MakeFixedWidthLine(string left, string right, int linesize, char separator = '.', int padding = LINE_PADDING)
        {
            int lefttotal = left.Length + right.Length;
            // Example: left "name", right "123", linesize 12 and padding 1 give a lefttotal of 7
            // and 12 - (7 + 2) = 3 dots, which produces "name ... 123", 12 characters long.
            int numseparators = Math.Max(0, linesize - (lefttotal + 2 * padding));
            _sb.Append(left);
            // Each padding space is dropped once the texts nearly fill the line. At a lefttotal of
            // 11 with linesize 12 only the second space stays. From 12 on there are no spaces or
            // dots, and the line grows past linesize.
            if (lefttotal < linesize - 1)
            {
                _sb.Append(' ');
            }
            _sb.Append(separator, numseparators);
            if (lefttotal < linesize)
            {
                _sb.Append(' ');
            }
            _sb.Append(right);
            return _sb.ToStringAndReset();
        }

        /// <summary>
        /// Right aligned text is enforced to keep aligned in a nice column.
        /// </summary>
        public static string MakeThreeColumnLine(string left, string center, string right,
            int centercol,
            int linesize,
            char separator = '.',
            int padding = LINE_PADDING)
        {
            // The left and center texts are first fitted to centercol, so the right texts line up
            // in one column when centercol stays the same.
            var midColResult = MakeFixedWidthLine(left, center, centercol, separator, padding);
            return MakeFixedWidthLine(midColResult, right, linesize, separator, padding);
        }


        public const string TEXT_DISABLED_COLOR = "808080FF";
        public const string TEXT_DISABLED_MOVEIN = "B0B0B0FF";

        public static string Colorify(string text, string color)
        {
            // The hex color is quoted and the "#" is added here, so the color strings should not
            // include it.
            _sb.Append("<color=\"#");
            _sb.Append(color);
            _sb.Append("\">");
            _sb.Append(text);
            _sb.Append("</color>");
            return _sb.ToStringAndReset();
        }

        public static string ColorifyTextMesh(string text, string color)
        {
            // Same as Colorify but with the hex value unquoted.
            _sb.Append("<color=#");
            _sb.Append(color);
            _sb.Append(">");
            _sb.Append(text);
            _sb.Append("</color>");
            return _sb.ToStringAndReset();
        }

        public static string PrependTag(string tag, string text)
        {
            // Produces a self-closing tag in front of the text, such as "<tag/>text".
            _sb.Append("<");
            _sb.Append(tag);
            _sb.Append("/>");
            _sb.Append(text);
            return _sb.ToStringAndReset();
        }

        public static string WrapWithTag(string tag, string text)
        {
            // The same tag name is used to open and close the text.
            _sb.Append("<");
            _sb.Append(tag);
            _sb.Append(">");
            _sb.Append(text);
            _sb.Append("</");
            _sb.Append(tag);
            _sb.Append(">");
            return _sb.ToStringAndReset();
        }
    }
}
