/*
 * Forwards each IDriverWrapper operation to a DriverWrapperI object created from the device name
 * in the constructor. Every method first checks that this delegate is present and throws a plain
 * Exception otherwise; the delegate field is protected, so a subclass can replace or clear it.
 * Besides forwarding, the wrapper adapts types: it casts bulk-out sizes to unsigned, copies
 * untyped string-descriptor arrays into string arrays, and pins vendor-request data to pass a
 * pointer.
 */
using System;
using System.Collections.Generic;
using ObvaRo.USB;

namespace ObvaRo.USB.Driver
{
    // Wrapper for the Cypress EZ-USB driver
    public class EZUSBSysWrapper : IDriverWrapper
    {
        protected const string NoDelErrMsg = "Do not have a delegate DriverWrapperI object.";

        protected DriverWrapperI del;

        public EZUSBSysWrapper(string devName)
        {
            del = new DriverWrapperI(devName);
        }

        public void AbortPipe(int pipeNo)
        {
            if (del != null) del.AbortPipe(pipeNo);
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public byte[] BulkIn(int pipeNo)
        {
            if (del != null) return del.BulkIn(pipeNo);
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public void BulkOut(byte[] data, int dataSize, int pipeNo)
        {
            // The int size is cast to uint, so callers must pass a non-negative value; a negative
            // one would wrap to a very large unsigned size.
            if (del != null) del.BulkOut(data, (uint)dataSize, pipeNo);
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public void CloseDriver()
        {
            if (del != null) del.CloseDriver();
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public void FirmwareDownload(byte[] data, ushort offset, uint dataSize)
        {
            if (del != null) del.FirmwareDownload(data, offset, dataSize);
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public byte[] GetConfigDescriptor()
        {
            if (del != null) return del.GetConfigDescriptor();
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public byte[] GetDeviceDescriptor()
        {
            if (del != null) return del.GetDeviceDescriptor();
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public string GetDeviceName()
        {
            if (del != null) return del.GetDeviceName();
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public string[] GetStringDescriptors(byte noDesc)
        {
            if (del != null)
            {
                // The delegate returns an untyped Array; CopyTo into a string array of equal
                // length gives a typed result and throws if an element is not a string.
                Array arr = del.GetStringDescriptors(noDesc);
                string[] s = new string[arr.Length];
                arr.CopyTo(s, 0);
                return s;
            }
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public void Reset_8051(byte reset)
        {
            if (del != null) del.Reset_8051(reset);
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public void ResetPipe(int pipeNo)
        {
            if (del != null) del.ResetPipe(pipeNo);
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public byte[] VendorRequestIn(byte request, ushort value, ushort index, uint dataSize)
        {
            if (del != null) return del.VendorRequestIn(request, value, index, dataSize);
            else throw new Exception("Do not have a delegate DriverWrapperI object.");
        }

        public unsafe void VendorRequestOut(byte request, ushort value, byte[] data, uint dataSize)
        {
            // Pinning stops the garbage collector from moving the array while the delegate holds
            // the raw pointer; data[0] is indexed before the delegate check, so a null or empty
            // array throws before the missing-delegate exception can.
            fixed (byte* bufferPointer = &data[0])
            {
                if (del != null) del.VendorRequestOut(request, value, bufferPointer, dataSize);
                else throw new Exception("Do not have a delegate DriverWrapperI object.");
            }
        }
    }
}
