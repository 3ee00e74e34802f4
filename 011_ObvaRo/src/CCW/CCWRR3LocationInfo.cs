/*
 * Copies a location record's serial number, name and description into a struct whose string fields
 * are marshalled as BSTRs, and exposes them through get and set methods; a null source yields
 * fixed placeholder values instead.
 */
using System.Runtime.InteropServices;
using ObvaRo;
using ObvaRo.ObvaRo3;

namespace ObvaRo.CCW
{
    public struct CCWRR3LocationInfo
    {
        int serialNo;
        [MarshalAs(UnmanagedType.BStr)]
        string name;
        [MarshalAs(UnmanagedType.BStr)]
        string description;

        public CCWRR3LocationInfo(ObvaRo3LocationInfo locInfo)
        {
            if (locInfo != null)
            {
                this.serialNo = locInfo.SerialNo;
                this.name = locInfo.Name;
                this.description = locInfo.Description;
            }
            else
            {
                this.serialNo = -1;
                this.name = "no name";
                this.description = "no description";
            }
        }

        public int GetSerialNumber()
        {
            return serialNo;
        }

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Changes only this struct's copy; the location record passed to the constructor is not
        /// updated.
        /// </summary>
        public void SetName(string newName)
        {
            name = newName;
        }

        public string GetDescription()
        {
            return description;
        }

        public void SetDescription(string newDescritpion)
        {
            description = newDescritpion;
        }
    }
}
