using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObvaRo.ModuleApi;
using ObvaRo.ModuleApi.Db;
using ObvaRo.ModuleApi.Db.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.RF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC;
using ObvaRo.ModuleApi.RcuController;
using Xunit;

namespace ObvaRo.Tests {
  public class ModuleApiTests {
    private static readonly string configDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");

    // README.md, "The RF module API (013, 014)"; the tests run in their output folder, where the build puts Config/.
    [Fact]
    public async Task ReadmeExample() {
      IDbService db = new MemoryDbService();
      using (var bt = new BtApi(() => db))
      using (var rf4ce = new Rf4ceApi(() => db)) {
        Console.WriteLine($"{bt.ConfigService.ConfigList.Count} Bluetooth and {rf4ce.ConfigService.ConfigList.Count} RF4CE configurations");
        var hosts = await rf4ce.GetModuleHostsInfoAsync(rescan: true, includeNetworkSearch: false);
        Console.WriteLine($"{hosts.Count} module hosts");
        Assert.Empty(hosts);
        Assert.Equal(1, bt.ConfigService.ConfigList.Count);
        Assert.Equal(1, rf4ce.ConfigService.ConfigList.Count);
      }
    }

    [Fact]
    public void ShippedConfigurationsReadBackIntoTheirConfigClasses() {
      var rf4ce = (TIRF4CEConfigInfo)new RfConfigService(new DirectoryInfo(Path.Combine(configDir, "RF4CE"))).ConfigList.Single();
      Assert.Equal("ZRC", rf4ce.Name);
      Assert.Equal(typeof(ZRCProfile), Type.GetType(rf4ce.ProfileType));
      Assert.Equal(TIRF4CE.RtiProfileId.RTI_PROFILE_ZRC, rf4ce.RtiConfigTable.ProfileList.Single());
      Assert.Equal(0x13, rf4ce.RtiConfigTable.ApplicationCapabilities.ByteValue); // user string, 1 device type, 1 profile
      Assert.Equal(0x0C, rf4ce.RtiConfigTable.NodeCapabilities.ByteValue);
      Assert.Equal("ObvaRo RCU", ConfigTable.UserStringAsString(rf4ce.RtiConfigTable.UserString));

      var bt = (BluetoothTiDualConfigInfo)new RfConfigService(new DirectoryInfo(Path.Combine(configDir, "BT"))).ConfigList.Single();
      Assert.Equal("Miami", bt.Name);
      Assert.Equal(BluetoothTiDualConfigInfo.BluetoothTypeEnum.LowEnergy, bt.BluetoothType);
      Assert.Equal(typeof(MiamiRcuController), Type.GetType(bt.ControllerClass));
      Assert.Equal("ObvaRo RCU", bt.AdvertisingInfo.FindName());
      Assert.Empty(bt.ServiceTable.Services);
    }

    [Fact]
    public void RfConfigServiceRefusesAMissingDirectoryAndSkipsUnreadableFiles() {
      var dir = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
      var ex = Assert.Throws<Exception>(() => new RfConfigService(dir).ConfigList);
      Assert.Equal("Directory containing configuration data does not exist: " + dir.FullName, ex.Message);

      dir.Create();
      try {
        File.Copy(Path.Combine(configDir, "BT", "Miami.json"), Path.Combine(dir.FullName, "Miami.json"));
        File.WriteAllText(Path.Combine(dir.FullName, "Broken.json"), "{ \"Name\": ");
        File.WriteAllText(Path.Combine(dir.FullName, "Miami.xml"),
          File.ReadAllText(Path.Combine(configDir, "RF4CE", "ZRC.xml")).Replace("<Name>ZRC</Name>", "<Name>Miami</Name>"));
        // The broken file is skipped, and the XML one because a JSON one of that name came first.
        Assert.Equal("Miami", new RfConfigService(new DirectoryInfo(dir.FullName)).ConfigList.Single().Name);
      } finally {
        dir.Delete(true);
      }
    }

    // Rf4ceApi.SendZidCommand turns a character into a ZID (or R10) keyboard report this way.
    [Theory]
    [InlineData('a', 0x04)]
    [InlineData('Z', 0x1D)]
    [InlineData('1', 0x1E)]
    [InlineData('0', 0x27)]
    [InlineData('#', 0xFF)]
    public void ZidKeyboardReportsCarryTheKeysHidCode(char key, byte hidCode) {
      ZidUtil.ZidHidCode code = ZidUtil.AsciiCharToZidHidCode(key);
      Assert.Equal(new byte[] { 2, 10, 1, 2, 0, 0, hidCode, 0, 0, 0, 0, 0 }, ZidUtil.BuildZidKeyboardReportData(code));
      Assert.Equal(new byte[] { 5, 1, 2, 0, hidCode, 0, 0, 0, 0, 0 }, ZidUtil.BuildR10ZidKeyboardReportData(code));
    }
  }

  // The README example's own database service: devices and modules are kept in memory, in one
  // object that outlives every "using"; pairings and targets are not kept by this example.
  class MemoryDbService : IDbService, IMetaDataService, IObvaRoDeviceService, IModuleService, ITargetService {
    private readonly List<DbObvaRoDeviceInfo> devices = new List<DbObvaRoDeviceInfo>();
    private readonly List<DbModuleInfo> modules = new List<DbModuleInfo>();
    public IMetaDataService MetadataService => this;
    public IObvaRoDeviceService ObvaRoDeviceService => this;
    public IModuleService ModuleService => this;
    public ITargetService TargetService => this;
    public Version DBVersion => new Version(1, 0);
    public void Dispose() { }

    public IList<DbObvaRoDeviceInfo> ObvaRoDevices => devices;
    public void AddOrUpdateObvaRoDevice(DbObvaRoDeviceInfo d) { DeleteObvaRo(d.UniqueKey); devices.Add(d); }
    public void DeleteObvaRo(string uniqueKey) => devices.RemoveAll(d => d.UniqueKey == uniqueKey);
    void IObvaRoDeviceService.SetToAllOffline() => devices.ForEach(d => d.OnlineStatus = DbUtil.OnlineStatusEnum.Offline);

    public IList<DbModuleInfo> Modules => modules;
    public void AddOrUpdateModule(DbModuleInfo m) { DeleteModule(m.SerialNumber); modules.Add(m); }
    public DbModuleInfo GetModule(int serialNumber) => modules.FirstOrDefault(m => m.SerialNumber == serialNumber);
    public void DeleteModule(int serialNumber) => modules.RemoveAll(m => m.SerialNumber == serialNumber);
    void IModuleService.SetToAllOffline() => modules.ForEach(m => m.OnlineStatus = DbUtil.OnlineStatusEnum.Offline);
    public void SeobleNorStatusForModulesOnHost(int host, DbUtil.OnlineStatusEnum status) => modules.Where(m => m.Host?.SerialNumber == host).ToList().ForEach(m => m.OnlineStatus = status);
    public void RemoveModuleHostFromModules(int host) => modules.Where(m => m.Host?.SerialNumber == host).ToList().ForEach(m => m.Host = null);

    public void AddOrUpdatePairInfoForModule(int moduleSerialNumber, DbPairInfo pairInfo, DbTargetInfo.ConnTypeEnum connType) => throw new NotSupportedException();
    public void UpdateBtModuleTargetPairState(int moduleSerialNumber, Address targetAddress, BtTargetInfo.PairStateEnum newPairState, int index) => throw new NotSupportedException();
    public void AddOrUpdateRf4ceModuleTargetPairInfo(int moduleSerialNumber, string configName, Address targetAddress, bool isPared, int index) => throw new NotSupportedException();
    public void DeletePairInfo(int moduleSerialNumber, Address targetAddress) => throw new NotSupportedException();
    public void DeleteAllPairInfoForModule(int moduleSerialNumber) => throw new NotSupportedException();
    public IList<DbModuleInfo> GetModulesPairedWithTarget(Address targetAddress) => throw new NotSupportedException();
    public void AddOrUpdateTarget(DbTargetInfo dbTargetInfo) => throw new NotSupportedException();
    public IList<DbTargetInfo> Targets => throw new NotSupportedException();
    public IList<DbTargetInfo> GetTargetsOfConnType(DbTargetInfo.ConnTypeEnum connType) => throw new NotSupportedException();
    public DbTargetInfo GetTarget(DbTargetInfo.ConnTypeEnum connType, Address address) => throw new NotSupportedException();
    public string GetNameForTarget(Address address) => throw new NotSupportedException();
    public void DeleteTarget(Address address) => throw new NotSupportedException();
    public BtTargetInfo GetBtTargetInfoFromAddress(int moduleSerialNumber, Address address) => throw new NotSupportedException();
    public BtTargetInfo GetBtTargetInfoFromPairInfo(DbPairInfo dbPairInfo) => throw new NotSupportedException();
    public RF4CETargetInfo GetRf4ceTargetInfoFromPairInfo(DbPairInfo dbPairInfo) => throw new NotSupportedException();
  }

}
