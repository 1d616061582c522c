/*
 * Converts between JSON text and a non-generic object graph of Hashtable, ArrayList, double,
 * string, bool and null. JsonDecode hands the text to a Parser, which moves one shared index
 * through it by recursive descent. TryParseValue dispatches on the next character, and objects and
 * arrays both use TryParseItems for their brackets and commas. Any failure comes back up as false,
 * and JsonDecode then returns null. JsonEncode walks a value recursively: WriteValue picks a
 * branch by runtime type, and WriteString quotes and escapes every string and key.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace RalviTra.Library.IO
{
    /// <summary>
    /// Small JSON reader and writer over the non-generic collections: objects are Hashtables,
    /// arrays are ArrayLists, every number is a double. Callers read numbers back with
    /// int.Parse(value.ToString()) and the like, so whole numbers print without a fraction.
    /// </summary>
    public static class MiniJSON
    {
        /// <summary>
        /// Parses a JSON text into Hashtable, ArrayList, double, string, bool or null. Returns null
        /// when the text is not valid JSON (including trailing characters after the value).
        /// </summary>
        public static object JsonDecode(string json)
        {
            // Null text, invalid text and the literal null all return null, so a caller cannot
            // tell them apart from the result alone.
            if (json == null)
            {
                return null;
            }

            var parser = new Parser(json);
            object value;
            // AtEnd skips trailing white space first, so '5 ' decodes to 5.0, while '5 x' or '{}
            // {}' returns null.
            if (!parser.TryParseValue(out value) || !parser.AtEnd())
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Writes a value as compact JSON. Dictionaries become objects (keys through ToString),
        /// lists and arrays become arrays, numbers use the invariant culture, other objects are
        /// written as their ToString() text.
        /// </summary>
        public static string JsonEncode(object json)
        {
            var builder = new StringBuilder();
            WriteValue(builder, json);
            return builder.ToString();
        }

        private static void WriteValue(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string)
            {
                WriteString(builder, (string)value);
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                var first = true;
                builder.Append('{');
                // Pairs come out in the dictionary's enumeration order, which for a Hashtable is
                // not insertion order. Keys go through ToString, so an int key 3 is written as
                // "3".
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }

                    WriteString(builder, entry.Key.ToString());
                    builder.Append(':');
                    WriteValue(builder, entry.Value);
                    first = false;
                }

                builder.Append('}');
            }
            else if (value is IList)
            {
                var first = true;
                builder.Append('[');
                foreach (var item in (IList)value)
                {
                    if (!first)
                    {
                        builder.Append(',');
                    }

                    WriteValue(builder, item);
                    first = false;
                }

                builder.Append(']');
            }
            else if (value is float)
            {
                // "R" keeps enough digits to read back the same value, e.g. 0.1f prints 0.1 and 2f
                // prints 2, with no fraction.
                builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is double)
            {
                builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is int || value is long)
            {
                // The invariant culture prints plain digits with a leading minus sign and no group
                // separators, e.g. -1200 stays -1200.
                builder.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else
            {
                // Numeric types other than float, double, int and long, such as short, byte or
                // decimal, land here and are written as quoted strings, e.g. (short)3 becomes "3".
                WriteString(builder, value.ToString());
            }
        }

        private static void WriteString(StringBuilder builder, string text)
        {
            builder.Append('"');
            // Only the quote, the backslash and control characters below a space are escaped;
            // everything else, including non-ASCII letters, is copied as it is.
            foreach (var c in text)
            {
                switch (c)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append("\\\\");
                        break;
                    case '\b':
                        builder.Append("\\b");
                        break;
                    case '\f':
                        builder.Append("\\f");
                        break;
                    case '\n':
                        builder.Append("\\n");
                        break;
                    case '\r':
                        builder.Append("\\r");
                        break;
                    case '\t':
                        builder.Append("\\t");
                        break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }

            builder.Append('"');
        }

        /// <summary>
        /// Recursive-descent reader over one JSON text.
        /// </summary>
        private sealed class Parser
        {
            /// <summary>
            /// _index is the one cursor that every Try method shares: each method starts at its
            /// token's first character and leaves _index just past what it read. After a failure,
            /// _index stays wherever reading stopped, and JsonDecode then discards the parser.
            /// </summary>
            private readonly string _json;
            private int _index;

            public Parser(string json)
            {
                _json = json;
            }

            public bool AtEnd()
            {
                SkipWhiteSpace();
                return _index == _json.Length;
            }

            public bool TryParseValue(out object value)
            {
                value = null;
                SkipWhiteSpace();
                // Running out of text where a value is due fails, as with an empty string or
                // '[1,'.
                if (_index == _json.Length)
                {
                    return false;
                }

                var c = _json[_index];
                switch (c)
                {
                    case '{':
                        return TryParseObject(out value);
                    case '[':
                        return TryParseArray(out value);
                    case '"':
                        string text;
                        var parsed = TryParseString(out text);
                        value = text;
                        return parsed;
                    case 't':
                        // The value is set before the word is checked; if the word does not match,
                        // false is returned and the value is not used.
                        value = true;
                        return TryReadWord("true");
                    case 'f':
                        value = false;
                        return TryReadWord("false");
                    case 'n':
                        value = null;
                        return TryReadWord("null");
                    default:
                        // A number must start with a minus sign or a digit, so '+1' and '.5' fail
                        // here.
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return TryParseNumber(out value);
                        }
                        return false;
                }
            }

            private bool TryParseObject(out object value)
            {
                var table = new Hashtable();
                value = table;
                return TryParseItems('}', () =>
                {
                    SkipWhiteSpace();
                    string key;
                    object item;
                    // Keys must be quoted strings: an unquoted key, or a trailing comma before
                    // '}', fails at this check.
                    if (_index == _json.Length || _json[_index] != '"' || !TryParseString(out key))
                    {
                        return false;
                    }

                    SkipWhiteSpace();
                    if (_index == _json.Length || _json[_index] != ':')
                    {
                        return false;
                    }
                    _index++;

                    // TryParseValue itself skips the white space between the colon and the value.
                    if (!TryParseValue(out item))
                    {
                        return false;
                    }

                    // A repeated key keeps the last value.
                    table[key] = item;
                    return true;
                });
            }

            private bool TryParseArray(out object value)
            {
                var list = new ArrayList();
                value = list;
                // Each call reads one element; TryParseItems consumes the comma or closing bracket
                // between elements.
                return TryParseItems(']', () =>
                {
                    object item;
                    if (!TryParseValue(out item))
                    {
                        return false;
                    }

                    list.Add(item);
                    return true;
                });
            }

            /// <summary>
            /// Reads the comma-separated items of an object or array, from its opening bracket to
            /// the closing one.
            /// </summary>
            private bool TryParseItems(char closing, Func<bool> tryParseItem)
            {
                // Skips the opening bracket that TryParseValue found. A closing bracket right
                // after it means an empty container, e.g. '[ ]' gives an empty ArrayList.
                _index++;
                SkipWhiteSpace();
                if (_index < _json.Length && _json[_index] == closing)
                {
                    _index++;
                    return true;
                }

                // The loop ends in one of two ways: an item fails, which ends the parse with
                // false, or the closing bracket is read. A trailing comma, as in '[1,]', fails
                // because the next item then starts with ']', which TryParseValue rejects.
                while (tryParseItem())
                {
                    SkipWhiteSpace();
                    if (_index == _json.Length)
                    {
                        return false;
                    }

                    // The character after an item is consumed whatever it is; only the closing
                    // bracket or a comma lets reading go on.
                    var next = _json[_index++];
                    if (next == closing)
                    {
                        return true;
                    }

                    if (next != ',')
                    {
                        return false;
                    }
                }

                return false;
            }

            private bool TryParseString(out string value)
            {
                value = null;
                var builder = new StringBuilder();
                // Skips the opening quote, which the callers have already checked.
                _index++;

                while (_index < _json.Length)
                {
                    var c = _json[_index++];
                    if (c == '"')
                    {
                        value = builder.ToString();
                        return true;
                    }

                    // Characters other than the backslash are copied raw, so an unescaped line
                    // break inside a string is accepted.
                    if (c != '\\')
                    {
                        builder.Append(c);
                        continue;
                    }

                    if (_index == _json.Length)
                    {
                        return false;
                    }

                    var escaped = _json[_index++];
                    switch (escaped)
                    {
                        case '"':
                        case '\\':
                        case '/':
                            builder.Append(escaped);
                            break;
                        case 'b':
                            builder.Append('\b');
                            break;
                        case 'f':
                            builder.Append('\f');
                            break;
                        case 'n':
                            builder.Append('\n');
                            break;
                        case 'r':
                            builder.Append('\r');
                            break;
                        case 't':
                            builder.Append('\t');
                            break;
                        case 'u':
                            int code;
                            if (_index + 4 > _json.Length || !int.TryParse(_json.Substring(_index, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code))
                            {
                                return false;
                            }
                            builder.Append((char)code);
                            _index += 4;
                            break;
                        default:
                            // Any other escape letter, such as \x, fails the whole parse.
                            return false;
                    }
                }

                // Text that ends before the closing quote fails.
                return false;
            }

            private bool TryParseNumber(out object value)
            {
                value = null;
                var start = _index;
                // The scan takes every character that can occur in a number, even in the wrong
                // order, and leaves the checking to double.TryParse: '1e3' gives 1000.0, while
                // '1-2' is scanned whole and then rejected.
                while (_index < _json.Length && "+-0123456789.eE".IndexOf(_json[_index]) >= 0)
                {
                    _index++;
                }

                double number;
                if (!double.TryParse(_json.Substring(start, _index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    return false;
                }

                // Every number, whole or not, is boxed as a double, e.g. 42 decodes to 42.0, whose
                // ToString is '42'.
                value = number;
                return true;
            }

            private bool TryReadWord(string word)
            {
                // Compares the next word.Length characters, so a word cut short at the end of the
                // text, such as 'tru', fails. Letters right after the word, as in 'truex', are
                // left for the caller, where they fail as a missing comma or as trailing text.
                if (string.CompareOrdinal(_json, _index, word, 0, word.Length) != 0)
                {
                    return false;
                }

                _index += word.Length;
                return true;
            }

            private void SkipWhiteSpace()
            {
                // char.IsWhiteSpace also accepts Unicode spaces beyond the four white-space
                // characters that JSON allows, e.g. a non-breaking space.
                while (_index < _json.Length && char.IsWhiteSpace(_json[_index]))
                {
                    _index++;
                }
            }
        }
    }
}
