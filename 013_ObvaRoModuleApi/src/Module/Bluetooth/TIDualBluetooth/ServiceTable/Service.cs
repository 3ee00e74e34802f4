/*
 * Holds one service's attributes in an array indexed by handle minus StartHandle, so the service
 * covers Size consecutive handles from StartHandle to EndHandle. Attributes are placed by their
 * own Handle. Lookups, the parent search and the gap search all convert handles to indexes the
 * same way. ShiftService moves the whole handle range without moving any array slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class Service
    {
        /// <summary>
        /// Leaves Attributes null, so the handle-based methods need one of the other constructors
        /// or an assigned array.
        /// </summary>
        public Service()
        {
            Count = 0;
        }

        public Service(UInt16 size)
        {
            Size = size;
            Attributes = new Attribute[size];
            Count = 0;
        }

        /// <summary>
        /// Builds a service whose slot 0 is a primary declaration carrying serviceTypeUuid as its
        /// value. The 16- or 128-bit declaration type follows the UUID's length.
        /// </summary>
        public Service(ushort serviceHandle, Uuid serviceTypeUuid, UInt16 size)
        {
            var atType = serviceTypeUuid.IsUuid16
                ? Attribute.AttributeTypeEnum.PrimaryService16
                : Attribute.AttributeTypeEnum.PrimaryService128;
            ServiceDeclaration = new ServiceDeclarationAttribute(atType)
            {
                Handle = serviceHandle, ServiceTypeUuid = serviceTypeUuid,
                Value = serviceTypeUuid.Value.ToList()
            };
            StartHandle = serviceHandle;
            Attributes = new Attribute[size];
            AddAttribute(ServiceDeclaration);
            Count = 0;
            Size = size;
        }

        public Attribute[] Attributes { get; set; }

        public ServiceDeclarationAttribute ServiceDeclaration { get; set; }

        public uint Id { get; set; } = 0;

        public UInt16 StartHandle { get; set; }

        /// <summary>
        /// Last handle in the range: a start of 0x0010 with Size 5 gives 0x0014.
        /// </summary>
        public UInt16 EndHandle => (ushort)(StartHandle + Size - 1);

        public int Count { get; set; }

        public ushort Size { get; set; }

        /// <summary>
        /// Every non-null attribute moves by the same offset as StartHandle. Indexes stay relative
        /// to StartHandle, so the array and EndHandle stay consistent.
        /// </summary>
        public void ShiftService(int offset)
        {
            StartHandle = (ushort)(StartHandle + offset);
            foreach (var a in Attributes.Where(x => x != null))
            {
                a.Handle = (ushort)(a.Handle + offset);
            }
        }

        /// <summary>
        /// The attribute's Handle must already be set and lie within StartHandle..EndHandle, or the
        /// array index throws. A slot that is already taken is overwritten.
        /// </summary>
        public void AddAttribute(Attribute att)
        {
            Attributes[att.Handle - StartHandle] = att;
            Count++;
        }

        public Attribute GetAttribute(UInt16 handle)
        {
            return Attributes[handle - StartHandle];
        }

        public bool AttributeExists(UInt16 handle)
        {
            return Attributes[handle - StartHandle] != null;
        }

        public List<Attribute> FindUuid(Uuid uuid)
        {
            return (from att in Attributes where IsUuid(att, uuid) select att).ToList();
        }

        private static bool IsUuid(Attribute att, Uuid uuid)
        {
            if (att == null || uuid == null || att.TypeUuid == null)
            {
                return false;
            }

            return att.TypeUuid.Equals(uuid);
        }

        /// <summary>
        /// Matches TypeUuid bytes 0x03, 0x28, the little-endian form of the characteristic
        /// declaration type 0x2803.
        /// </summary>
        public List<Attribute> GetCharacteristDeclaration()
        {
            return Attributes
                .Where(att => att?.TypeUuid != null && att.TypeUuid.Value[0] == 0x03 && att.TypeUuid.Value[1] == 0x28)
                .ToList();
        }

        /// <summary>
        /// Walks back from the child's own slot toward slot 1, so a declaration passed in returns
        /// itself and slot 0 is never checked. Returns null when no declaration is found.
        /// </summary>
        public Attribute FindParentCharactersticDeclaration(Attribute child)
        {
            var characteristcDeclaration = Uuid.CreateCharacteristicDeclarationUuid();

            var hanlde = child.Handle;
            hanlde -= StartHandle;

            for (; hanlde > 0; hanlde--)
            {
                if (IsUuid(Attributes[hanlde], characteristcDeclaration))
                {
                    return Attributes[hanlde];
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the first run of empty slots at or after startHandle. Example: handles 0x10-0x15
        /// with 0x12, 0x13 and 0x15 empty, searched from 0x10. The first loop stops at 0x12, the
        /// second stops at the filled slot 0x14, and the gap is 0x12-0x13. A start outside the
        /// range or no empty slot gives IsGap false. A run that reaches the end stops at EndHandle.
        /// </summary>
        public AttributeGap FindAttributeGap(ushort startHandle)
        {
            var gap = new AttributeGap { IsGap = false };

            if (startHandle < StartHandle || startHandle > EndHandle)
            {
                return gap;
            }

            int i = startHandle;
            for (; i <= EndHandle; i++)
            {
                if (Attributes[i - StartHandle] == null)
                {
                    gap.StartHandle = (ushort)i;
                    gap.IsGap = true;
                    break;
                }
            }

            for (; i <= EndHandle; i++)
            {
                if (Attributes[i - StartHandle] != null)
                {
                    gap.EndHandle = (ushort)(i - 1);
                    return gap;
                }
            }

            gap.EndHandle = EndHandle;
            return gap;
        }

        public override string ToString()
        {
            return $"Service: Start handle=0x{StartHandle:X4}, end handle=0x{EndHandle:X4}";
        }

        /// <summary>
        /// A value type, so callers receive a copy.
        /// </summary>
        public struct AttributeGap
        {
            public bool IsGap { get; set; }

            public ushort StartHandle { get; set; }

            public ushort EndHandle { get; set; }
        }
    }
}
