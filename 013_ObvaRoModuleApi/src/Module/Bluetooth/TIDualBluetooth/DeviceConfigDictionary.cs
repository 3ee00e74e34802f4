/*
 * Wraps a key/value store kept on the Bluetooth module and reached through stack controller
 * commands, with keys and values sent as ASCII. The constructor locks the module, scans every key
 * slot, adds the ActiveConfig key if it is missing, and always releases the lock. SetValue and
 * GetValue send their commands without taking the lock.
 */
using System.Collections.Generic;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    /// <summary>Key/value store on the device for storing configurations</summary>
    public class DeviceConfigDictionary
    {
        public enum DeviceConfigKey { ActiveConfig = 0,  StoredConfig = 1 }
        
        private readonly TIDualBluetooth btModule;
        /// <summary>
        /// GetKeys asks for slots 0 through 4.
        /// </summary>
        public const int maximumNumberOfSlots = 5;
        
        public DeviceConfigDictionary(TIDualBluetooth btModule)
        {
            this.btModule = btModule;
            // The slot scan and the key creation run as one locked sequence, and the finally block
            // releases the lock even if a command throws.
            btModule.LockModule();
            try
            {
                if (!this.GetKeys().Contains(DeviceConfigKey.ActiveConfig.ToString()))
                {
                    this.AddKey(DeviceConfigKey.ActiveConfig);
                }
            }
            finally
            {
                btModule.ReleaseModule();
            }
        }

        private IList<string> GetKeys()
        {
            var keys = new List<string>();
            for (var i = 0; i < maximumNumberOfSlots; ++i)
            {
                var key = GetKey(i);
                // An empty reply marks an unused slot.
                if (!string.IsNullOrEmpty(key)) keys.Add(key);
            }
            return keys;
        }

        private string GetKey(int index)
        {
            // The slot index is sent as a single byte.
            var res = btModule.SendStackControllerCommand(TIDualBluetooth.StackControllerCommand.StackCmdGetKey, new[] {(byte) index});
            // The reply is decoded without trimming, so the constructor's Contains check needs the
            // exact key text.
            return Encoding.ASCII.GetString(res);
        }

        private int AddKey(DeviceConfigKey deviceConfigKey)
        {
            var data = Encoding.ASCII.GetBytes(deviceConfigKey.ToString());
            var res =  btModule.SendStackControllerCommand(TIDualBluetooth.StackControllerCommand.StackCmdAddtKey, data);
            // The module replies with the slot index in the first byte, and the constructor
            // ignores it.
            return res[0]; //Index of key slot returned
        }

        public void SetValue(DeviceConfigKey deviceConfigKey, string value)
        {
            value = value ?? ""; //If value is null, set to empty string
            var data = new List<byte>();
            data.AddRange(Encoding.ASCII.GetBytes(deviceConfigKey.ToString()));
            // The payload is the key, a zero byte, then the value, so ActiveConfig with "abc"
            // sends "ActiveConfig\0abc".
            data.Add(0); //Zero delimiter
            data.AddRange(Encoding.ASCII.GetBytes(value));
            btModule.SendStackControllerCommand(TIDualBluetooth.StackControllerCommand.StackCmdSetValue, data.ToArray());
        }

        public string GetValue(DeviceConfigKey deviceConfigKey)
        {
            var data = Encoding.ASCII.GetBytes(deviceConfigKey.ToString());
            var res = btModule.SendStackControllerCommand(TIDualBluetooth.StackControllerCommand.StackCmdGetValue, data);
            // Trim removes surrounding whitespace from the decoded reply.
            return Encoding.ASCII.GetString(res).Trim();
        }
    }
}
