using System;
using System.Globalization;
using System.IO;

namespace ObvaRo
{
	/// <summary>
    /// class holding information on RC2 products retrieved from the USB product descriptors.
	/// </summary>
	public partial class ProductDescriptor
	{
		/// <summary>
		/// Gets the version string of the firmware.
		/// </summary>
		/// <value>The version string.</value>
		public string VersionString => this.Version.ToString(2);

		/// <summary>
		/// Gets a user readble product name.
		/// </summary>
		/// <value>The name string.</value>
		public string NameString
		{
			// Only the three known PIDs have names. Any other value throws.
			get
			{
				string nameStr;
				switch (this.Pid)
				{
					case ProductId.Generic:
						nameStr = RMDevice.OBVARO_3;
						break;

					case ProductId.RF4CE_Module:
						nameStr = RMDevice.OBVARO_RF4CE;
						break;

					case ProductId.BlueRat:
						nameStr = RMDevice.OBVARO_BT;
						break;

					default:
						throw new Exception("Unknown Product ID - cannot create name string.");
				}

				return nameStr;
			}
		}

		/// <summary>
		/// Creates a new instance from input bytes.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>A new <see cref="ProductDescriptor"/> instance.</returns>
		/// <exception cref="System.Exception">Thrown when the data does not contain a valid PID - there is a dependency on this in the RF4CE update class.</exception>
		public static ProductDescriptor FromString(string data)
		{
			// Input is either a plain version such as "1.2" (Generic), or "version+PP" where PP is
			// two hex digits of the PID.
			var plusInd = data.IndexOf('+');
			if (plusInd == -1)
			{
				var version = new Version(data.Trim());
				return new ProductDescriptor { Pid = ProductId.Generic, Version = version };
			}

			var versionStr = data.Substring(0, plusInd);
			// Exactly the next two characters are read. Fewer than two after '+' throws
			// ArgumentOutOfRangeException.
			var pidStr = data.Substring(plusInd+1,2);
			var productDesc = new ProductDescriptor();
			productDesc.Version = new Version(versionStr.Trim());
			// An unknown PID leaves Pid at Unknown, and that throws below.
			var pid = Convert.ToByte(pidStr, 16);
			// Has to be done this was because switch statements do not allow a variable
			if (pid == (byte)ProductId.Generic)
			{
				productDesc.Pid = ProductId.Generic;
			}
			if (pid == (byte)ProductId.RF4CE_Module)
			{
				productDesc.Pid = ProductId.RF4CE_Module;
			}
			if (pid == (byte)ProductId.BlueRat)
			{
				productDesc.Pid = ProductId.BlueRat;
			}
			if (productDesc.Pid == ProductId.Unknown)
			{
				throw new Exception($"Unknown Product ID in product descriptor: {pidStr}");
			}
			return productDesc;
		}

		/// <summary>
		/// The result is null when the name matches no known prefix. Names that match a prefix but
		/// are malformed throw.
		/// </summary>
		public static ProductDescriptor FromFileInfo(FileInfo f)
		{
		    ProductDescriptor result;
		    GetProductInformation(f.Name, out result);
		    return result;
		}

		/// <summary>
		/// Reads the product info from the actual file name.
		/// </summary>
		/// <param name="fileName">The name of the file being updated.</param>
		/// <param name="productInfo">The product info.</param>
		/// <returns><c>true</c> if this is a valid file name for a new update file; otherwise <c>false</c>.</returns>
		/// <exception cref="Exception">
		/// Thrown when does not conform to required file name template.
		/// </exception>
		public static bool GetProductInformation(string fileName, out ProductDescriptor productInfo)
		{
			string version;
			productInfo = null;
			// Example: "<OBVARO_3>-1.4.IMAGE" gives Version 1.4. The extension check ignores
			// case, but the prefix check does not.
			if (fileName.StartsWith(string.Format(CultureInfo.InvariantCulture, "{0}-", RMDevice.OBVARO_3)))
			{
				productInfo = new ProductDescriptor();
				productInfo.Pid = ProductId.Generic;
				
				if (!fileName.ToUpperInvariant().EndsWith(".IMAGE"))
				{
					throw new Exception($"Generic firmware filename not recognised: {fileName}");
				}

				version = fileName.Substring((RMDevice.OBVARO_3 +"-").Length);
				version = version.Substring(0, version.Length - ".IMAGE".Length);
				productInfo.Version = new Version(version.Trim());

				return true;
			}

			// if the filename starts with "ObvaRo-RF4CE", then it is the new style naming
			if (fileName.StartsWith(RMDevice.OBVARO_RF4CE))
			{
				if (!fileName.ToUpperInvariant().EndsWith(".HEXIMAGE"))
				{
					throw new Exception($"RF4CE firmware filename not recognised: {fileName}");
				}

				// get the version from the file name
				var versionStr = fileName.Substring(fileName.IndexOf('+')-7, 7);
				productInfo = new ProductDescriptor();
				productInfo.Pid = ProductId.RF4CE_Module;
				productInfo.Version = new Version(versionStr);

				return true;
			}

			
			// if the filename starts with "ObvaRo-BT4", then it is the new style naming
			if (fileName.StartsWith(RMDevice.OBVARO_BT))
			{
				if (!fileName.ToUpperInvariant().EndsWith(".HEXIMAGE"))
				{
					throw new Exception($"Bluetooth firmware filename not recognised: {fileName}");
				}

				// get the version from the file name
				var versionStr = fileName.Substring(fileName.IndexOf('+') - 7, 7);
				productInfo = new ProductDescriptor();
				productInfo.Pid = ProductId.BlueRat;
				productInfo.Version = new Version(versionStr);

				return true;
			}
			
			// not a valid file
			return false;
		}

		/// <summary>
		/// Gets the file name from the installed dongle.
		/// </summary>
		/// <returns>A file name as a string.</returns>
		/// <exception cref="Exception">Thrown when the product id is unknown.</exception>
		public string GetFileNameFromDongle()
		{
			string fileName;

			switch (this.Pid)
			{
				case ProductId.Generic:
					fileName = RMDevice.OBVARO_3 + "-" + this.VersionString;
					break;

				case ProductId.RF4CE_Module:
					// Example: Version 1.2 gives "<OBVARO_RF4CE>-1.2__+0B". ToString(2) keeps
					// only major.minor, so this does not round-trip through GetProductInformation,
					// which reads seven characters before '+'.
					fileName = RMDevice.OBVARO_RF4CE + "-" + this.VersionString + "__+" + ((byte)ProductId.RF4CE_Module).ToString("X2");
					break;

				case ProductId.BlueRat:
					fileName = RMDevice.OBVARO_BT + "-" + this.VersionString + "__+" + ((byte)ProductId.BlueRat).ToString("X2");
					break;

				default:
					throw new Exception("Unknown Product ID - cannot create file name.");
			}

			return fileName;
		}
	}
}
