/*
 * Contracts for the device database. IDbService is disposable and exposes four sub-services:
 * metadata, host devices, modules with their pair entries, and targets. Modules are keyed by
 * serial number, devices by unique key and targets by address, with connection type narrowing some
 * target lookups. The target service also turns stored pair entries into the Bluetooth and RF4CE
 * target types the module code uses.
 */
using System;
using ObvaRo.ModuleApi.Db.Model;
using ObvaRo.ModuleApi.Module;
using ObvaRo.ModuleApi.Module.Bluetooth.TIDualBluetooth;
using ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE;

namespace ObvaRo.ModuleApi.Db
{
    public interface IDbService : IDisposable
    {
        IMetaDataService MetadataService { get; }
        IObvaRoDeviceService ObvaRoDeviceService { get; }
        IModuleService ModuleService { get; }
        ITargetService TargetService { get; }
    }

    public interface IModuleService
    {
        void AddOrUpdateModule(DbModuleInfo moduleInfo);
        System.Collections.Generic.IList<DbModuleInfo> Modules { get; }
        DbModuleInfo GetModule(int serialNumber);
        void DeleteModule(int serialNumber);
        void SetToAllOffline();
        void SeobleNorStatusForModulesOnHost(int hostSerialNumber, DbUtil.OnlineStatusEnum onlineStatus);
        /// <summary>
        /// The pair entry arrives as a DbPairInfo together with the connection type of its target.
        /// </summary>
        void AddOrUpdatePairInfoForModule(int moduleSerialNumber, DbPairInfo pairInfo, DbTargetInfo.ConnTypeEnum connType);
        /// <summary>
        /// Changes only the Bluetooth pair state of the entry found by module serial, target
        /// address and slot index.
        /// </summary>
        void UpdateBtModuleTargetPairState(int moduleSerialNumber, Address targetAddress, BtTargetInfo.PairStateEnum newPairState, int index);
        /// <summary>
        /// Takes the config name and paired flag that map to DbPairInfo's ConfigName and
        /// Rf4ceIsPaired fields.
        /// </summary>
        void AddOrUpdateRf4ceModuleTargetPairInfo(int moduleSerialNumber, string configName, Address targetAddress, bool isPared, int index);
        void DeletePairInfo(int moduleSerialNumber, Address targetAddress);
        void DeleteAllPairInfoForModule(int moduleSerialNumber);
        /// <summary>
        /// Searches across modules by target address and returns every module holding a pair entry
        /// for it.
        /// </summary>
        System.Collections.Generic.IList<DbModuleInfo> GetModulesPairedWithTarget(Address targetAddress);
        void RemoveModuleHostFromModules(int moduleHostSerialNumber);
    }

    public interface IObvaRoDeviceService
    {
        void AddOrUpdateObvaRoDevice(DbObvaRoDeviceInfo obvaRoDeviceInfo);
        System.Collections.Generic.IList<DbObvaRoDeviceInfo> ObvaRoDevices { get; }
        void DeleteObvaRo(string uniqueKey);
        void SetToAllOffline();
    }

    public interface ITargetService
    {
        void AddOrUpdateTarget(DbTargetInfo dbTargetInfo);
        System.Collections.Generic.IList<DbTargetInfo> Targets { get; }
        System.Collections.Generic.IList<DbTargetInfo> GetTargetsOfConnType(DbTargetInfo.ConnTypeEnum connType);
        DbTargetInfo GetTarget(DbTargetInfo.ConnTypeEnum connType, Address address);
        string GetNameForTarget(Address address);
        void DeleteTarget(Address address);
        /// <summary>
        /// Unlike the two pair-entry converters below, this lookup works from a module serial
        /// number and an address.
        /// </summary>
        BtTargetInfo GetBtTargetInfoFromAddress(int moduleSerialNumber, Address address);
        BtTargetInfo GetBtTargetInfoFromPairInfo(DbPairInfo dbPairInfo);
        RF4CETargetInfo GetRf4ceTargetInfoFromPairInfo(DbPairInfo dbPairInfo);
    }

    public interface IMetaDataService
    {
        /// <summary>
        /// Exposes the database version as a System.Version.
        /// </summary>
        Version DBVersion { get; }
    }
}
