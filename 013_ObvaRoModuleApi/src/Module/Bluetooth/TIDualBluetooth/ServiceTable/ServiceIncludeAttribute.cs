/*
 * Include attribute that points at another Service. FromRaw fills its handle range and type UUID
 * from that service. GetRaw writes only the base header and the service's four-byte Id, so
 * building a raw form needs IncludeService to be set.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class ServiceIncludeAttribute : Attribute
    {
        public ServiceIncludeAttribute() : base(AttributeTypeEnum.IncludeDefinition)
        {
            TypeUuid = Uuid.CreateIncludeDeclarationUuid();
            Permission = 3;
        }

        public UInt16 ServiceHandle { get; set; }

        public UInt16 EndGroupHandle { get; set; }

        public Uuid ServiceTypeUuid { get; set; }

        public Service IncludeService { get; set; }

        public override List<byte> GetRaw()
        {
            var buffer = base.GetRaw();
            buffer.AddRange(BitConverter.GetBytes(IncludeService.Id));
            return buffer;
        }

        public override string ValueStr
        {
            get
            {
                // Handles show as four hex digits, as in "Inc Service: 0x0010->0x0014", and the
                // UUID is added only when it is known.
                var sb = new StringBuilder($"Inc Service: 0x{ServiceHandle:X4}->0x{EndGroupHandle:X4}");
                if (ServiceTypeUuid != null)
                {
                    sb.Append($", UUID={ServiceTypeUuid}");
                }

                return sb.ToString();
            }
        }
    }
}
