// A stand-in for the Unity engine: PlayerPrefs, kept in the file StandIn.PlayerPrefsPath names (one
// entry a line: kind, key and value separated by tabs, with \\ \t \n \r escaped); Save writes it.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static string GetString(string key)
        {
            return GetString(key, string.Empty);
        }

        public static string GetString(string key, string defaultValue)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (values)
            {
                values[key] = value ?? string.Empty;
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            lock (values)
            {
                object value;
                return values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
            }
        }

        public static void SetInt(string key, int value)
        {
            lock (values)
            {
                values[key] = value;
            }
        }

        public static void DeleteAll()
        {
            lock (values)
            {
                values.Clear();
            }
        }

        public static void Save()
        {
            string path = StandIn.PlayerPrefsPath;
            if (string.IsNullOrEmpty(path))
            {
                // Without a path, Save keeps nothing, unlike Unity, which writes the prefs to the
                // platform's storage.
                return;
            }
            StringBuilder text = new StringBuilder();
            lock (values)
            {
                foreach (KeyValuePair<string, object> entry in values)
                {
                    text.Append(entry.Value is int ? "i" : "s").Append('\t')
                        .Append(Escape(entry.Key)).Append('\t')
                        .Append(Escape(entry.Value.ToString())).Append('\n');
                }
            }
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        internal static void Load()
        {
            lock (values)
            {
                values.Clear();
                string path = StandIn.PlayerPrefsPath;
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return;
                }
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length != 3)
                    {
                        continue;
                    }
                    string key = Unescape(parts[1]);
                    string value = Unescape(parts[2]);
                    if (parts[0] == "i")
                    {
                        values[key] = int.Parse(value);
                    }
                    else
                    {
                        values[key] = value;
                    }
                }
            }
        }

        static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string text)
        {
            StringBuilder result = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length)
                {
                    char next = text[++i];
                    result.Append(next == 't' ? '\t' : next == 'n' ? '\n' : next == 'r' ? '\r' : next);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }
}
