/*
 * Parses flat plugin strings into dictionaries: ';' separates pairs, the first ':' separates key
 * from value, and '|' separates records in array strings.
 */
using System;
using System.Collections.Generic;

namespace RalviTra.Library.Utilities
{
    public static class ObjectPluginSerializer
    {
        private const char PairSplitCharacter = ';';
        private const char ValueSplitCharacter = ':';
        private const char ArraySplitCharacter = '|';

        public static Dictionary<string,string> Deserialize(string content)
        {
            var entries = content.Split(PairSplitCharacter);
            var result = new Dictionary<string, string>(entries.Length);

            foreach (var entry in entries)
            {
                // A count of 2 splits only at the first ':', so "a:b:c" gives key "a" and value
                // "b:c"; entries without ':', such as an empty trailing one, are skipped.
                var values = entry.Split(new[] { ValueSplitCharacter }, 2);
                if (values.Length != 2)
                    continue;

                // A repeated key makes Add throw.
                result.Add(values[0], values[1]);
            }

            return result;
        }

        public static List<Dictionary<string, string>> DeserializeArrayString(string content)
        {
            var entries = content.Split(ArraySplitCharacter);
            var result = new List<Dictionary<string, string>>(entries.Length);

            foreach (var entry in entries)
            {
                var dict = Deserialize(entry);

                // Records that yield no pairs are dropped, so an input of "|" returns an empty
                // list.
                if(dict.Count == 0)
                    continue;

                result.Add(dict);
            }
            return result;
        }
    }
}
