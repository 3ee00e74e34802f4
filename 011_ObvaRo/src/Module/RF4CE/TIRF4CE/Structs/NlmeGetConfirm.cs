/*
 * Holds a network-information-base get confirmation; the value bytes are kept apart from the
 * packed header laid out by the nested struct.
 */
using System;
using System.Runtime.InteropServices;

namespace ObvaRo.Module.RF4CE.TIRF4CE.Structs
{
    public class NlmeGetConfirm
    {
        public int Status { get; set; }
        public TIRF4CE.RcnNetworkInformationBase Attribute { get; set; }
        public int AttributeIndex { get; set; }
        public byte[] Value { get; set; }

        #region Nested type: NlmeGetConfirmStruct

        /// <summary>
        /// Four single-byte fields with no padding, so status, attribute, attributeIndex and length
        /// sit at offsets 0 to 3.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct NlmeGetConfirmStruct
        {
            public Byte status;
            public Byte attribute;
            public Byte attributeIndex;
            public Byte length;
        }

        #endregion
    }
}
