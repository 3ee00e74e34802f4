/*
 * Holds a GATT attribute table as an ordered list of services, each owning a run of
 * handle-numbered attributes. Lookups by handle or by type UUID walk the services in list order,
 * so the first match wins. After attributes are added or services shifted, Sanitise renumbers
 * everything from handle 1 and patches the handles embedded in characteristic and include
 * declarations. LinkIncludeServices then points each include at the service that now starts at its
 * stored handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.ServiceTable
{
    /// <summary>
    /// Generally ordered by handle, except for include services
    /// </summary>
    public class ServiceTable
    {
        /// <summary>
        /// The Services setter replaces this list wholesale, and its order drives every search and
        /// the renumbering.
        /// </summary>
        List<Service> services;

        public ServiceTable()
        {
            services = new List<Service>();
        }

        public List<Service> Services
        {
            get { return services; }
            set { services = value; }
        }

        public Attribute FindAttribute(UInt16 handle)
        {
            foreach (var s in services)
            {
                // The range spans the attribute count from StartHandle; for example, start 10 with
                // 4 attributes covers handles 10 to 13.
                if (handle >= s.StartHandle && handle < s.StartHandle + s.Attributes.Length)
                {
                    return s.GetAttribute(handle);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns FALSE if corresponding service in table, TRUE if inserted
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public bool AddAttribute(Attribute attribute)
        {
            // Takes the first service whose inclusive StartHandle to EndHandle range holds the
            // handle; false means no service covers it.
            Service serv = this.Services.Find(s => attribute.Handle >= s.StartHandle && attribute.Handle <= s.EndHandle);
            if (serv == null)
            {
                return false;
            }
            serv.AddAttribute(attribute);
            return true;
        }

        public List<byte> GetDescriptor()
        {
            // Bytes are little-endian, so this searches for type 0x2A4B. A missing attribute, or
            // one with a null or empty value, yields null rather than an empty list.
            Uuid descriptorUuid = new Uuid(new byte[] {0x4B, 0x2A});
            Attribute att = FindFirstUuid(descriptorUuid);
            if (att == null || att.Value == null || att.Value.Count == 0)
            {
                return null;
            }
            return att.Value;
        }

        public Attribute FindFirstUuid(Uuid uuid)
        {
            if (uuid == null)
            {
                return null;
            }
            foreach (Service s in Services)
            {
                var atts = s.FindUuid(uuid);
                if (atts != null && atts.Count > 0)
                {
                    return atts.First();
                }
            }
            return null;
        }

        public List<Attribute> FindUuid(Uuid uuid)
        {
            List<Attribute> results = new List<Attribute>();

            // A null UUID gives an empty list here, whereas FindFirstUuid returns null.
            if (uuid == null)
            {
                return results;
            }
            foreach (Service s in Services)
            {
                results.AddRange(s.FindUuid(uuid));
            }
            return results;
        }

        public void ShiftServices(int offset)
        {
            foreach (Service serv in Services)
            {
                serv.ShiftService(offset);
            }
        }

        /// <summary>
        /// After updating service table, this is needed to sort the attribute handles in the table.
        /// Also to remove an values
        /// </summary>
        public void Sanitise()
        {
            // Includes are gathered from all services first, because an include may point at a
            // service earlier or later in the list and must be patched when that service's first
            // attribute is renumbered.
            List<ServiceIncludeAttribute> includeAttributes = new List<ServiceIncludeAttribute>();  //special case = included services
            foreach (var serv in Services)
            {
                includeAttributes.AddRange(serv.Attributes.OfType<ServiceIncludeAttribute>());
            }

            // One numbering pass runs across all services, so the service order decides the new
            // handles.
            UInt16 nextHandle = 1;
            foreach (Service serv in Services)
            {
                serv.StartHandle = nextHandle;
                // Null slots are dropped before numbering so that they take no handle.
                serv.Attributes = serv.Attributes.Where(x => x != null).ToArray();
                foreach (Attribute att in serv.Attributes)
                {
                    // The value handle sits in bytes 1 and 2, little-endian; for example, a
                    // declaration at 0x0105 writes 0x06, 0x01.
                    if (att.TypeUuid.IsUuid16 && att.TypeUuid.Value[0] == 0x03 && att.TypeUuid.Value[1] == 0x28)   //characteristic declaration
                    {
                        //increase handle of value attribute
                        att.Value[1] = (byte)(nextHandle+1);
                        att.Value[2] = (byte)((nextHandle + 1) >> 8);
                    }

                    // The match uses the attribute's old handle, so this runs before the
                    // reassignment below. ToList copies the matches so they can be removed inside
                    // the loop, and removing them stops an include from matching twice.
                    foreach (var inc in includeAttributes.Where(i => i.ServiceHandle == att.Handle).ToList())
                    {
                        includeAttributes.Remove(inc);
                        // The end handle moves by the same amount; for example, include 20..25
                        // whose service now starts at 12 becomes 12..17. Both handles are written
                        // little-endian into value bytes 0 to 3.
                        int diff = inc.ServiceHandle - nextHandle;
                        inc.ServiceHandle = nextHandle;
                        inc.Value[0] = (byte)nextHandle;
                        inc.Value[1] = (byte)(nextHandle>>8);
                        UInt16 endGp = (UInt16)(inc.EndGroupHandle - diff);
                        inc.EndGroupHandle = endGp;
                        inc.Value[2] = (byte)endGp;
                        inc.Value[3] = (byte)(endGp >> 8);
                    }
                    att.Handle = nextHandle;
                    nextHandle++;
                }
                serv.Size = (UInt16)serv.Count;
            }
        }

        public void LinkIncludeServices()
        {
            foreach (var serv in Services)
            {
                foreach (var att in serv.Attributes)
                {
                    ServiceIncludeAttribute sia = att as ServiceIncludeAttribute;
                    if (sia != null)
                    {
                        // IncludeService stays null when no service starts at the stored handle,
                        // so this must follow Sanitise.
                        sia.IncludeService =
                            Services.FirstOrDefault(s => s.StartHandle == sia.ServiceHandle);
                    }
                }
            }
        }
    }
}
