/*
 * Pulls dotted version numbers and quoted firmware type names out of free-form firmware text, and
 * builds firmware file names from them. GetFirmwareFileName combines a per-product prefix from
 * GetFilePrefix, the quoted type, the version digits with their dots removed, and the file format.
 * Only ObvaRo4_III puts the type first; all other products put the prefix first.
 */
using System;
using System.Text.RegularExpressions;
using static ObvaRo.ProductDescriptor;

namespace ObvaRo.Util {

  /// <summary>
  /// General utility methods to manipulate the data associated with firmware files
  /// and firmware versions of RedRats
  /// </summary>
  public class FirmwareVersionUtil {
    /// <summary>
    /// This pattern needs at least one dot, so "1.2.3" or "12.4" match but a bare "12" does not.
    /// </summary>
    static readonly Regex pattern = new Regex(@"\d+(\.\d+)+");
    public static Version GetFirmwareVersion(string firmwareInfo) {
      Version fw;
      // With no match, Value is empty, TryParse fails and the method returns null.
      var appicationVersion = pattern.Match(firmwareInfo).Value;

      try {
        Version.TryParse(appicationVersion, out fw);
      }
      catch (Exception e) {
        throw new Exception("An error has occurred while reading the device's firmware version - please contact ObvaRo support - support@obvaro.example", e);
      }

      return fw;
    }

    public static string GetFirmwareFileName(ProductId productId, bool isSecondary, string fwString, string fileFormat) {
      // With "v 2.10.3", the matched version "2.10.3" becomes "2103", so digit boundaries are
      // lost.
      var fwNumberString = pattern.Match(fwString).Value.Replace(".", string.Empty);
      var prefix = GetFilePrefix(productId, isSecondary);

      // The '*' appears only in the ObvaRo4_III and secondary RF4CE_Module prefixes, and it is
      // dropped here.
      if (prefix.Contains("*")) {
        prefix = prefix.Replace("*", string.Empty);
      }

      // The type is the text inside the first pair of single quotes, or empty if there are none.
      var fwType = Regex.Match(fwString, @"\'([^']*)\'").Groups[1].Value;

      string fileName;
      // e.g. ObvaRo4_III, type "App", version "1.2.3", format "hex": the prefix "*.r" becomes
      // ".r", giving "app.r.123.hex".
      if (productId == ProductId.ObvaRo4_III) {
        fileName = fwType.ToLower() + prefix;
      }
      else {
        // For example, RF4CE_Module secondary with type "Boot" and version "1.4" in format "bin"
        // gives "RF4CE_TI.Boot.14.bin".
        fileName = prefix + "." + fwType;
        if (productId == ProductId.ModAdaptor) {
          // Only ModAdaptor names have their whitespace replaced, so a type of "App Main" becomes
          // "App-Main".
          fileName = Regex.Replace(fileName, @"\s+", "-");
        }
      }

      return fileName + "." + fwNumberString + "." + fileFormat;
    }

    /// <summary>
    /// Any product not listed gets an empty prefix, so its file name starts with a dot.
    /// </summary>
    public static string GetFilePrefix(ProductId productId, bool isSecondary) {
      var prefix = "";
      switch (productId) {
        case ProductId.ObvaRo4_III:
          prefix = "*.r";
          break;
        case ProductId.ModAdaptor:
          prefix = "USB_Adpt-1";
          break;
        case ProductId.RF4CE_Module:
          prefix = isSecondary ? "RF4CE_TI*" : "RF1";
          break;
        case ProductId.ObvaRo4_IV:
          prefix = "irnb4";
          break;
        case ProductId.Dual_BT_Module:
          prefix = "BT-Dual";
          break;
        case ProductId.ObvaRo_X:
          prefix = "rrx";
          break;
      }

      return prefix;
    }
  }
}
