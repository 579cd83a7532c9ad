// Stand-in for Unity's PlayerPrefs (engine stand-in): keys kept in a file in Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string loadedPath;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); }
        }

        // Each line: key, a tab, a type letter (i, f or s), a tab, the value in base 64.
        static Dictionary<string, string> Values
        {
            get
            {
                var path = FilePath;
                if (values == null || loadedPath != path)
                {
                    values = new Dictionary<string, string>();
                    loadedPath = path;
                    if (File.Exists(path))
                    {
                        foreach (var line in File.ReadAllLines(path))
                        {
                            var parts = line.Split('\t');
                            if (parts.Length == 3)
                                values[parts[0]] = parts[1] + Encoding.UTF8.GetString(Convert.FromBase64String(parts[2]));
                        }
                    }
                }
                return values;
            }
        }

        static string Get(string key, char type)
        {
            string v;
            if (Values.TryGetValue(key, out v) && v.Length > 0 && v[0] == type)
                return v.Substring(1);
            return null;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            var v = Get(key, 'i');
            return v != null ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            var v = Get(key, 'f');
            return v != null ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Get(key, 's') ?? defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = "i" + value.ToString(CultureInfo.InvariantCulture);
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = "f" + value.ToString("R", CultureInfo.InvariantCulture);
        }

        public static void SetString(string key, string value)
        {
            Values[key] = "s" + value;
        }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var pair in Values)
            {
                sb.Append(pair.Key).Append('\t').Append(pair.Value[0]).Append('\t');
                sb.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(pair.Value.Substring(1)))).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString());
        }

        // Forgets what is held in memory, so that the next read comes from the file (a new start of the program).
        internal static void Reload()
        {
            // Only Save writes the file, so keys set since the last Save are lost here, where
            // Unity also writes preferences to disk when the application quits.
            values = null;
        }
    }
}
