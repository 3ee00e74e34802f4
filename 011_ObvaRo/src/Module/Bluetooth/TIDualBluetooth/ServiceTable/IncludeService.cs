/*
 * Serializes an include declaration, which refers to another service's Id instead of carrying a
 * UUID; the handle, type and permission bytes match GattAttribute.GetRaw.
 */
using System;
using System.Collections.Generic;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class IncludeService : GattAttribute
    {
        public IncludeService(ushort handle, Service service) : base(handle, AttributeType.IncludeDefinition)
        {
            Service = service;
        }

        protected Service Service { get; set; }

        public override byte[] GetRaw()
        {
            var result = new List<byte>();
            result.AddRange(BitConverter.GetBytes(Handle));
            result.Add((byte)AttType);
            result.Add(0x03); //Permissions.
            // Needs a non-null Service; ServiceTable passes whatever Table.Find returned.
            result.AddRange(BitConverter.GetBytes(Service.Id));
            return result.ToArray();
        }
    }
}
