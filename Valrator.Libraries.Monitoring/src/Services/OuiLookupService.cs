/*
 * Maps MAC addresses to vendor names from a file named oui.txt next to the executing assembly,
 * which the constructor reads once. Each line containing "(base 16)" yields a lowercased prefix
 * and a vendor name. Each distinct vendor name is stored once in a list, and the prefix dictionary
 * holds an index into that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Valrator.Libraries.CoreFramework;
using Valrator.Libraries.CoreFramework.Services;

namespace Valrator.Libraries.Monitoring.Services
{
    public class OuiLookupService : FrameworkServiceModelBase, IOuiLookupService
    {
        /// <summary>
        /// Only lines that contain this marker are parsed, and only when splitting on it gives
        /// exactly two parts.
        /// </summary>
        private readonly string[] lineSeparator = { "(base 16)" };
        private readonly List<string> vendorList = new List<string>();
        /// <summary>
        /// Keys are the lowercased text left of the marker. If a prefix appears on several lines,
        /// the last line's vendor index wins.
        /// </summary>
        private readonly Dictionary<string, int> macLookupTable = new Dictionary<string, int>();

        public OuiLookupService(Logger logger) : base(logger)
        {
            LoadOuiDatabase();
        }

        #region Private Methods

        private void LoadOuiDatabase()
        {
            string hex;

            string defaultOuiPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "oui.txt");

            // A missing or unreadable file is caught and logged, which leaves the collections with
            // whatever had been read, so lookups for unmatched prefixes return null.
            try
            {
                using (StreamReader reader = new StreamReader(defaultOuiPath))
                {
                    while ((hex = reader.ReadLine()) != null)
                    {
                        if (hex.Contains(lineSeparator[0]))
                        {
                            string[] parts = hex.Split(lineSeparator, StringSplitOptions.None);

                            if (parts.Length == 2)
                            {
                                string mac = parts[0].TrimEnd().ToLower();
                                string vendor = parts[1].TrimStart();

                                int vendorIndex = vendorList.IndexOf(vendor);
                                if (vendorIndex == -1)
                                {
                                    vendorIndex = vendorList.Count;
                                    vendorList.Add(vendor);
                                }
                                macLookupTable[mac] = vendorIndex;
                            }
                        }
                    }
                }

                _logger.Log(LogLevel.Debug, "Parsed {0} vendors", vendorList.Count);
                _logger.Log(LogLevel.Debug, "With {0} mac Entries", macLookupTable.Count);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Error, "Exception in oui parse: {0}", ex.Message);
            }
        }

        #endregion

        #region IOuiLookupService Implementation

        public string GetVendor(string mac)
        {
            // Strips dashes and keeps the first six characters in lowercase; for example,
            // 00-1A-2B-3C-4D-5E becomes 001a2b, which matches the key form built from the file.
            string hexMac = mac.Replace("-", "").Substring(0, 6).ToLower();
            if (macLookupTable.ContainsKey(hexMac))
            {
                return vendorList[macLookupTable[hexMac]];
            }
            return null;
        }
        #endregion
    }
}
