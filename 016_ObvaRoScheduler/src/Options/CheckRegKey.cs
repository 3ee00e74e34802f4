/*
 * Copies the values of the "Schedular" key under HKCU\Software\ObvaRo into a new "Scheduler" key,
 * then deletes the "Schedular" key.
 */
using Microsoft.Win32;

namespace ObvaRo.Scheduler.Options {
    public class CheckRegKey {
        public static void DoCheck() {
            RegistryKey oldKey = Registry.CurrentUser.OpenSubKey("Software\\ObvaRo\\Schedular");
            if (oldKey == null) return;

            RegistryKey newKey = Registry.CurrentUser.OpenSubKey("Software\\ObvaRo\\Scheduler");
            // Values are copied only when the "Scheduler" key does not exist yet. If it already
            // exists, it is left as it is and the "Schedular" values are discarded.
            if (newKey == null) {
                newKey = Registry.CurrentUser.CreateSubKey("Software\\ObvaRo\\Scheduler");
                foreach (string valueName in oldKey.GetValueNames())
                    newKey.SetValue(valueName, oldKey.GetValue(valueName));
            }
            Registry.CurrentUser.DeleteSubKeyTree("Software\\ObvaRo\\Schedular");
        }
    }
}
