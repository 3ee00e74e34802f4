/*
 * Loads RF configuration descriptions from the XML files in one directory and keeps them as a list
 * that is read on first use. Each file is deserialized against the abstract base type, and an
 * entry is kept only when its Name has not been seen yet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using ObvaRo.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.Module.RF4CE.TIRF4CE;
using ObvaRo.Module.Target;

namespace ObvaRo.Module
{
  /// <summary>
  /// The XmlInclude attributes let a single serializer built for the abstract type read files whose
  /// root element is either listed derived type.
  /// </summary>
  [XmlInclude(typeof(TIRF4CEConfigInfo))]
  [XmlInclude(typeof(BluetoothTiDualConfigInfo))]
  public abstract class RfConfigInfo
  {
    public string Name { get; set; }
    public string Description { get; set; }
    public List<string> TargetModels { get; set; }
    public List<string> ControllerModels { get; set; }
    public string VirtualRcuClass { get; set; }
  }

  public class RfConfigService
  {
    private readonly object configListLock = new object();
    private readonly DirectoryInfo dirInfo;
    private IList<RfConfigInfo> configList;

    public RfConfigService(DirectoryInfo dirInfo)
    {
      this.dirInfo = dirInfo;
    }

    /// <summary>
    /// The first get fills the list. If the directory is missing, the exception passes to the
    /// caller and the list stays null, so the next get tries the read again.
    /// </summary>
    public IList<RfConfigInfo> ConfigList
    {
      get
      {
        if (configList == null)
        {
          this.ReadConfigDirectory();
        }
        return configList;
      }
    }

    private void ReadConfigDirectory()
    {
      if (!this.dirInfo.Exists)
      {
        string msg = string.Format("Directory containign configuration data does not exist: {0}", this.dirInfo.FullName);
        Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, msg);

        throw new Exception(msg);
      }

      // The list is replaced only after the directory check passes. Files that fail are simply
      // left out of it.
      this.configList = new List<RfConfigInfo>();

      XmlSerializer serializer = new XmlSerializer(typeof(RfConfigInfo));

      lock (configListLock)
      {
        foreach (FileInfo configFileInfo in this.dirInfo.GetFiles())
        {
          try
          {
            using (StreamReader sr = new StreamReader(configFileInfo.FullName))
            {
              RfConfigInfo config = serializer.Deserialize(sr) as RfConfigInfo;

              // The first file read with a given Name wins and later ones are dropped, so the
              // result depends on the order GetFiles returns. A null Name is compared like any
              // other Name.
              if (config != null && configList.All(c => string.Equals(c.Name, config.Name) == false))
              {
                configList.Add(config);
              }
            }
          }
          catch (Exception ex)
          {
            // A file that cannot be opened or parsed is traced and skipped, so one bad file does
            // not stop the remaining files from loading.
            Trace.WriteLineIf(RRTrace.moduleTraceSwitch.TraceError, string.Format("Unable to read RF config file: {0}:\t{1}", configFileInfo.FullName, ex.Message));
          }
        }
      }
    }

  }
}
