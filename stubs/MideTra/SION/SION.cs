/*
 * Replacement for the studio framework's SION data notation: a parser and printer.
 *
 * Syntax (a lenient superset of JSON; every JSON text is SION):
 *   value   := table | list | string | number | true | false | null
 *   table   := '{' (key ':' value [','])* '}'          -> System.Collections.Hashtable
 *   list    := '[' (value [','])* ']'                  -> System.Collections.ArrayList
 *   key     := string | bare word of letters, digits and _ $ . -
 *   string  := "..." with the JSON escapes \" \\ \/ \b \f \n \r \t \uXXXX
 *   number  := JSON number; one without '.', 'e' or 'E' gives an int (a long when it is larger),
 *              any other gives a double
 *   Commas between entries are optional; whitespace separates; // starts a comment to the line end.
 * Print writes tables with their keys in ordinal order, bare keys where the key is a bare word,
 * and floats and doubles always with a '.' or exponent, so Parse(Print(x)) gives x back.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace MideTra.SION
{
    public class PrintSettings
    {
        /// <summary>Spaces per nesting level; 0 prints everything on one line.</summary>
        public int IndentSpaces = 0;
        /// <summary>Digits kept after the decimal point of floats and doubles; negative keeps all.</summary>
        public int MaxFloatDoubleDecimalDigits = -1;
    }

    public static class SION
    {
        /// <summary>Settings used by Print when none are given.</summary>
        public static PrintSettings PrintSettings = new PrintSettings();

        public static object Parse(string text)
        {
            var p = new Reader(text);
            p.SkipSpace();
            object result = p.ReadValue();
            p.SkipSpace();
            if (!p.AtEnd) throw p.Error("unexpected text after the value");
            return result;
        }

        public static string Print(object value)
        {
            return Print(value, PrintSettings);
        }

        public static string Print(object value, PrintSettings settings)
        {
            var sb = new StringBuilder();
            Write(sb, value, settings ?? new PrintSettings(), 0);
            return sb.ToString();
        }

        internal class Reader
        {
            readonly string _s;
            int _i;

            public Reader(string s) { _s = s ?? ""; }

            public bool AtEnd { get { return _i >= _s.Length; } }

            public FormatException Error(string what)
            {
                int line = 1;
                for (int k = 0; k < _i && k < _s.Length; k++) if (_s[k] == '\n') line++;
                return new FormatException("SION: " + what + " at line " + line);
            }

            public void SkipSpace()
            {
                while (_i < _s.Length) {
                    char c = _s[_i];
                    if (char.IsWhiteSpace(c) || c == '\uFEFF') { _i++; }
                    else if (c == '/' && _i + 1 < _s.Length && _s[_i + 1] == '/') {
                        while (_i < _s.Length && _s[_i] != '\n') _i++;
                    }
                    else break;
                }
            }

            static bool IsBare(char c)
            {
                return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.' || c == '-' || c == '+';
            }

            public object ReadValue()
            {
                if (AtEnd) throw Error("missing value");
                char c = _s[_i];
                if (c == '{') return ReadTable();
                if (c == '[') return ReadList();
                if (c == '"') return ReadString();
                int start = _i;
                while (_i < _s.Length && IsBare(_s[_i])) _i++;
                string word = _s.Substring(start, _i - start);
                switch (word) {
                    case "true": return true;
                    case "false": return false;
                    case "null": return null;
                }
                if (word.Length == 0) throw Error("unexpected '" + c + "'");
                return ParseNumber(word);
            }

            object ParseNumber(string word)
            {
                var inv = CultureInfo.InvariantCulture;
                if (word.IndexOfAny(new[] { '.', 'e', 'E' }) < 0) {
                    long l;
                    if (long.TryParse(word, NumberStyles.AllowLeadingSign, inv, out l)) {
                        if (l >= int.MinValue && l <= int.MaxValue) return (int)l;
                        return l;
                    }
                }
                double d;
                if (double.TryParse(word, NumberStyles.Float, inv, out d)) return d;
                throw Error("not a value: '" + word + "'");
            }

            Hashtable ReadTable()
            {
                var table = new Hashtable();
                _i++;
                while (true) {
                    SkipSpace();
                    if (AtEnd) throw Error("unclosed '{'");
                    if (_s[_i] == '}') { _i++; return table; }
                    string key;
                    if (_s[_i] == '"') key = ReadString();
                    else {
                        int start = _i;
                        while (_i < _s.Length && IsBare(_s[_i])) _i++;
                        if (_i == start) throw Error("expected a key");
                        key = _s.Substring(start, _i - start);
                    }
                    SkipSpace();
                    if (AtEnd || _s[_i] != ':') throw Error("expected ':' after key " + key);
                    _i++;
                    SkipSpace();
                    table[key] = ReadValue();
                    SkipSpace();
                    if (!AtEnd && _s[_i] == ',') _i++;
                }
            }

            ArrayList ReadList()
            {
                var list = new ArrayList();
                _i++;
                while (true) {
                    SkipSpace();
                    if (AtEnd) throw Error("unclosed '['");
                    if (_s[_i] == ']') { _i++; return list; }
                    list.Add(ReadValue());
                    SkipSpace();
                    if (!AtEnd && _s[_i] == ',') _i++;
                }
            }

            string ReadString()
            {
                var sb = new StringBuilder();
                _i++;
                while (true) {
                    if (AtEnd) throw Error("unclosed string");
                    char c = _s[_i++];
                    if (c == '"') return sb.ToString();
                    if (c != '\\') { sb.Append(c); continue; }
                    if (AtEnd) throw Error("unclosed string");
                    char e = _s[_i++];
                    switch (e) {
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'u':
                            if (_i + 4 > _s.Length) throw Error("bad \\u escape");
                            sb.Append((char)int.Parse(_s.Substring(_i, 4), NumberStyles.HexNumber));
                            _i += 4;
                            break;
                        default: sb.Append(e); break;
                    }
                }
            }
        }

        static void Newline(StringBuilder sb, PrintSettings s, int depth)
        {
            if (s.IndentSpaces <= 0) return;
            sb.Append('\n').Append(' ', s.IndentSpaces * depth);
        }

        static void Write(StringBuilder sb, object v, PrintSettings s, int depth)
        {
            var inv = CultureInfo.InvariantCulture;
            switch (v) {
                case null: sb.Append("null"); return;
                case string str: WriteString(sb, str); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case char ch: WriteString(sb, ch.ToString()); return;
                case float f: WriteReal(sb, f, f.ToString("R", inv), s); return;
                case double d: WriteReal(sb, d, d.ToString("R", inv), s); return;
                case decimal m: WriteReal(sb, (double)m, m.ToString(inv), s); return;
                case Enum e: WriteString(sb, e.ToString()); return;
                case IDictionary dict: {
                    var keys = new ArrayList();
                    foreach (var k in dict.Keys) keys.Add(Convert.ToString(k, inv));
                    keys.Sort(StringComparer.Ordinal);
                    var byName = new Hashtable();
                    foreach (DictionaryEntry de in dict) byName[Convert.ToString(de.Key, inv)] = de.Value;
                    sb.Append('{');
                    for (int i = 0; i < keys.Count; i++) {
                        if (i > 0) sb.Append(',');
                        Newline(sb, s, depth + 1);
                        string key = (string)keys[i];
                        if (IsBareKey(key)) sb.Append(key); else WriteString(sb, key);
                        sb.Append(s.IndentSpaces > 0 ? ": " : ":");
                        Write(sb, byName[key], s, depth + 1);
                    }
                    if (keys.Count > 0) Newline(sb, s, depth);
                    sb.Append('}');
                    return;
                }
                case IEnumerable list: {
                    sb.Append('[');
                    int n = 0;
                    foreach (var item in list) {
                        if (n++ > 0) sb.Append(',');
                        Newline(sb, s, depth + 1);
                        Write(sb, item, s, depth + 1);
                    }
                    if (n > 0) Newline(sb, s, depth);
                    sb.Append(']');
                    return;
                }
            }
            if (v is IConvertible && v.GetType().IsPrimitive) {
                sb.Append(Convert.ToString(v, inv));
                return;
            }
            WriteString(sb, Convert.ToString(v, inv));
        }

        static void WriteReal(StringBuilder sb, double d, string text, PrintSettings s)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) { sb.Append('0'); return; }
            if (s.MaxFloatDoubleDecimalDigits >= 0)
                text = System.Math.Round(d, System.Math.Min(15, s.MaxFloatDoubleDecimalDigits)).ToString("R", CultureInfo.InvariantCulture);
            if (text.IndexOfAny(new[] { '.', 'e', 'E' }) < 0) text += ".0";
            sb.Append(text);
        }

        static bool IsBareKey(string key)
        {
            if (key.Length == 0 || key == "true" || key == "false" || key == "null") return false;
            foreach (char c in key)
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '.' || c == '-' || c == '+')) return false;
            return true;
        }

        static void WriteString(StringBuilder sb, string str)
        {
            sb.Append('"');
            foreach (char c in str) {
                switch (c) {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
