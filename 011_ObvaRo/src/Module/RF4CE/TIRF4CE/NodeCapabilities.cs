/*
 * Converts four node capability settings to and from one byte. The non-zero member of each enum
 * already equals its own bit (1, 2, 4 or 8), so no shifting is needed either way.
 */
using System.Xml.Serialization;

namespace ObvaRo.Module.RF4CE.TIRF4CE {
  public class NodeCapabilities {
    [XmlIgnore]
    public byte ByteValue {
      // The bits never overlap, so adding them works like OR. For example, Target, Mains,
      // SecurityCapable and ChanNormIncapable give 1 + 2 + 4 + 0 = 7, and setting 7 masks each bit
      // back to those same members.
      get { return (byte) ((byte) NodeType + (byte) Power + (byte) Security + (byte) ChanNormalization); }
      set {
        NodeType = (NodeTypeEnum) (value & 1);
        Power = (PowerEnum) (value & 2);
        Security = (SecurityEnum) (value & 4);
        ChanNormalization = (ChanNormalizationEnum) (value & 8);
      }
    }

    public NodeTypeEnum NodeType { get; set; }

    public PowerEnum Power { get; set; }

    public SecurityEnum Security { get; set; }

    public ChanNormalizationEnum ChanNormalization { get; set; }

    public override string ToString() {
      return string.Format("Node Capabilities: {0}, {1}, {2}, {3}", NodeType, Power, Security, ChanNormalization);
    }

    public enum ChanNormalizationEnum : byte {
      ChanNormIncapable = 0x00,

      ChanNormCapable = 0x08
    }

    public enum NodeTypeEnum : byte {
      Controller = 0x00,
      Target = 0x01
    }

    public enum PowerEnum : byte {
      Battery = 0x00,
      Mains = 0x02
    }

    public enum SecurityEnum : byte {
      SecurityIncapable = 0x00,

      SecurityCapable = 0x04
    }
  }
}
