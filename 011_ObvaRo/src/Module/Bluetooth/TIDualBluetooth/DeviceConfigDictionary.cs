/*
 * Keeps a small key/value configuration store in the Bluetooth module's stack controller, reached
 * through SendStackControllerCommand with ASCII-encoded payloads. The constructor reads the
 * up-to-five key slots while holding the module lock, and adds the ActiveConfig key if no slot
 * holds it. SetValue and GetValue then write and read values by the enum member's name.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth
{
    public class DeviceConfigDictionary
    {
        private readonly TIDualBluetooth btModule;
        /// <summary>
        /// Number of key slots that GetKeys polls, indexes 0 through 4. Each index is sent to the
        /// controller as a single byte.
        /// </summary>
        public const int maximumNumberOfSlots = 5;

        public enum DeviceConfigKey
        {
            ActiveConfig,
            StoredConfig,
        };

        public DeviceConfigDictionary( TIDualBluetooth btModule )
        {
            this.btModule = btModule;
            // The lock is released in the finally block, so a command that throws still frees the
            // module. The byte that AddKey returns is ignored here.
            btModule.LockModule();
            try
            {
                if( !GetKeys().Contains( DeviceConfigKey.ActiveConfig.ToString() ) )
                {
                    AddKey( DeviceConfigKey.ActiveConfig );
                }
            }
            finally
            {
                btModule.ReleaseModule();
            }

        }

        private IList<string> GetKeys()
        {
            var retVal = new List<string>();
            for( int count = 0; count < maximumNumberOfSlots; ++count )
            {
                var key = GetKey( count );
                // A slot that returns no bytes decodes to an empty string and is skipped, so the
                // list holds only occupied slots.
                if (!string.IsNullOrEmpty(key))
                {
                    retVal.Add( key );
                }
            }
            return retVal;

        }

        private string GetKey( int index )
        {
            var keyBytes = btModule.SendStackControllerCommand( TIDualBluetooth.StackControllerCommand.StackCmdGetKey, new[] { ( byte )index } );
            return Encoding.ASCII.GetString( keyBytes );

        }

        private int AddKey( DeviceConfigKey deviceConfigKey )
        {
            // A key is stored under its enum member name, for example the text "ActiveConfig".
            var keyBytes = Encoding.ASCII.GetBytes( deviceConfigKey.ToString() );
            return btModule.SendStackControllerCommand( TIDualBluetooth.StackControllerCommand.StackCmdAddtKey, keyBytes )[0];

        }

        public void SetValue( DeviceConfigKey deviceConfigKey, string value )
        {
            if( value == null )
            {
                value = "";
            }
            var combinedBytes = new List<byte>();
            // The payload is the key name, a zero byte as separator, then the value. For key
            // ActiveConfig and value "ab" it is "ActiveConfig", 0x00, 'a', 'b'. A null value was
            // turned into an empty string above, so the payload then ends with the separator.
            combinedBytes.AddRange( Encoding.ASCII.GetBytes( deviceConfigKey.ToString() ) );
            combinedBytes.Add( ( byte )0 );
            combinedBytes.AddRange( Encoding.ASCII.GetBytes( value ) );
            btModule.SendStackControllerCommand( TIDualBluetooth.StackControllerCommand.StackCmdSetValue, combinedBytes.ToArray() );

        }

        public string GetValue( DeviceConfigKey deviceConfigKey )
        {
            var keyBytes = Encoding.ASCII.GetBytes( deviceConfigKey.ToString() );
            var valueBytes = btModule.SendStackControllerCommand( TIDualBluetooth.StackControllerCommand.StackCmdGetValue, keyBytes );
            // Whitespace around the stored value is trimmed before it is returned.
            return Encoding.ASCII.GetString( valueBytes ).Trim();

        }
    }
}
