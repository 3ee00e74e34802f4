/*
 * Extends RfConfigInfo with TI RF4CE settings: a config table, profile type names, the enabled
 * profiles and the device type to search for.
 */
using System;
using System.Collections.Generic;
using ObvaRo.IR;
using ObvaRo.ObvaRo3;
using ObvaRo.ObvaRo3.USB;
using ObvaRo.Util;

namespace ObvaRo.ModuleApi.Module.RF4CE.TIRF4CE {
    public class TIRF4CEConfigInfo: RfConfigInfo {
        public ConfigTable RtiConfigTable { get; set; }
        public string ProfileType { get; set; }
        public string DecoratorProfileType { get; set; }
        public List<ProfileEnum> Profiles { get; set; }
        public ConfigTable.RtiDeviceType SearchDeviceType { get; set; }
        

        public TIRF4CEConfigInfo() {
        }
        
        /// <summary>
        /// The members are powers of two so profiles combine; for example, ZID | MSO = 5.
        /// </summary>
        [Flags]
        public enum ProfileEnum {
            ZID = 1,
            ZRC = 2,
            MSO = 4,
        }

    }

}
