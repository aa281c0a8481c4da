// Stand-in for the SimpleJSON single-file library, which no package registry serves. It holds only the
// members that CloudEye calls (JSON.Parse, the string indexer, AsInt, AsFloat) over a small but
// complete parser of JSON objects, arrays, strings, numbers, true, false and null.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly object value;
        internal JSONNode(object value) { this.value = value; }

        /// <summary>The member of an object by name, or an empty node when there is none.</summary>
        public JSONNode this[string key]
        {
            get
            {
                var obj = value as Dictionary<string, JSONNode>;
                // A missing key, or any node that is not an object, gives an empty node here that
                // reads as 0 through AsInt and AsFloat. In the library, a missing key on an object
                // gives a placeholder node instead, and a string key on a node that is not an
                // object gives null.
                return obj != null && obj.TryGetValue(key, out var node) ? node : new JSONNode(null);
            }
        }

        public int AsInt => (int)AsDouble;
        public float AsFloat => (float)AsDouble;

        double AsDouble
        {
            get
            {
                if (value is double d) return d;
                if (value is bool b) return b ? 1 : 0;
                return double.TryParse(value as string, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }
        }
    }

    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            int pos = 0;
            var node = ParseValue(text, ref pos);
            SkipSpace(text, ref pos);
            if (pos != text.Length) throw new FormatException("Unexpected text after JSON value at " + pos);
            return node;
        }

        static void SkipSpace(string s, ref int pos)
        {
            while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
        }

        static void Expect(string s, ref int pos, char c)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length || s[pos] != c) throw new FormatException("Expected '" + c + "' at " + pos);
            pos++;
        }

        static JSONNode ParseValue(string s, ref int pos)
        {
            SkipSpace(s, ref pos);
            if (pos >= s.Length) throw new FormatException("Unexpected end of JSON");
            char c = s[pos];
            if (c == '{')
            {
                var obj = new Dictionary<string, JSONNode>();
                pos++;
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == '}') { pos++; return new JSONNode(obj); }
                while (true)
                {
                    SkipSpace(s, ref pos);
                    string key = ParseString(s, ref pos);
                    Expect(s, ref pos, ':');
                    obj[key] = ParseValue(s, ref pos);
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, '}');
                    return new JSONNode(obj);
                }
            }
            if (c == '[')
            {
                var list = new List<JSONNode>();
                pos++;
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ']') { pos++; return new JSONNode(list); }
                while (true)
                {
                    list.Add(ParseValue(s, ref pos));
                    SkipSpace(s, ref pos);
                    if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                    Expect(s, ref pos, ']');
                    return new JSONNode(list);
                }
            }
            if (c == '"') return new JSONNode(ParseString(s, ref pos));
            if (Word(s, ref pos, "true")) return new JSONNode(true);
            if (Word(s, ref pos, "false")) return new JSONNode(false);
            if (Word(s, ref pos, "null")) return new JSONNode(null);
            int start = pos;
            while (pos < s.Length && "+-0123456789.eE".IndexOf(s[pos]) >= 0) pos++;
            if (!double.TryParse(s.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double number))
                throw new FormatException("Bad JSON value at " + start);
            return new JSONNode(number);
        }

        static bool Word(string s, ref int pos, string word)
        {
            if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
            pos += word.Length;
            return true;
        }

        static string ParseString(string s, ref int pos)
        {
            Expect(s, ref pos, '"');
            var sb = new StringBuilder();
            while (pos < s.Length && s[pos] != '"')
            {
                char c = s[pos++];
                if (c != '\\') { sb.Append(c); continue; }
                if (pos >= s.Length) break;
                char e = s[pos++];
                switch (e)
                {
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                        pos += 4;
                        break;
                    default: sb.Append(e); break;
                }
            }
            Expect(s, ref pos, '"');
            return sb.ToString();
        }
    }
}
