/*
 * Keeps string settings in one JSON file under the local application data folder. The first read
 * loads the whole file into a static dictionary, or starts an empty one when there is no file;
 * later reads are served from memory. Every write updates the dictionary and then rewrites the
 * whole file, so the file mirrors the cache after each set. Each property stores its value under
 * its own name and falls back to a default when that key is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MyCar.Helpers
{
    /// <summary>
    /// The user's stored settings, kept in a small JSON file so they survive a restart.
    /// </summary>
    public static class Settings
    {
        public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MyCar.settings.json");

        static Dictionary<string, string> values;

        static string GetValueOrDefault(string key, string defaultValue)
        {
            if (values == null)
                values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            return values.TryGetValue(key, out var value) ? value : defaultValue;
        }

        static void AddOrUpdateValue(string key, string value)
        {
            // Loads the cache first if nothing has been read yet, so a write made before any read
            // keeps the other saved keys instead of replacing the file with this one key.
            GetValueOrDefault(key, null);
            values[key] = value;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        public static string AccessToken
        {
            get => GetValueOrDefault(nameof(AccessToken), string.Empty);
            set => AddOrUpdateValue(nameof(AccessToken), value);
        }

        public static string Email
        {
            get => GetValueOrDefault(nameof(Email), string.Empty);
            set => AddOrUpdateValue(nameof(Email), value);
        }

        public static string Password
        {
            get => GetValueOrDefault(nameof(Password), string.Empty);
            set => AddOrUpdateValue(nameof(Password), value);
        }

        public static string Lang
        {
            get => GetValueOrDefault(nameof(Lang), "en");
            set => AddOrUpdateValue(nameof(Lang), value);
        }

        public static FlowDirection FlowDirection
        {
            // The value is stored as the enum member's name, for example "RightToLeft"; a stored
            // text that names no member makes Enum.Parse throw.
            get => (FlowDirection)Enum.Parse(typeof(FlowDirection), GetValueOrDefault(nameof(FlowDirection), nameof(FlowDirection.LeftToRight)));
            set => AddOrUpdateValue(nameof(FlowDirection), value.ToString());
        }

        public static string LastCheckAuth
        {
            get => GetValueOrDefault(nameof(LastCheckAuth), string.Empty);
            set => AddOrUpdateValue(nameof(LastCheckAuth), value);
        }
    }
}
