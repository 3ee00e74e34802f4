using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ObvaRo.Util {
    /// <summary>
    /// Wraps one named value under one key and writes the default if the value is missing, so later
    /// reads find it.
    /// </summary>
    [ComVisible(false)]
    public class RegistryKeyValue {
        public const int CURRENT_USER = 0;
        public const int LOCAL_MACHINE = 1;

        protected string name;
        protected RegistryKey regKey;
        protected bool writeable;
        protected Object defaultValue;

        //Constructor is given the registry key to operate on.
        public RegistryKeyValue(int keyType, string initKey, string initName, Object initDefaultValue, bool initWriteable) {
            this.name = initName;
            this.writeable = initWriteable;
            this.defaultValue = initDefaultValue;
            switch (keyType) {
                case CURRENT_USER:
                    // Opened writable for CURRENT_USER even when initWriteable is false; writeable
                    // only gates the Value setter.
                    regKey = Registry.CurrentUser.OpenSubKey(initKey, true);
                    if (regKey == null) {
                        //It didn't exist and it has now been created.                    
                        regKey = Registry.CurrentUser.CreateSubKey(initKey);
                        regKey.SetValue(this.name, defaultValue);
                    } else {
                        Object regVal = regKey.GetValue(name);
                        if (regVal == null)
                            regKey.SetValue(name, defaultValue);
                    }
                    break;
                case LOCAL_MACHINE:
                    // Writing to LOCAL_MACHINE may be refused, so the key falls back to read-only.
                    bool readOnly = false;
                    try {
                        regKey = Registry.LocalMachine.OpenSubKey(initKey, true);
                        if (regKey == null) {
                            regKey = Registry.LocalMachine.CreateSubKey(initKey);
                            regKey.SetValue(this.name, defaultValue);
                        }
                    } catch (SecurityException) {
                        //Most probably only have Read permission
                        regKey = Registry.LocalMachine.OpenSubKey(initKey, false);
                        readOnly = true;
                    }
                    // If the fallback key is read-only and the value is missing, the default is not
                    // written and reads fall back to it.
                    Object regVal2 = regKey == null ? null : regKey.GetValue(name);
                    if (regVal2 == null && regKey != null && !readOnly) {
                        regKey.SetValue(name, defaultValue);
                    }
                    break;
                default:
                    throw new Exception("Invalid registry key type.");
            }
        }

        //Default property to read the value of the tag
        public Object Value {
            get {
                // Only the LOCAL_MACHINE path can leave regKey null, when the read-only open finds
                // no key.
                if (regKey == null)
                    return null;
                Object regValue = regKey.GetValue(name);
                if (regValue == null)
                    regValue = defaultValue;
                return regValue;
            }
            set {
                // Writes to a non-writeable value are silently ignored.
                if (this.writeable)
                    regKey.SetValue(name, value);
            }
        }

        //Properties to read the value as an int or a boolean if this is appropriate
        public bool BooleanValue {
            get {
                // True only if the stored value equals "True", case-sensitive; a stored bool or
                // "true" gives false.
                if (Value.Equals(true.ToString()))
                    return true;
                else
                    return false;
            }
        }

        public int IntValue {
            get {
                return Convert.ToInt32(Value);
            }
        }

        public void Delete() {
            // Throws if the value is absent or the key was opened read-only.
            regKey.DeleteValue(name);
        }
    }
}
