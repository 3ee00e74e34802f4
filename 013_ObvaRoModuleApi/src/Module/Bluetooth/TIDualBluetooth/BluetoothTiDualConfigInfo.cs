/*
 * Holds the settings for this Bluetooth module as an RfConfigInfo subclass, covering classic
 * settings (address, service name, SDP record, key reports) and low energy settings (descriptor,
 * advertising data, GATT service table). The Category, DisplayName and Description attributes
 * group and label the properties for property-grid style editing. JsonIgnore keeps every one of
 * them out of Newtonsoft JSON serialization. PostProcess fills in each service attribute's
 * TypeUuid from its XmlUuid, so a loaded service table has usable type UUIDs only after it runs.
 */
using Newtonsoft.Json;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable;
using System;
using System.ComponentModel;
using ObvaRo.Util;
using static ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.TIDualBluetooth;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
{
    public class BluetoothTiDualConfigInfo : RfConfigInfo
    {
        /// <summary>
        /// Selects which of the classic and low energy properties below apply, according to their
        /// descriptions; Mixed uses both sets.
        /// </summary>
        public enum BluetoothTypeEnum
        {
            Unknown = 0,
            Classic = 1,
            LowEnergy = 2,
            Mixed = 3
        }

        public BluetoothTiDualConfigInfo()
        {
        }

        /// <summary>
        /// The 1 to 300,000 range appears only in the description; the property itself accepts any
        /// int.
        /// </summary>
        [Category("100 - Radio Frequency"), DisplayName("9001 Auto Disconnect Time (ms)"), Description("1 to 300,000 time in ms"), JsonIgnore]
        public int AutoDisconnect { get; set; }

        [Category("200 - BT Configuration"), Description("Defines the BT configuration type"), JsonIgnore]
        public BluetoothTiDualConfigInfo.BluetoothTypeEnum BluetoothType { get; set; }

        [Category("200 - BT Configuration"), Description("BT Address to use when Bluetooth Type is Classic or Mixed"), JsonIgnore]
        public Address Address { get; set; }

        [Category("200 - BT Configuration"), Description("Byte Array containing the descriptor to use when Bluetooth Type is Low Energy or Mixed"), JsonIgnore]
        public byte[] Descriptor { get; set; }

        [Category("200 - BT Configuration"), Description("Bluetooth Service Name when Bluetooth is Classic or Mixed"), JsonIgnore]
        public string ServiceName { get; set; }

        [Category("200 - BT Configuration"), Description("Bluetooth Device Name"), JsonIgnore]
        public string DeviceName { get; set; }

        [Category("200 - BT Configuration"), Description("SDP record used fro BT Device"), JsonIgnore]
        public byte[] SdpRecord { get; set; }

        [Category("200 - BT Configuration"), Description("Bluetooth Low Energy Advertising Information"), JsonIgnore]
        public AdvertisingInfo AdvertisingInfo { get; set; }
        
        [Category("200 - BT Configuration"), Description("GATT Service Table for use when Bluetooth Type is Low Energy or Mixed"), JsonIgnore]
        public ServiceTable.ServiceTable ServiceTable { get; set; }
        
        [Category("200 - BT Configuration"), Description("Key Reports data for use when Bluetooth Type is Classic or Mixed"), JsonIgnore]
        public KeyReportData[] KeyReports { get; set; }

        [Category("300 - GATT Configuration"), Description("The GATT controller class"), JsonIgnore]
        public string ControllerClass { get; set; }

        public override void PostProcess()
        {
            // Without a service table there are no attributes to convert, so the method returns at
            // once.
            if(this.ServiceTable == null)
            {
                return;
            }
            foreach (var serv in this.ServiceTable.Services)
            {
                foreach (var attrib in serv.Attributes)
                {
                    // ToArray makes a fresh copy of XmlUuid for the new Uuid. Any earlier TypeUuid
                    // is replaced, so running PostProcess again on the same XmlUuid values gives
                    // the same result.
                    attrib.TypeUuid = new Uuid(attrib.XmlUuid.ToArray());
                }
            }
        }

    } // class BluetoothTiDualConfigInfo
} // namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth
