/*
 * A plain data holder: a change-history link plus a list of versions, each pairing a version
 * string with its download file.
 */
using System.Collections.Generic;

namespace ObvaRo.Config
{
    /// <summary>One application's entry of the version list (SoftwareVersions.xml).</summary>
    public class UpdateInfo
    {
        public string ChangeHistoryUrl { get; set; }
        /// <summary>
        /// Starts as an empty list rather than null.
        /// </summary>
        public List<VersionInfo> Versions { get; set; } = new List<VersionInfo>();

        public class VersionInfo
        {
            public string Version { get; set; }
            public string DownloadFile { get; set; }
        }
    }
}
