// Stand-in for Xamarin.Essentials Preferences: the values are kept in DEVICE_HOME/preferences,
// one "key<TAB>value" line each, so they survive a restart as on a phone.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        /// <summary>
        /// Values live in a plain file under the app folder, not in the platform preference store
        /// that Xamarin.Essentials uses.
        /// </summary>
        static string StorePath => Path.Combine(FileSystem.AppDataDirectory, "preferences");

        static Dictionary<string, string> Load() =>
            File.Exists(StorePath)
                ? File.ReadAllLines(StorePath).Select(line => line.Split(new[] { '\t' }, 2)).ToDictionary(pair => pair[0], pair => pair[1])
                : new Dictionary<string, string>();

        static void Store(string key, string value)
        {
            var values = Load();
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
            File.WriteAllLines(StorePath, values.Select(pair => pair.Key + "\t" + pair.Value));
        }

        static string Find(string key) => Load().TryGetValue(key, out var value) ? value : null;

        public static string Get(string key, string defaultValue) => Find(key) ?? defaultValue;

        public static int Get(string key, int defaultValue) =>
            Find(key) is string value ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) =>
            Find(key) is string value ? DateTime.FromBinary(long.Parse(value, CultureInfo.InvariantCulture)) : defaultValue;

        public static void Set(string key, string value) => Store(key, value);

        public static void Set(string key, int value) => Store(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => Store(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        public static void Remove(string key) => Store(key, null);
    }
}
