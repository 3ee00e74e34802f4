using System;
using System.Net.Sockets;
using System.Xml.Serialization;
using ObvaRo.Module.RF4CE.TIRF4CE.Profiles;
using ObvaRo.Module.RF4CE.TIRF4CE.Structs;
using ObvaRo.Module.Target;

namespace ObvaRo.Module.RF4CE.TIRF4CE
{
  /// <summary>
  /// Class to hold information about a discovered node.
  /// </summary>
  public partial class RF4CETargetInfo : TargetInfo, IComparable
  {
    /// <summary>
    /// Gets or sets the node capabilities.
    /// </summary>
    /// <value>The capabilities.</value>
    public NodeCapabilities Capabilities { get; set; }

    /// <summary>
    /// Gets or sets the device pair reference (may not be required).
    /// </summary>
    /// <value>The device pair ref.</value>
    public int DevicePairRef { get; set; }

    /// <summary>
    /// Gets or sets the LQI of the discovered node.
    /// </summary>
    /// <value>The LQI.</value>
    public int Lqi { get; set; }

    /// <summary>
    /// Gets or sets the node vendor identifier.
    /// </summary>
    /// <value>The vendor identifier.</value>
    public int VendorId { get; set; }

    /// <summary>
    /// Gets an ieee address.
    /// </summary>
    public byte[] IeeeAddress
    {
      // The Address string holds the bytes most significant first, and this array is filled in
      // reverse order. An empty address gives all zeros.
      get
      {
        if (string.IsNullOrEmpty(Address))
        {
          // Returns an all-zero array, not null, when no address is set.
          return new byte[Message.RF4CE_EXTENDED_ADDRESS_SIZE];
        }

        if (Address == "255.255.255.255")
        {
          return (byte[])Message.RF4CE_BROADCAST_ADDRESS.Clone();
        }

        var retVal = new byte[Message.RF4CE_EXTENDED_ADDRESS_SIZE];
        var bytes = Address.Split(':');

        if (bytes.Length >= 8)
        {
          for (var i = 0; i < retVal.Length; i++)
          {
            retVal[i] = Convert.ToByte(bytes[retVal.Length -i -1], 16);
          }
        }

        return retVal;
      }

      set
      {
        // Throws for a null value. Longer arrays are accepted and passed to Eui64AddressAsString
        // as they are.
        if (value.Length >= Message.RF4CE_EXTENDED_ADDRESS_SIZE)
        {
          var newAddr = TIRF4CE.Eui64AddressAsString(value);

          if (newAddr.Equals(TIRF4CE.Eui64AddressAsString(Message.RF4CE_BROADCAST_ADDRESS)))
          {
            // The broadcast address is stored in dotted form. The getter maps that form back to
            // the broadcast address.
            this.Address = "255.255.255.255";
          }
          else
          {
            this.Address = TIRF4CE.Eui64AddressAsString(value);
          }
        }
        else
        {
          throw new Exception(RF4CEStatusReturn.GetResultString(RF4CEStatusReturn.StatusCode.InvalidParameter) + " - not an EUI64 address.");
        }
      }
    }

    /// <summary>
    /// Gets a value indicating whether the device is the broadcast address.
    /// </summary>
    [XmlIgnore]
    public bool IsBroadcastAddress => this.IeeeAddress[0] == 0xFF;

    /// <summary>
    /// Gets the device properties.
    /// </summary>
    /// <param name="deviceType">Type of the device.</param>
    /// <returns>Device category as an integer.</returns>
    /// <exception cref="Exception">Thrown when an unknown device type is passed as an argument.</exception>
    public int ProfileId(DeviceType deviceType)
    {
      // Only Display, MediaPlayer and TV map to a profile. Every other value throws.
      int ret;

      switch (deviceType)
      {
        case DeviceType.Display:
          ret = RF4CEProfile.ProfileIds.RF4CE_PROFILE_ID_ZID_DISPLAY;
          break;
        case DeviceType.MediaPlayer:
          ret = RF4CEProfile.ProfileIds.RF4CE_PROFILE_ID_ZID_MEDIAPLAYER;
          break;
        case DeviceType.TV:
          ret = RF4CEProfile.ProfileIds.RF4CE_PROFILE_ID_ZID_TV;
          break;
        case DeviceType.Generic:
          throw new Exception("Generic device type is not yet supported.");
        case DeviceType.Radio:
          throw new Exception("Radio device type is not yet supported.");
        default:
          throw new Exception($"Unknown device type, {deviceType}");
      }

      return ret;
    }

    /// <summary>
    /// Compares the current object with another object of the same type.
    /// </summary>
    /// <param name="obj">An object to compare with this object.</param>
    /// <returns>
    /// A 32-bit signed integer that indicates the relative order of the objects being compared.
    /// The return value has the following meanings:
    /// Less than zero
    /// This object is less than the <paramref name="obj" /> parameter.
    /// Zero
    /// This object is equal to <paramref name="obj" />.
    /// Greater than zero
    /// This object is greater than <paramref name="obj" />.
    /// </returns>
    int IComparable.CompareTo(object obj)
    {
      // Throws InvalidCastException for any other type, and NullReferenceException for null. The
      // comparison is culture-sensitive and uses Address only, while Equals uses many fields.
      RF4CETargetInfo that = (RF4CETargetInfo)obj;
      return string.Compare(Address, that.Address);
    }

    /// <summary>
    /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
    /// </summary>
    /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
    /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
    public override bool Equals(object obj)
    {
      RF4CETargetInfo that = obj as RF4CETargetInfo;
      if (that == null)
      {
        return false;
      }
      // The base check also compares Index, so targets at different list positions are never
      // equal.
      if (!base.Equals(obj))
      {
        return false;
      }
      // The static object.Equals is used so that two null Capabilities count as equal.
      if (!Equals(this.Capabilities, that.Capabilities)) { return false; }
      if (this.DevicePairRef != that.DevicePairRef) { return false; }
      if (this.Lqi != that.Lqi) { return false; }
      if (this.VendorId != that.VendorId) { return false; }

      return true;
    }

	}
}
