/*
 * Loads RF configurations from a directory the first time ConfigList is read and caches them. JSON
 * files are read first, each becoming a Bluetooth TI dual config with a sanitised service table.
 * XML files are then read as RfConfigInfo and added only when no config with the same name is
 * already present, so a JSON config outranks an XML one with the same name. A file that fails to
 * read or parse is traced and skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;

namespace ObvaRo.ModuleApi.Module {
	public class RfConfigService {
		private readonly object configListLock = new object();
		private IList<RfConfigInfo> configList;
		private readonly DirectoryInfo dirInfo;

		public RfConfigService(DirectoryInfo dirInfo) {
			this.dirInfo = dirInfo;
		}

		/// <summary>
		/// A missing directory is traced and throws; otherwise the list is replaced with a new one,
		/// and the JSON pass must run before the XML pass for the name precedence to hold.
		/// </summary>
		private void ReadConfigDirectory() {
			if (!dirInfo.Exists) {
				string msg = "Directory containing configuration data does not exist: " + dirInfo.FullName;
				Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, msg);
				throw new Exception(msg);
			}
			configList = new List<RfConfigInfo>();

			ReadJsonConfigFiles();
			ReadXmlConfigFiles();
		}

		/// <summary>
		/// Appends to configList, so the list must already exist; JSON configs are not checked
		/// against each other, so two files with the same name both get added.
		/// </summary>
		public void ReadJsonConfigFiles() {
			lock (configListLock) {
				foreach (FileInfo fileInfo in dirInfo.GetFiles("*.json")) {
					try {
						using (StreamReader sr = new StreamReader(fileInfo.FullName)) {
							BtConfigSerializer.BtConfigData btConfigData = JsonConvert.DeserializeObject<BtConfigSerializer.BtConfigData>(sr.ReadToEnd());
							BluetoothTiDualConfigInfo ci = new BtConfigSerializer().Deserialize(btConfigData);
							ci.ServiceTable.Sanitise();
							configList.Add(ci);
						}
					} catch (Exception ex) {
						Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, "Unable to read RF config file: " + fileInfo.FullName + ":\t" + ex.Message);
					}
				}
			}
		}

		private void ReadXmlConfigFiles() {
			XmlSerializer serializer = new XmlSerializer(typeof(RfConfigInfo));
			lock (configListLock) {
				foreach (FileInfo fileInfo in dirInfo.GetFiles("*.xml")) {
					try {
						using (StreamReader sr = new StreamReader(fileInfo.FullName)) {
							object obj = serializer.Deserialize(sr);
							// A file whose root object is not an RfConfigInfo is skipped; names
							// are compared exactly and case-sensitively, and PostProcess runs only
							// on configs that are kept.
							if (!(obj is RfConfigInfo configInfo)) continue;
							//if it exists in the list then skip this config
							if (configList.All(c => !string.Equals(c.Name, configInfo.Name))) {
								//post process and add
								configInfo.PostProcess();
								configList.Add(configInfo);
							}
						}
					} catch (Exception ex) {
						Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, "Unable to read RF config file: " + fileInfo.FullName + ":\t" + ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// The first read loads the directory; later reads return the cached list, even when it is
		/// empty, because only null triggers a load.
		/// </summary>
		public IList<RfConfigInfo> ConfigList {
			get {
				if (configList == null)
					ReadConfigDirectory();
				return configList;
			}
		}
	}
}
