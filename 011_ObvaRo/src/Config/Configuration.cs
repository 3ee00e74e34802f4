using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using ObvaRo.Util;

namespace ObvaRo.Config {
    /// <summary>
    /// The settings store. Keys are paths below HKCU\Software\ObvaRo, e.g. "ObvaRo4\&lt;MAC&gt;".
    /// </summary>
    public class Configuration {
        public const string RootKey = "Software\\ObvaRo";

        public static Configuration Provider { get; } = new Configuration();

        /// <summary>
        /// Opens a value, writing the default when it does not exist yet. localMachine keeps it
        /// under HKLM instead of HKCU.
        /// </summary>
        public ConfigValue GetOrCreateValue(string key, string name, object defaultValue, bool localMachine = false) {
            return new ConfigValue(localMachine ? RegistryKeyValue.LOCAL_MACHINE : RegistryKeyValue.CURRENT_USER,
                                   RootKey + "\\" + key, name, defaultValue);
        }

        public ConfigKey GetOrCreateKey(string key) {
            Registry.CurrentUser.CreateSubKey(RootKey + "\\" + key).Close();
            return new ConfigKey(key);
        }

        /// <summary>
        /// Settings an older version kept for all users under HKLM are copied to the user's key
        /// the first time it is used.
        /// </summary>
        public void TransferOldConfiguration(string key) {
            string path = RootKey + "\\" + key;
            using (RegistryKey oldKey = Registry.LocalMachine.OpenSubKey(path)) {
                if (oldKey == null || Registry.CurrentUser.OpenSubKey(path) != null)
                    return;
                using (RegistryKey newKey = Registry.CurrentUser.CreateSubKey(path)) {
                    foreach (string valueName in oldKey.GetValueNames())
                        newKey.SetValue(valueName, oldKey.GetValue(valueName));
                }
            }
        }
    }

    /// <summary>
    /// One named value of a key.
    /// </summary>
    public class ConfigValue : RegistryKeyValue {
        internal ConfigValue(int keyType, string key, string name, object defaultValue)
            : base(keyType, key, name, defaultValue, true) {
        }

        public string Name {
            get { return name; }
        }

        public string StringValue {
            get { return Value?.ToString(); }
        }
    }

    /// <summary>
    /// A key of the store, with the values and sub-keys it holds.
    /// </summary>
    public class ConfigKey {
        private readonly string path;

        internal ConfigKey(string path) {
            this.path = path;
        }

        /// <summary>
        /// The last part of the path.
        /// </summary>
        public string Name {
            get { return path.Substring(path.LastIndexOf('\\') + 1); }
        }

        public IEnumerable<ConfigValue> Values {
            get {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Configuration.RootKey + "\\" + path)) {
                    return key.GetValueNames().Select(n => Configuration.Provider.GetOrCreateValue(path, n, key.GetValue(n))).ToList();
                }
            }
        }

        public IEnumerable<ConfigKey> SubKeys {
            get {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Configuration.RootKey + "\\" + path)) {
                    return key.GetSubKeyNames().Select(n => new ConfigKey(path + "\\" + n)).ToList();
                }
            }
        }
    }
}
