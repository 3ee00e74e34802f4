/*
 * Holds a device's services and converts each service's raw Attribute rows into GattAttribute
 * arrays in place. Conversion walks each service's non-null rows in order and hands every row the
 * entry converted just before it. It resolves include declarations against the whole table by
 * start handle, so all services must be in Table before conversion. Both conversion methods build
 * the same array: one filters out nulls first, and the other keeps a separate write index.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    public class ServiceTable
    {
        public ServiceTable()
        {
            Table = new List<Service>();
        }

        public List<Service> Table { get; set; }

        /// <summary>
        /// Passes the same offset to each service's ShiftService.
        /// </summary>
        public void ShiftServices(int offset)
        {
            foreach (var service in Table)
                service.ShiftService(offset);
        }

        /// <summary>
        /// Convert each of the services in the table into the correct format where each attribute now becomes a GattAttribute.
        /// </summary>
        public void ConvertAttributesToDualBTModuleFormat2()
        {
            foreach (var service in Table)
            {
                // Null slots are dropped, so index i and the previous entry always refer to
                // non-null rows.
                var attributes = service.Attributes.Where(x => x != null).Select(x => x).ToArray();
                var gattAttributes = new GattAttribute[attributes.Length];
                for (int i = 0; i < attributes.Length; i++)
                {
                    var att = attributes[i];
                    if (att.Uuid.Count == 2 && att.Uuid[0] == 0x02 && att.Uuid[1] == 0x28)
                    {
                        // Include data starts with the included service's handle, low byte first.
                        // For example, Data {0x20, 0x00, ...} gives 0x0020, which is matched
                        // against StartHandle; Find yields null when no service starts there.
                        var offset = att.Data[0] + (att.Data[1] << 8);
                        var includedService = Table.Find(x => x.StartHandle == offset);
                        gattAttributes[i] = new IncludeService(att.Handle, includedService);
                    }
                    else
                        gattAttributes[i] = att.ConvertToDualBTModuleFormat(i > 0 ? gattAttributes[i - 1] : null);
                }
                // Replaces any earlier conversion result for this service.
                service.GattAttributes = gattAttributes;
            }
        }

        /// <summary>
        /// The array is sized by the non-null count and filled in the same dense order. Each
        /// attribute converts itself given the previous converted entry.
        /// </summary>
        public void ConvertAttributesToDualBTModuleFormat()
        {
            for(int i = 0; i < Table.Count; i++)
            { 
                 Table[i].GattAttributes = new GattAttribute[Table[i].Attributes.Where(x => x != null).Select(x => x).ToArray().Length];
                int k = 0;
                // j walks every slot including nulls, while k counts only filled slots, matching
                // the dense array sized above.
                for (int j = 0; j < Table[i].Attributes.Length; j++)
                {
                    if (Table[i].Attributes[j] != null)
                    {
                        if (Table[i].Attributes[j].Uuid.Count == 2 && Table[i].Attributes[j].Uuid[0] == 0x02 && Table[i].Attributes[j].Uuid[1] == 0x28)
                        {
                            var offset = Table[i].Attributes[j].Data[0] + (Table[i].Attributes[j].Data[1] << 8);
                            var includedService = Table.Find(x => x.StartHandle == offset);
                            Table[i].GattAttributes[k] = new IncludeService(Table[i].Attributes[j].Handle, includedService);
                        }
                        else
                            Table[i].GattAttributes[k] = Table[i].Attributes[j].ConvertToDualBTModuleFormat(k > 0 ? Table[i].GattAttributes[k - 1] : null);
                        k++;
                    }
                }
            }
        }        
    }
}
