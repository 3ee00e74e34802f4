/*
 * Primary or secondary service declaration attribute. Its raw form is the base header followed by
 * the service type UUID bytes. Its TypeUuid depends only on primary versus secondary, not on the
 * 16/128-bit split. ValueStr shows the service UUID when it is set, otherwise a hex dump of Value.
 */
using System;
using System.Collections.Generic;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class ServiceDeclarationAttribute : Attribute
    {
        /// <summary>
        /// Sets nothing: TypeUuid and ServiceTypeUuid stay null, Permission stays 0, and
        /// AttributeType takes its default, PrimaryService16.
        /// </summary>
        public ServiceDeclarationAttribute()
        {
        }

        public ServiceDeclarationAttribute(AttributeTypeEnum attributeType) : base(attributeType)
        {
            switch (attributeType)
            {
                case AttributeTypeEnum.PrimaryService16:
                case AttributeTypeEnum.PrimaryService128:
                    TypeUuid = Uuid.CreatePrimaryServiceDeclarationUuid();
                    break;

                case AttributeTypeEnum.SecondaryService16:
                case AttributeTypeEnum.SecondaryService128:
                    TypeUuid = Uuid.CreateSecondaryServiceDeclarationUuid();
                    break;

                default:
                    throw new Exception($"Wrong attribute type passed to constructor: {attributeType}");
            }

            Permission = 3;
        }

        public Uuid ServiceTypeUuid { get; set; }

        /// <summary>
        /// ServiceTypeUuid must be set; FromRaw and the Service constructor both set it.
        /// </summary>
        public override List<byte> GetRaw()
        {
            var buffer = base.GetRaw();
            buffer.AddRange(ServiceTypeUuid.Value);
            return buffer;
        }

        public override string ValueStr
        {
            get
            {
                if (ServiceTypeUuid != null)
                {
                    return $"Service type UUID = {ServiceTypeUuid}";
                }

                var sb = new System.Text.StringBuilder();
                Value.ForEach(b => { sb.Append($"{b:X2} "); });

                return sb.ToString();
            }
        }
    }
}
