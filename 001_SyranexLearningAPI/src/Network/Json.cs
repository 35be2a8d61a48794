/*
 * Converts between JSON text and plain .NET values by recursive descent over one string and one
 * index passed by ref. ParseValue looks at the first non-space character and hands off to the
 * object, array, string, number or literal reader, and each reader leaves the index just past what
 * it consumed. JsonDecode then requires that only whitespace remains. It turns the parser's
 * FormatException and index errors into null. Encoding walks the value recursively into a single
 * StringBuilder.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Syranex.LearningAPI.Network
{
    /// <summary>
    /// JSON text to and from Hashtable (objects), ArrayList (arrays), string, float (numbers), bool and null.
    /// JsonDecode returns null when the text is not valid JSON.
    /// </summary>
    public static class Json
    {
        public static object JsonDecode(string json)
        {
            if (json == null) return null;
            int i = 0;
            try
            {
                // Empty or all-space text also gives null, because ParseValue reads past the end
                // and that error is caught. The literal null decodes to null as well, so a caller
                // cannot tell it apart from a failure.
                object value = ParseValue(json, ref i);
                SkipSpace(json, ref i);
                // Text after a complete value, such as '{} x' or '1 2', leaves i short of the
                // length, so the whole result is null.
                return i == json.Length ? value : null;
            }
            catch (FormatException) { return null; }
            catch (IndexOutOfRangeException) { return null; }
            catch (ArgumentOutOfRangeException) { return null; }
        }

        public static string JsonEncode(object value)
        {
            var sb = new StringBuilder();
            Encode(value, sb);
            return sb.ToString();
        }

        static void Encode(object value, StringBuilder sb)
        {
            // The order of the tests matters. A string is also IEnumerable, and a dictionary is an
            // IEnumerable of entries, so both are caught before the general sequence branch.
            // Numbers go through IConvertible with the invariant culture, so 1.5f is written as
            // 1.5 whatever the locale.
            if (value == null) sb.Append("null");
            else if (value is string) EncodeString(value.ToString(), sb);
            else if (value is bool) sb.Append((bool)value ? "true" : "false");
            else if (value is IDictionary)
            {
                var table = (IDictionary)value;
                sb.Append('{');
                bool first = true;
                foreach (DictionaryEntry e in table)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    // Keys are written through ToString and always quoted, so a numeric key 3
                    // comes out as "3".
                    EncodeString(e.Key.ToString(), sb);
                    sb.Append(':');
                    Encode(e.Value, sb);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                sb.Append('[');
                bool first = true;
                foreach (var item in (IEnumerable)value)
                {
                    if (!first) sb.Append(',');
                    first = false;
                    Encode(item, sb);
                }
                sb.Append(']');
            }
            else if (value is IConvertible) sb.Append(((IConvertible)value).ToString(CultureInfo.InvariantCulture));
            else EncodeString(value.ToString(), sb);
        }

        static void EncodeString(string s, StringBuilder sb)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }

        static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        static object ParseValue(string s, ref int i)
        {
            SkipSpace(s, ref i);
            // Reading past the end throws IndexOutOfRangeException, which JsonDecode turns into
            // null. This is how truncated text such as '[1,' fails.
            char c = s[i];
            if (c == '{') return ParseObject(s, ref i);
            if (c == '[') return ParseArray(s, ref i);
            if (c == '"') return ParseString(s, ref i);
            if (c == '-' || char.IsDigit(c)) return ParseNumber(s, ref i);
            // Literals are matched case-sensitively by ordinal comparison, so True or NULL fall
            // through to the FormatException. Text such as 'nullx' matches null and leaves the x
            // for the caller to reject.
            if (Word(s, ref i, "true")) return true;
            if (Word(s, ref i, "false")) return false;
            if (Word(s, ref i, "null")) return null;
            throw new FormatException("Unexpected character at " + i);
        }

        static bool Word(string s, ref int i, string word)
        {
            // When fewer characters remain than the word has, the shorter remainder is compared
            // and the result is nonzero, so 'tru' at the end of the text does not match.
            if (string.CompareOrdinal(s, i, word, 0, word.Length) != 0) return false;
            i += word.Length;
            return true;
        }

        static Hashtable ParseObject(string s, ref int i)
        {
            var table = new Hashtable();
            i++;
            SkipSpace(s, ref i);
            if (s[i] == '}') { i++; return table; }
            while (true)
            {
                SkipSpace(s, ref i);
                if (s[i] != '"') throw new FormatException("Expected a key at " + i);
                string key = ParseString(s, ref i);
                SkipSpace(s, ref i);
                if (s[i++] != ':') throw new FormatException("Expected ':' at " + i);
                // A repeated key overwrites the earlier value, so {"a":1,"a":2} decodes to a table
                // holding 2 under a.
                table[key] = ParseValue(s, ref i);
                SkipSpace(s, ref i);
                char c = s[i++];
                if (c == '}') return table;
                // A trailing comma fails: after ',' the loop needs a quoted key, so {"a":1,}
                // throws.
                if (c != ',') throw new FormatException("Expected ',' or '}' at " + i);
            }
        }

        static ArrayList ParseArray(string s, ref int i)
        {
            var list = new ArrayList();
            i++;
            SkipSpace(s, ref i);
            if (s[i] == ']') { i++; return list; }
            while (true)
            {
                list.Add(ParseValue(s, ref i));
                SkipSpace(s, ref i);
                char c = s[i++];
                if (c == ']') return list;
                // After ',' ParseValue must find a value, so [1,] fails when it meets ']'.
                if (c != ',') throw new FormatException("Expected ',' or ']' at " + i);
            }
        }

        static string ParseString(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++;
            while (true)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                c = s[i++];
                switch (c)
                {
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'u': sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture)); i += 4; break;
                    // Any other escaped character stands for itself, which covers \", \\ and \/.
                    default: sb.Append(c); break;
                }
            }
        }

        static float ParseNumber(string s, ref int i)
        {
            int start = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            // Every number becomes a float, so -12.5e1 reads as -125. Integers above 16777216 lose
            // exactness; for example, 16777217 decodes as 16777216.
            return float.Parse(s.Substring(start, i - start), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
