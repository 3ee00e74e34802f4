/*
 * Checks a remote XML version list for a newer release of the running program. DoSearch runs
 * Search with the assembly and name given to the constructor, and any exception becomes its return
 * value. Search calls ReadXml to fetch the entry for the application name, fills ChangeHistoryUrl,
 * DownloadFile and LatestVersion, then compares LatestVersion with the assembly's own version to
 * set UpdateAvailable. The properties hold whatever a search set before it stopped, so after a
 * returned error some may be set and others not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace ObvaRo.Config
{
    public class SoftwareUpdateSearch
    {
        private readonly Assembly assembly;
        private readonly string appName;

        public SoftwareUpdateSearch(Assembly assembly, string appName)
        {
            this.assembly = assembly;
            this.appName = appName;
        }

        /// <summary>Reads the version list; returns the error that stopped the search, or null.</summary>
        public Exception DoSearch()
        {
            // Failures from loading the list, parsing the XML or the version-count check in Search
            // come back as the return value instead of propagating.
            try { Search(assembly, appName); }
            catch (Exception ex) { return ex; }
            return null;
        }

        /// <summary>
        /// ReadXml appends the file name and ".xml" to this base, so "SoftwareVersions" becomes
        /// this address followed by SoftwareVersions.xml.
        /// </summary>
        private const string xmlPath = "http://www.vendor.example/update-info/";

        public string ChangeHistoryUrl
        {
            get; private set;
        }
        public Version LatestVersion
        {
            get; private set;
        }
        public string DownloadFile
        {
            get; private set;
        }
        public bool UpdateAvailable
        {
            get; private set;
        }
        
        /// <summary>
        /// Loads the XML and picks the one Application element whose child firstElement has text
        /// equal to firstElementValue, and, when both second arguments are given, whose child
        /// secondElement matches too. An empty root or no match gives a new UpdateInfo. Otherwise
        /// ChangeHistoryUrl comes from the element of that name, and Versions holds one VersionInfo
        /// per Versions/VersionInfo child, or an empty list if Versions is absent.
        /// </summary>
        public static UpdateInfo ReadXml(string fileName, string firstElement, string firstElementValue, string secondElement = null, string secondElementValue = null)
        {
            string xmlFileName = xmlPath + fileName + ".xml";
            XDocument xmlDoc;
            // DTDs are refused, so a document with a DOCTYPE fails to load and the exception
            // reaches the caller.
            using (XmlReader reader = XmlReader.Create(xmlFileName, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
            {
                xmlDoc = XDocument.Load(reader);
            }
            if (xmlDoc.Root == null)
            {
                return new UpdateInfo();
            }
            // Turns a missing element into null instead of throwing on .Value.
            Func<XElement, string> extractValue = xe => xe == null ? null : xe.Value;

            XElement application;
            if (secondElement != null && secondElementValue != null)
            {
                // SingleOrDefault throws if two Application elements match, so a duplicate name in
                // the list makes the search fail.
                application = xmlDoc.Root.Elements("Application").SingleOrDefault(a => extractValue(a.Element(firstElement)).Equals(firstElementValue) &&
                                                    extractValue(a.Element(secondElement)).Equals(secondElementValue));
            }
            else
            {
                application = xmlDoc.Root.Elements("Application").SingleOrDefault(a => extractValue(a.Element(firstElement)).Equals(firstElementValue));
            }

            if (application == null)
            {
                return new UpdateInfo();
            }

            return new UpdateInfo
            {
                ChangeHistoryUrl = extractValue(application.Element("ChangeHistoryUrl")),
                Versions = application.Element("Versions") == null
                    ? new List<UpdateInfo.VersionInfo>()
                    : application.Element("Versions").Elements("VersionInfo").Select(v => new UpdateInfo.VersionInfo
                {
                    Version = extractValue(v.Element("Version")),
                    DownloadFile = extractValue(v.Element("Download"))
                }).ToList()
            };
        }

        /// <summary>
        /// Uses its own assembly and name arguments rather than the fields, so it can be called
        /// directly with other values.
        /// </summary>
        public void Search(Assembly assembly, string appName)
        {

            UpdateInfo info = ReadXml("SoftwareVersions", "Name", appName);
            // The list must give exactly one version for this application; zero or several throw.
            if (info.Versions.Count != 1)
            {
                throw new ArgumentException("Only 1 update should be available.");
            }

            ChangeHistoryUrl = info.ChangeHistoryUrl;
            DownloadFile = info.Versions[0].DownloadFile;
            // A version string that Version cannot parse leaves LatestVersion unchanged, which is
            // null on a first search. Version.CompareTo treats null as smaller than any version,
            // so no update is reported.
            try
            {
                LatestVersion = new Version(info.Versions[0].Version);
            }
            catch (Exception)
            {
                // version incorrectly formatted - handled
            }
            Version existingVersion = assembly.GetName().Version;
            if (existingVersion.CompareTo(LatestVersion) < 0)
            {
                UpdateAvailable = true;
            }
        }
    }
}
