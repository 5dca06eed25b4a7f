// Stand-in for Xamarin.Essentials: Preferences and SecureStorage kept as JSON files in StandIn.DataFolder.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    internal class KeyValueFile
    {
        private readonly string _name;
        private readonly object _lock = new object();
        private Dictionary<string, string> _values;

        public KeyValueFile(string name)
        {
            _name = name;
        }

        private string FilePath => Path.Combine(StandIn.DataFolder, _name);

        private Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                    _values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
                        : new Dictionary<string, string>();
                return _values;
            }
        }

        public void Reload()
        {
            lock (_lock)
                _values = null;
        }

        public string Get(string key)
        {
            lock (_lock)
                return Values.TryGetValue(key, out var value) ? value : null;
        }

        public bool ContainsKey(string key)
        {
            lock (_lock)
                return Values.ContainsKey(key);
        }

        public void Set(string key, string value)
        {
            lock (_lock)
            {
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
            }
        }

        public bool Remove(string key)
        {
            lock (_lock)
            {
                var removed = Values.Remove(key);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
                return removed;
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                Values.Clear();
                File.WriteAllText(FilePath, "{}");
            }
        }
    }

    public static class Preferences
    {
        private static readonly KeyValueFile _file = new KeyValueFile("preferences.json");

        internal static void Reload() => _file.Reload();

        public static bool ContainsKey(string key) => _file.ContainsKey(key);

        public static void Remove(string key) => _file.Remove(key);

        public static void Clear() => _file.Clear();

        public static string Get(string key, string defaultValue) => _file.Get(key) ?? defaultValue;

        public static bool Get(string key, bool defaultValue) => _file.Get(key) is string s ? bool.Parse(s) : defaultValue;

        public static int Get(string key, int defaultValue) => _file.Get(key) is string s ? int.Parse(s, CultureInfo.InvariantCulture) : defaultValue;

        public static long Get(string key, long defaultValue) => _file.Get(key) is string s ? long.Parse(s, CultureInfo.InvariantCulture) : defaultValue;

        public static double Get(string key, double defaultValue) => _file.Get(key) is string s ? double.Parse(s, CultureInfo.InvariantCulture) : defaultValue;

        public static DateTime Get(string key, DateTime defaultValue) => _file.Get(key) is string s ? DateTime.FromBinary(long.Parse(s, CultureInfo.InvariantCulture)) : defaultValue;

        public static void Set(string key, string value) => _file.Set(key, value);

        public static void Set(string key, bool value) => _file.Set(key, value.ToString());

        public static void Set(string key, int value) => _file.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, long value) => _file.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, double value) => _file.Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, DateTime value) => _file.Set(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept unencrypted in a JSON file; the real SecureStorage encrypts them with
        /// the platform key store.
        /// </summary>
        private static readonly KeyValueFile _file = new KeyValueFile("securestorage.json");

        internal static void Reload() => _file.Reload();

        public static Task<string> GetAsync(string key) => Task.FromResult(_file.Get(key));

        public static Task SetAsync(string key, string value)
        {
            // A null value removes the key here; the real SecureStorage.SetAsync throws
            // ArgumentNullException.
            _file.Set(key, value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => _file.Remove(key);

        public static void RemoveAll() => _file.Clear();
    }
}
