using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ObvaRo.ModuleApi;
using ObvaRo.ModuleApi.Db;
using ObvaRo.ModuleApi.Db.Model;
using ObvaRo.ModuleApi.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth.Structs;
using ObvaRo.ModuleApi.Module.RF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZID;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE.Profiles.ZRC;
using ObvaRo.ModuleApi.RcuController;
using ObvaRo.ModuleApiGui.Rf4ce.Rf4ceModuleInfo;
using ObvaRo.ModuleApiGui.Rf4ce.TargetList;
using ObvaRo.Module;
using ObvaRo.ObvaRo4.StreamIO.IP;
using Xunit;

namespace ObvaRo.Tests {
  public class ModuleApiTests {
    /// <summary>
    /// The Config folder next to the test assembly, which holds the RF4CE and BT configuration
    /// directories.
    /// </summary>
    private static readonly string configDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");

    // README.md, "The RF module API (013, 014)", against the device stand-in's network box (IV) added by its address as
    // 017's Add (IP Address) does; the tests run in their output folder, where the build puts Config/.
    [Fact]
    public async Task ReadmeExample() {
      using var standIn = AddedNetworkBox();
      IDbService db = new MemoryDbService();
      using (var bt = new BtApi(() => db))
      using (var rf4ce = new Rf4ceApi(() => db)) {
        Console.WriteLine($"{bt.ConfigService.ConfigList.Count} Bluetooth and {rf4ce.ConfigService.ConfigList.Count} RF4CE configurations");
        var hosts = await rf4ce.GetModuleHostsInfoAsync(rescan: true);
        Console.WriteLine($"{hosts.Count} module hosts");
        // Only the TIRf4ce modules on the first host are opened and configured.
        foreach (var info in rf4ce.GetModuleInfoForHost(hosts[0].SerialNumber, ModuleType.TIRf4ce)) {
          var board = rf4ce.GetModule(info.SerialNumber);
          rf4ce.OpenModule(board);
          rf4ce.SetConfig(board, "ZRC");
          // Discover takes the module by its serial number.
          Console.WriteLine($"{rf4ce.Discover(info.SerialNumber).Count} RF4CE targets in range of board {info.SerialNumber}");
        }
        Assert.Single(hosts);
        Assert.Equal("Module 1 (TIRf4ce): discovery for device type RTI_DEVICE_TYPE_WILDCARD, profiles 01: 1 node(s)", standIn.Line("Module 1 (TIRf4ce): discovery"));
      }
    }

    // The stand-in's network box (IV) with its RF4CE board in slot 1 and its Bluetooth board in slot 2, stored by its
    // address so that the search finds it.
    static DeviceStandIn AddedNetworkBox() {
      var standIn = new DeviceStandIn("--mk4");
      ((ObvaRo4IpLocationInfo)ObvaRo4IPStreamIO.GetLocationInfoFromIpAddress(IPAddress.Loopback)).ResolveMethod = ObvaRo4IpLocationInfo.RESOLVE.IP_ADDRESS;
      return standIn;
    }

    // Found, opened and configured; the board's serial number is the box's 0x12345 (74565) and its slot.
    static async Task<(Rf4ceApi api, IModuleBoard board)> OpenBoard(IDbService db, string config) {
      var api = new Rf4ceApi(() => db);
      // The info holds ModuleType as an int, hence the cast; the box carries exactly one RF4CE
      // board.
      var info = (await api.GetAllModuleInfosAsync(rescan: true)).Single(m => m.ModuleType == (int)ModuleType.TIRf4ce);
      Assert.Equal(745651, info.SerialNumber);
      var board = api.GetModule(info.SerialNumber);
      // Opened with a reset, as in every device test here.
      api.OpenModule(board, resetModule: true);
      api.SetConfig(board, config);
      return (api, board);
    }

    [Fact]
    public async Task Rf4ceBoardPairsWithTheTargetItDiscoversAndTheListsShowIt() {
      using var standIn = AddedNetworkBox();
      var db = new MemoryDbService();
      var (rf4ce, board) = await OpenBoard(db, "ZRC");
      using (rf4ce) {
        // The one target in range, with its address, its user string and channel 20.
        var target = rf4ce.Discover(745651).Single();
        Assert.Equal(("11-22-33-44-55-66", "Set-top box", 20), (target.IeeeAddress.ToString(), target.UserString, target.LogicalChannel));
        // An address that no target answers to makes Pair return false rather than throw.
        Assert.False(rf4ce.Pair(745651, "11-22-33-44-55-67", doDiscover: false));
        // Without a discovery the pair requests try the channels in turn; the target answers on its own.
        Assert.True(rf4ce.Pair(745651, "11-22-33-44-55-66", doDiscover: false));
        Assert.Equal("Module 1 (TIRf4ce): pair request to 11-22-33-44-55-66 on channel 20: paired as 0", standIn.Line("Module 1 (TIRf4ce): pair request to 11-22-33-44-55-66 on channel 20"));
        // Pairing the same target again throws, and the pairing is not stored a second time, as
        // the single row below shows.
        var ex = Assert.Throws<Exception>(() => rf4ce.Pair(745651, "11-22-33-44-55-66", doDiscover: false));
        Assert.Equal("This module is already paired with the target device '11-22-33-44-55-66'.", ex.Message);

        var module = db.GetModule(745651);
        // The pair row takes its target name from the discovery's user string, index 0 from the
        // board's pairing, and the configuration name ZRC.
        var pair = module.PairInfo.Single();
        Assert.Equal(("Set-top box", 0, "ZRC", true), (pair.Target.Name, pair.Index, pair.ConfigName, pair.Rf4ceIsPaired));
        var moduleItem = new ModuleListViewItem(module, null, false);
        // The module row shows the serial number as decimal text and the host type of the network
        // box.
        Assert.Equal(("745651", "ObvaRo4_IV_IP"), (moduleItem.SubItems[(int)ModuleListViewItem.Columns.SerialNumber].Text, moduleItem.SubItems[(int)ModuleListViewItem.Columns.HostType].Text));
        var targetItem = new Rf4ceTargetListViewItem(pair.Target, pair, 745651);
        // The first column of a target row is its address; the state column shows Paired and the
        // index column 0.
        Assert.Equal(("11-22-33-44-55-66", "Paired", "0"), (targetItem.SubItems[0].Text, targetItem.SubItems[(int)Rf4ceTargetListViewItem.Columns.PairState].Text,
          targetItem.SubItems[(int)Rf4ceTargetListViewItem.Columns.PairIndex].Text));
      }
    }

    [Fact]
    public async Task KeysAndKeyboardReportsReachThePairedTargetAndTheBoxShowsThem() {
      using var standIn = AddedNetworkBox();
      // The board is configured with ZID here, yet plain key commands still go out as ZRC
      // commands, as the logged line shows.
      var (rf4ce, board) = await OpenBoard(new MemoryDbService(), "ZID");
      using (rf4ce) {
        Assert.True(rf4ce.Pair(745651, "11-22-33-44-55-66", doDiscover: true));
        // The 0 is the pairing index that Pair produced; the name Power becomes the ZRC_POWER
        // command.
        rf4ce.SendCommand(745651, 0, "Power", TIRF4CE.KeyState.Pressed);
        Assert.Equal("Module 1 (TIRf4ce): ZRC ZRC_POWER UserControlPressed to 11-22-33-44-55-66 (pairing 0, vendor 0)", standIn.Line("Module 1 (TIRf4ce): ZRC"));
        Assert.NotNull(standIn.Line("Module 1 output shown"));
        // ZidUtil turns the character 'a' into a ZID keyboard report, as the theory at the end
        // checks.
        rf4ce.SendZidCommand(745651, 0, 'a', TIRF4CE.KeyState.Pressed);
        Assert.Equal("Module 1 (TIRf4ce): ZID keyboard report HID_KEYBOARD_A to 11-22-33-44-55-66 (pairing 0, vendor 7)", standIn.Line("Module 1 (TIRf4ce): ZID"));
        // Pairing index 1 holds no pairing, so the send fails and the API raises a plain
        // Exception.
        var ex = Assert.Throws<Exception>(() => rf4ce.SendCommand(745651, 1, "ok", TIRF4CE.KeyState.Released));
        Assert.StartsWith("RcnNlmeSendData() failed", ex.Message);
      }
    }

    [Fact]
    public async Task UnpairAndClearPairingInfoEmptyTheBoardsTableAndTheDatabase() {
      using var standIn = AddedNetworkBox();
      var db = new MemoryDbService();
      var (rf4ce, board) = await OpenBoard(db, "ZRC");
      using (rf4ce) {
        var address = Address.Parse("11-22-33-44-55-66");
        // Pair's result is not needed here, because the target answers, as the pairing test
        // showed.
        rf4ce.Pair(745651, address.ToString(), doDiscover: false);
        // Unpair removes the database row, and the board logs pairing index 0 as unpaired.
        rf4ce.Unpair(745651, address);
        Assert.Empty(db.GetModule(745651).PairInfo);
        Assert.NotNull(standIn.Line("Module 1 (TIRf4ce): unpaired 0"));
        // A second unpair of the same address throws, since no pairing remains.
        Assert.Throws<Exception>(() => rf4ce.Unpair(745651, address));

        rf4ce.Pair(745651, address.ToString(), doDiscover: false);
        rf4ce.ClearPairingInfo(745651);
        Assert.Empty(db.GetModule(745651).PairInfo);
        // ClearPairingInfo empties both the database and the board's own pairing table.
        Assert.Empty(((TIRF4CE)board).GetPairedDevices());
        rf4ce.ResetModule(board);
        Assert.NotNull(standIn.Line("Module 1 (TIRf4ce): reset"));
        rf4ce.CloseModule(board);
        // Closing the last open module also disconnects the host.
        Assert.Empty(rf4ce.OpenModules);
        Assert.False(board.Host.IsConnected);
      }
    }

    // The set-top box that the stand-in's Bluetooth board has in range.
    static readonly Address SetTopBox = Address.Parse("22-33-44-55-66-77");

    // The Bluetooth board in slot 2, found, opened with a reset and configured as Miami.
    static async Task<(BtApi api, TIDualBluetooth board)> OpenBtBoard(IDbService db) {
      var api = new BtApi(() => db);
      await api.GetAllModuleInfosAsync(rescan: true);
      // The Bluetooth board is 745652, the box serial 74565 followed by slot 2; GetModule relies
      // on the rescan above to know it.
      var board = (TIDualBluetooth)api.GetModule(745652, ModuleType.BluetoothTiStack);
      api.OpenModule(board, resetModule: true);
      // Miami is the one configuration in Config/BT.
      api.SetConfig(board, "Miami");
      return (api, board);
    }

    [Fact]
    public async Task BluetoothBoardBesideTheRf4ceOneOpensTakesTheMiamiConfigurationAndStoresIt() {
      using var standIn = AddedNetworkBox();
      var db = new MemoryDbService();
      using (var bt = new BtApi(() => db)) {
        var infos = await bt.GetAllModuleInfosAsync(rescan: true);
        // BtApi lists every module on the host, the RF4CE board included; the modules are ordered
        // by serial number for the comparison.
        Assert.Equal(new[] { (745651, (int)ModuleType.TIRf4ce), (745652, (int)ModuleType.BluetoothTiStack) }, infos.Select(m => (m.SerialNumber, m.ModuleType)).OrderBy(m => m.SerialNumber));
        var info = infos.Single(m => m.SerialNumber == 745652);
        Assert.Equal(("00-00-01-23-45-02", "BluetoothTiStack board stand-in 1.0"), (info.Address, info.FirmwareVersion));
        var board = (TIDualBluetooth)bt.GetModule(745652);
        bt.OpenModule(board, resetModule: true);
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): reset"));
        bt.CheckModuleFirmwareVersion(board);
        bt.SetConfig(board, "Miami");
        // Setting the configuration writes the board's advertising data first and then its active
        // configuration.
        Assert.Equal("Module 2 (BluetoothTiStack): advertising data set: 02-01-06-0B-09-4F-62-76-61-52-6F-20-52-43-55", standIn.Line("Module 2 (BluetoothTiStack): advertising data"));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): ActiveConfig set to Miami"));
        // Storing the configuration logs both the stored configuration and auto-load being
        // switched on.
        bt.StoreConfigOnModule(board);
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): configuration Miami stored"));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): configuration auto-load on"));
        // Another caller opening the board without a reset gets the controller of the configuration the board holds.
        using (var other = new BtApi(() => db)) {
          other.OpenModule(board);
          Assert.Equal("Miami", other.GetRcuControllerForModule(board).ConfigInfo.Name);
        }
      }
    }

    [Fact]
    public async Task ScansFindTheSetTopBoxInRangeAndItsNameAndTheCancelsEndThem() {
      using var standIn = AddedNetworkBox();
      var db = new MemoryDbService();
      var (bt, board) = await OpenBtBoard(db);
      using (bt) {
        // The inquiry gives the box without its name, so the scan asks for it.
        var found = bt.Scan(board, 1, 10).Single();
        Assert.Equal(("22-33-44-55-66-77", "Set-top box"), (found.Address.ToString(), found.Name));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): name request for 22-33-44-55-66-77: Set-top box"));
        // The scan stores the box it found as a Bluetooth target, with its class of device and its
        // RSSI.
        var target = db.GetTargetsOfConnType(DbTargetInfo.ConnTypeEnum.Bluetooth).Single();
        Assert.Equal(("Set-top box", 0x000438, -60), (target.Name, target.DeviceClass, target.RSSI));
        // An address with no device in range gives null, not an exception.
        Assert.Null(bt.FindRemoteDeviceName(board, Address.Parse("22-33-44-55-66-78")));

        // A first argument of 30 is an inquiry of 30 × 1.28 = 38.4 s, far longer than the 5 s the
        // test waits, so only the cancel can end it in time.
        var scan = Task.Run(() => bt.Scan(board, 30, 10));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): inquiry for 30 x 1.28 s"));
        bt.CancelScan(board);
        // WhenAny returns the scan task only if the scan ended before the 5 s delay.
        Assert.Same(scan, await Task.WhenAny(scan, Task.Delay(5000)));
        // A cancelled scan returns null instead of a list.
        Assert.Null(await scan);
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): inquiry cancelled"));

        GapLeAdvertisingReportData report = null;
        // The LE scan reports advertisers through this event, and the handler keeps the last
        // report.
        bt.LeAdvertisingReportEvent += (s, r) => report = r;
        var leScan = Task.Run(() => bt.LeScan(board));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): LE scan: 1 advertiser"));
        bt.LeCancelScan(board);
        Assert.Same(leScan, await Task.WhenAny(leScan, Task.Delay(5000)));
        Assert.Equal(("22-33-44-55-66-77", "Set-top box"), (report.Address.ToString(), report.Name));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): LE scan cancelled"));
      }
    }

    [Fact]
    public async Task AdvertisingOrDiscoverableBoardIsConnectedByTheSetTopBoxAndThePairStateStored() {
      using var standIn = AddedNetworkBox();
      var db = new MemoryDbService();
      var (bt, board) = await OpenBtBoard(db);
      using (bt) {
        // A second configuration is refused and leaves nothing behind: the connection is reported once.
        Assert.Throws<Exception>(() => bt.SetConfig(board, "Miami"));
        int connections = 0;
        // The event can be raised on another thread, so the count is incremented atomically.
        bt.TargetConnectedEvent += (s, e) => Interlocked.Increment(ref connections);
        // Advertise returns once the set-top box has connected; the box gets target id 1, and the
        // board is not master.
        var result = (GapDiscoverResult)bt.Advertise(board);
        Assert.Equal(("22-33-44-55-66-77", 1, false), (new Address(result.Address).ToString(), result.TargetId, result.IsMaster));
        Assert.Equal("Module 2 (BluetoothTiStack): LE advertising (Connectable): 22-33-44-55-66-77 connected as 1", standIn.Line("Module 2 (BluetoothTiStack): LE advertising"));
        var pair = db.GetModule(745652).PairInfo.Single();
        // The connection is stored as a pairing in state Connected, with index 1, under the Miami
        // configuration.
        Assert.Equal(("22-33-44-55-66-77", BtTargetInfo.PairStateEnum.Connected, 1, "Miami"), (pair.Target.Address, pair.BtPairState, pair.Index, pair.ConfigName));

        var disconnected = new ManualResetEvent(false);
        bt.TargetDisconnectedEvent += (s, e) => disconnected.Set();
        // The disconnect is reported through TargetDisconnectedEvent, which the wait allows up to
        // 5 seconds.
        bt.DisconnectFromTarget(board, SetTopBox);
        Assert.True(disconnected.WaitOne(5000));
        Assert.Equal(1, connections);
        pair = db.GetModule(745652).PairInfo.Single();
        // After the disconnect the pairing stays, now in state Paired, with index -1.
        Assert.Equal((BtTargetInfo.PairStateEnum.Paired, -1), (pair.BtPairState, pair.Index));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): 22-33-44-55-66-77 (connection 1) disconnected"));

        // Being discoverable lets the box connect again, this time as connection 2, which the
        // stored pairing now shows.
        Assert.True(bt.MakeDiscoverable(board).Success);
        pair = db.GetModule(745652).PairInfo.Single();
        Assert.Equal((BtTargetInfo.PairStateEnum.Connected, 2), (pair.BtPairState, pair.Index));
        Assert.NotNull(standIn.Line("Module 2 (BluetoothTiStack): LE advertising (Connectable): 22-33-44-55-66-77 connected as 2"));
      }
    }

    [Fact]
    public async Task KeysPressedAndReleasedReachTheConnectedSetTopBoxThroughBtApiAndItsController() {
      using var standIn = AddedNetworkBox();
      var db = new MemoryDbService();
      var (bt, board) = await OpenBtBoard(db);
      using (bt) {
        // Found by a scan, the set-top box is a target whose pair state the connection stores.
        bt.Scan(board, 1, 1);
        // ConnectToTargetAsync uses advertising directed at the box, which connects as 1.
        var target = await bt.ConnectToTargetAsync(board, SetTopBox);
        Assert.Equal(("Set-top box", BtTargetInfo.PairStateEnum.Connected, 1), (target.Name, target.PairState, target.Index));
        Assert.Equal("Module 2 (BluetoothTiStack): LE advertising (DirectConnectable to 22-33-44-55-66-77): 22-33-44-55-66-77 connected as 1",
          standIn.Line("Module 2 (BluetoothTiStack): LE advertising"));

        // Each key goes out as a notification on handle 93. The two payload bytes are the 16-bit
        // key code, low byte first, and 00-00 means released.
        const string notification = "Module 2 (BluetoothTiStack): notification to 22-33-44-55-66-77 (connection 1) on handle 93: ";
        await bt.SendCommandAsync(board, SetTopBox, "Up", press: true);
        Assert.Equal(notification + "42-00, key 0x0042 pressed", standIn.Line(notification + "42-00"));
        await bt.SendCommandAsync(board, SetTopBox, "Up", press: false);
        Assert.Equal(notification + "00-00, key released", standIn.Line(notification + "00-00"));
        // The controller's own SendCommand takes the key name in lower case and reaches the box
        // the same way.
        bt.GetRcuControllerForModule(board).SendCommand(SetTopBox, "back", true);
        Assert.Equal(notification + "24-02, key 0x0224 pressed", standIn.Line(notification + "24-02"));
        bt.GetRcuControllerForModule(board).SendCommand(SetTopBox, "home", true);
        Assert.Equal(notification + "23-02, key 0x0223 pressed", standIn.Line(notification + "23-02"));
      }
    }

    [Fact]
    public void ShippedConfigurationsReadBackIntoTheirConfigClasses() {
      var rf4ceConfigs = new RfConfigService(new DirectoryInfo(Path.Combine(configDir, "RF4CE"))).ConfigList;
      var rf4ce = (TIRF4CEConfigInfo)rf4ceConfigs.Single(c => c.Name == "ZRC");
      // ProfileType and ControllerClass hold type names that Type.GetType resolves to the classes
      // named here.
      Assert.Equal(typeof(ZRCProfile), Type.GetType(rf4ce.ProfileType));
      Assert.Equal(TIRF4CE.RtiProfileId.RTI_PROFILE_ZRC, rf4ce.RtiConfigTable.ProfileList.Single());
      Assert.Equal(0x13, rf4ce.RtiConfigTable.ApplicationCapabilities.ByteValue); // user string, 1 device type, 1 profile
      Assert.Equal(0x0C, rf4ce.RtiConfigTable.NodeCapabilities.ByteValue);
      Assert.Equal("ObvaRo RCU", ConfigTable.UserStringAsString(rf4ce.RtiConfigTable.UserString));

      // The BT directory holds exactly one configuration.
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
      // Asking for the configurations of a directory that does not exist throws an Exception
      // naming its full path.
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
        // A config without a name is kept, and the configs read after it still load.
        File.WriteAllText(Path.Combine(dir.FullName, "Nameless.json"),
          File.ReadAllText(Path.Combine(configDir, "BT", "Miami.json")).Replace("\"Name\": \"Miami\"", "\"Name\": null"));
        File.Copy(Path.Combine(configDir, "RF4CE", "ZRC.xml"), Path.Combine(dir.FullName, "ZRC.xml"));
        // OrderBy puts null before any string, so the nameless configuration comes first.
        Assert.Equal(new[] { null, "Miami", "ZRC" }, new RfConfigService(new DirectoryInfo(dir.FullName)).ConfigList.Select(c => c.Name).OrderBy(n => n));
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
      // The HID code sits at byte 6 of the ZID report and at byte 4 of the R10 report, and the
      // other bytes are the same for every key here; '#' yields 0xFF.
      Assert.Equal(new byte[] { 2, 10, 1, 2, 0, 0, hidCode, 0, 0, 0, 0, 0 }, ZidUtil.BuildZidKeyboardReportData(code));
      Assert.Equal(new byte[] { 5, 1, 2, 0, hidCode, 0, 0, 0, 0, 0 }, ZidUtil.BuildR10ZidKeyboardReportData(code));
    }
  }

  // The README example's own database service: devices, modules, their pairings and the targets are kept in memory, in
  // one object that outlives every "using".
  class MemoryDbService : IDbService, IMetaDataService, IObvaRoDeviceService, IModuleService, ITargetService {
    private readonly List<DbObvaRoDeviceInfo> devices = new List<DbObvaRoDeviceInfo>();
    private readonly List<DbModuleInfo> modules = new List<DbModuleInfo>();
    private readonly List<DbTargetInfo> targets = new List<DbTargetInfo>();
    /// <summary>
    /// Each service property returns this one object, so all the services work on the same three
    /// lists.
    /// </summary>
    public IMetaDataService MetadataService => this;
    public IObvaRoDeviceService ObvaRoDeviceService => this;
    public IModuleService ModuleService => this;
    public ITargetService TargetService => this;
    public Version DBVersion => new Version(1, 0);
    public void Dispose() { }

    public IList<DbObvaRoDeviceInfo> ObvaRoDevices => devices;
    /// <summary>
    /// Replaces any device with the same unique key, so each key appears at most once and the new
    /// entry goes to the end.
    /// </summary>
    public void AddOrUpdateObvaRoDevice(DbObvaRoDeviceInfo d) { DeleteObvaRo(d.UniqueKey); devices.Add(d); }
    public void DeleteObvaRo(string uniqueKey) => devices.RemoveAll(d => d.UniqueKey == uniqueKey);
    /// <summary>
    /// IObvaRoDeviceService and IModuleService both declare SetToAllOffline, so each gets its own
    /// explicit implementation.
    /// </summary>
    void IObvaRoDeviceService.SetToAllOffline() => devices.ForEach(d => d.OnlineStatus = DbUtil.OnlineStatusEnum.Offline);

    // A module's pairings are rows of their own: updating the module keeps them.
    public IList<DbModuleInfo> Modules => modules;
    /// <summary>
    /// If a module with that serial number is already stored, its pair list replaces the incoming
    /// one, so an update keeps the module's pairings; only a new module keeps its own list.
    /// </summary>
    public void AddOrUpdateModule(DbModuleInfo m) { m.PairInfo = GetModule(m.SerialNumber)?.PairInfo ?? m.PairInfo; DeleteModule(m.SerialNumber); modules.Add(m); }
    public DbModuleInfo GetModule(int serialNumber) => modules.FirstOrDefault(m => m.SerialNumber == serialNumber);
    public void DeleteModule(int serialNumber) => modules.RemoveAll(m => m.SerialNumber == serialNumber);
    void IModuleService.SetToAllOffline() => modules.ForEach(m => m.OnlineStatus = DbUtil.OnlineStatusEnum.Offline);
    /// <summary>
    /// Modules without a host are skipped; ToList is needed because ForEach is a List method.
    /// </summary>
    public void SeobleNorStatusForModulesOnHost(int host, DbUtil.OnlineStatusEnum status) => modules.Where(m => m.Host?.SerialNumber == host).ToList().ForEach(m => m.OnlineStatus = status);
    public void RemoveModuleHostFromModules(int host) => modules.Where(m => m.Host?.SerialNumber == host).ToList().ForEach(m => m.Host = null);

    // A target the database does not hold yet comes in with its pairing.
    public void AddOrUpdatePairInfoForModule(int moduleSerialNumber, DbPairInfo pairInfo, DbTargetInfo.ConnTypeEnum connType) {
      var target = GetTarget(connType, pairInfo.Target.AddressObj);
      if (target == null) { pairInfo.Target.ConnType = connType; targets.Add(pairInfo.Target); } else pairInfo.Target = target;
      DeletePairInfo(moduleSerialNumber, pairInfo.Target.AddressObj);
      GetModule(moduleSerialNumber).PairInfo.Add(pairInfo);
    }
    /// <summary>
    /// Reuses the stored RF4CE target for the address, or builds a new one from the address's
    /// string form.
    /// </summary>
    public void AddOrUpdateRf4ceModuleTargetPairInfo(int moduleSerialNumber, string configName, Address targetAddress, bool isPared, int index) =>
      AddOrUpdatePairInfoForModule(moduleSerialNumber, new DbPairInfo {
        Target = GetTarget(DbTargetInfo.ConnTypeEnum.RF4CE, targetAddress) ?? new DbTargetInfo { Address = targetAddress.ToString(), ConnType = DbTargetInfo.ConnTypeEnum.RF4CE },
        ConfigName = configName, Rf4ceIsPaired = isPared, Index = index
      }, DbTargetInfo.ConnTypeEnum.RF4CE);
    public void DeletePairInfo(int moduleSerialNumber, Address targetAddress) {
      var module = GetModule(moduleSerialNumber);
      // A new list without the pairings for that address replaces the module's list.
      module.PairInfo = module.PairInfo.Where(p => !p.Target.AddressObj.Equals(targetAddress)).ToList();
    }
    /// <summary>
    /// Targets are matched here by their address string, whatever their connection type.
    /// </summary>
    public void AddOrUpdateTarget(DbTargetInfo dbTargetInfo) { targets.RemoveAll(t => t.Address == dbTargetInfo.Address); targets.Add(dbTargetInfo); }
    public IList<DbTargetInfo> Targets => throw new NotSupportedException();
    /// <summary>
    /// Builds a new list on each call, so callers cannot change the store through it.
    /// </summary>
    public IList<DbTargetInfo> GetTargetsOfConnType(DbTargetInfo.ConnTypeEnum connType) => targets.Where(t => t.ConnType == connType).ToList();
    public DbTargetInfo GetTarget(DbTargetInfo.ConnTypeEnum connType, Address address) => targets.FirstOrDefault(t => t.ConnType == connType && t.AddressObj.Equals(address));
    public RF4CETargetInfo GetRf4ceTargetInfoFromPairInfo(DbPairInfo p) =>
      new RF4CETargetInfo { Address = p.Target.AddressObj, Name = p.Target.Name, Index = p.Index, ConfigName = p.ConfigName, IsPaired = p.Rf4ceIsPaired };

    // A module's first link to a known target adds its pairing.
    public void UpdateBtModuleTargetPairState(int moduleSerialNumber, Address targetAddress, BtTargetInfo.PairStateEnum newPairState, int index) {
      var module = GetModule(moduleSerialNumber);
      var pair = module.PairInfo.FirstOrDefault(p => p.Target.AddressObj.Equals(targetAddress));
      // The Bluetooth target must already be stored, as a scan stores it; the new pairing then
      // takes its state and index below.
      if (pair == null) module.PairInfo.Add(pair = new DbPairInfo { Target = GetTarget(DbTargetInfo.ConnTypeEnum.Bluetooth, targetAddress) });
      pair.BtPairState = newPairState;
      pair.Index = index;
    }
    /// <summary>
    /// Null when the module has no pairing with that address.
    /// </summary>
    public BtTargetInfo GetBtTargetInfoFromAddress(int moduleSerialNumber, Address address) =>
      GetModule(moduleSerialNumber).PairInfo.Where(p => p.Target.AddressObj.Equals(address)).Select(p => new BtTargetInfo {
        Address = address, Name = p.Target.Name, Index = p.Index, ConfigName = p.ConfigName, PairState = p.BtPairState,
        LeAddressType = (GapProfile.GapLeAddressType)p.Target.LEAddressType
      }).FirstOrDefault();
    /// <summary>
    /// These members throw NotSupportedException, so any API path that calls them fails with that
    /// exception.
    /// </summary>
    public void DeleteAllPairInfoForModule(int moduleSerialNumber) => throw new NotSupportedException();
    public IList<DbModuleInfo> GetModulesPairedWithTarget(Address targetAddress) => throw new NotSupportedException();
    public string GetNameForTarget(Address address) => throw new NotSupportedException();
    public void DeleteTarget(Address address) => throw new NotSupportedException();
    public BtTargetInfo GetBtTargetInfoFromPairInfo(DbPairInfo dbPairInfo) => throw new NotSupportedException();
  }

}
