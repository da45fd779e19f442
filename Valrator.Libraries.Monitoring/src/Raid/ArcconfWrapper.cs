/*
 * Runs the arcconf.exe command-line tool and turns its text output into property dictionaries,
 * SMART attribute lists and a firmware string, or uses it to apply a firmware update. The static
 * constructor locates the executable once. Every public call then goes through GetArcconfOutput,
 * which throws InvalidOperationException when no executable was found. The query methods catch
 * that and return an empty result or null, while UpdateFirmware lets it propagate. Each query
 * checks the header line with ParseControllerCount before parsing, and every command addresses
 * controller 1.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;

namespace Valrator.Libraries.Monitoring.Raid
{
    // https://download.adaptec.com/pdfs/user_guides/maxcache_arccnfg_ug.pdf
    public static class ArcconfWrapper
    {
        private static readonly string SamplePath = @"C:\Valrator\Misc\Adaptec\Sample Output\";
        /// <summary>
        /// Null until the static constructor finds arcconf.exe. It stays null when neither install
        /// folder nor any executable exists, which makes GetControllerCount return 0 and
        /// GetArcconfOutput throw.
        /// </summary>
        public static readonly string ArcconfExe = null;

        private static string GetSampleOutput(string filename)
        {
            string path = Path.Combine(SamplePath, filename);
            return string.Join(Environment.NewLine, File.ReadAllLines(path).Skip(1));
        }

        static ArcconfWrapper()
        {
            // As of this writing (12/2020), the default location is C:\Program Files\Adaptec
            string programFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Adaptec");
            // When the folder under Program Files is missing, " (x86)" is stripped from the path,
            // so a 32-bit process on a 64-bit system also checks the 64-bit Program Files folder.
            if (!Directory.Exists(programFiles))
                programFiles = programFiles.Replace(" (x86)", string.Empty);

            if (!Directory.Exists(programFiles))
                return;

            // The whole folder tree is searched, and the first arcconf.exe returned is used; when
            // none is found the field stays null.
            ArcconfExe = Directory.GetFiles(programFiles, "arcconf.exe", SearchOption.AllDirectories).FirstOrDefault();
        }

        #region Public

        /// <summary>
        /// Returns 0 without starting a process when no executable is known or the tool cannot be
        /// run; otherwise the count is read from the first non-empty output line.
        /// </summary>
        public static int GetControllerCount()
        {
            if (string.IsNullOrEmpty(ArcconfExe))
                return 0;

            string outputLine = null;
            try
            {
                outputLine = GetArcconfOutput("list");
            }
            catch (InvalidOperationException)
            {
                return 0;
            }

            return ParseControllerCount(outputLine.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).First());
        }

        public static Dictionary<string, string> GetControllerInfo()
        {
            string result = null;
            try
            {
                // The first line of this output is the controller-count header, and the property
                // lines follow it.
                result = GetArcconfOutput("getconfig 1 AD");
            }
            catch (InvalidOperationException)
            {
                return new Dictionary<string, string>();
            }


            string[] lines = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var properties = new Dictionary<string, string>();

            // A header reporting zero controllers, or one whose count fails to parse, yields an
            // empty dictionary.
            if (ParseControllerCount(lines.First()) == 0)
                return properties;

            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                // Parsing stops at this heading, so only the properties listed before it are kept.
                if (line.Equals("Connector information"))
                    break;

                // Splitting on ": " and rejoining the tail keeps values that themselves contain ":
                // ". For example, "Name : a: b" becomes key "Name" with value "a: b". Lines
                // without the separator are skipped, and a repeated key keeps its last value.
                var prop = line.Split(new string[] { ": " }, StringSplitOptions.None).Select(s => s.Trim()).ToArray();
                if (prop.Length < 2)
                    continue;

                properties[prop[0]] = string.Join(": ", prop.Skip(1));
            }

            return properties;
        }

        public static Dictionary<int, Dictionary<string, string>> GetLogicalDeviceInfo()
        {
            string result = null;
            try
            {
                result = GetArcconfOutput("getconfig 1 LD");
            }
            catch (InvalidOperationException)
            {
                return new Dictionary<int, Dictionary<string, string>>();
            }

            string[] lines = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var logicalDevices = new Dictionary<int, Dictionary<string, string>>();

            if (ParseControllerCount(lines.First()) == 0)
                return logicalDevices;

            // -1 means no device header has been seen yet, so property lines before the first
            // "Logical Device number N" line are ignored.
            int logicalDeviceId = -1;

            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();

                // The number is the last space-separated token of the header. A repeated number
                // starts a fresh, empty dictionary that replaces the earlier one.
                if (line.StartsWith("Logical Device number ") && int.TryParse(line.Split(' ').Last(), out int ldId))
                {
                    logicalDeviceId = ldId;
                    logicalDevices[logicalDeviceId] = new Dictionary<string, string>();
                }
                else if (logicalDeviceId >= 0)
                {
                    var prop = line.Split(new string[] { ": " }, StringSplitOptions.None).Select(s => s.Trim()).ToArray();
                    if (prop.Length < 2)
                        continue;

                    logicalDevices[logicalDeviceId][prop[0]] = string.Join(": ", prop.Skip(1));
                }
            }

            return logicalDevices;
        }

        /// <summary>
        /// Re-runs the full logical-device query and picks one entry. It throws
        /// KeyNotFoundException when the id is absent, including when the tool could not be run at
        /// all.
        /// </summary>
        public static Dictionary<string, string> GetLogicalDeviceInfo(int logicalDeviceId)
        {
            // Subset of GetLogicalDevices.  Not entirely sure it's needed, but it's basically free to implement.
            Dictionary<int, Dictionary<string, string>> logicalDevices = GetLogicalDeviceInfo();
            if (!logicalDevices.ContainsKey(logicalDeviceId))
                throw new KeyNotFoundException(string.Format("Logical device Id {0} could not be found.", logicalDeviceId));

            return logicalDevices[logicalDeviceId];
        }

        public static Dictionary<int, Dictionary<string, string>> GetPhysicalDeviceInfo()
        {
            string result = null;
            try
            {
                result = GetArcconfOutput("getconfig 1 PD");
            }
            catch (InvalidOperationException)
            {
                return new Dictionary<int, Dictionary<string, string>>();
            }

            string[] lines = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            var physicalDevices = new Dictionary<int, Dictionary<string, string>>();

            if (ParseControllerCount(lines.First()) == 0)
                return physicalDevices;

            // -1 keeps property lines that appear before the first "Device #N" header out of the
            // result.
            int physicalDeviceId = -1;

            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();

                // A "Device #N" header opens a new entry only when N is new. A repeat of a known
                // number falls to the else branch, where it lacks ": " and is skipped, so the
                // following properties keep filling the current device.
                if (line.StartsWith("Device #") && int.TryParse(line.Split(new char[] { '#' }).Last(), out int pdId) && !physicalDevices.ContainsKey(pdId))
                {
                    physicalDeviceId = pdId;
                    physicalDevices[physicalDeviceId] = new Dictionary<string, string>();
                }
                else if (physicalDeviceId >= 0)
                {
                    // The first line mentioning an enclosure services device ends the scan, and
                    // everything after it is discarded.
                    if (line.Contains("Enclosure Services Device"))
                        break;

                    var prop = line.Split(new string[] { ": " }, StringSplitOptions.None).Select(s => s.Trim()).ToArray();
                    if (prop.Length < 2)
                        continue;

                    physicalDevices[physicalDeviceId][prop[0]] = string.Join(": ", prop.Skip(1));
                }
            }

            // Remove physical device 0 occasionally showing up due to faulty PERC configuration.
            physicalDevices = physicalDevices.Where(kvp => kvp.Value.Any()).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            return physicalDevices;
        }

        public static Dictionary<string, string> GetPhysicalDeviceInfo(int physicalDeviceId)
        {
            Dictionary<int, Dictionary<string, string>> physicalDevices = GetPhysicalDeviceInfo();
            if (!physicalDevices.ContainsKey(physicalDeviceId))
                throw new KeyNotFoundException(string.Format("Physical device Id {0} could not be found.", physicalDeviceId));

            return physicalDevices[physicalDeviceId];
        }

        public static Dictionary<int, List<Model.SmartAttribute>> GetSmartAttributes()
        {
            string result = null;
            try
            {
                result = GetArcconfOutput("getsmartstats 1");
            }
            catch(InvalidOperationException)
            {
                return new Dictionary<int, List<Model.SmartAttribute>>();
            }

            string[] lines = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            var smartAttributes = new Dictionary<int, List<Model.SmartAttribute>>();

            if (ParseControllerCount(lines.First()) == 0)
                return smartAttributes;

            // Takes the run of consecutive lines that start with "<", beginning at the first such
            // line, and concatenates them without separators into one XML string.
            string pXml = string.Join("", lines.SkipWhile(s => !s.StartsWith("<")).TakeWhile(s => s.StartsWith("<")));
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(pXml);
            foreach (XmlNode xnPhysDrv in xmlDoc.SelectNodes("/SmartStats/PhysicalDriveSmartStats"))
            {
                // Drive ids and numeric attributes must parse or the call throws. The attribute id
                // is read as hexadecimal, so "0A" becomes 10, and IsOK is true only for a Status
                // of exactly "OK".
                int pdId = int.Parse(xnPhysDrv.Attributes["id"].Value);
                smartAttributes[pdId] = xnPhysDrv.SelectNodes("Attribute").OfType<XmlNode>().Select(xnAttr => new Model.SmartAttribute()
                {
                    Id = Convert.ToInt32(xnAttr.Attributes["id"].Value, 16),
                    Name = xnAttr.Attributes["name"].Value,
                    Current = int.Parse(xnAttr.Attributes["normalizedCurrent"].Value),
                    Worst = int.Parse(xnAttr.Attributes["normalizedWorst"].Value),
                    Threshold = int.Parse(xnAttr.Attributes["thresholdValue"].Value),
                    RawValue = long.Parse(xnAttr.Attributes["rawValue"].Value),
                    IsOK = xnAttr.Attributes["Status"].Value.Equals("OK")
                }).ToList();
            }

            // The SAS block is located separately by its "<SAS" prefix. If it is absent the string
            // is empty and the results gathered so far are returned.
            string sXml = string.Join("", lines.SkipWhile(s => !s.StartsWith("<SAS")).TakeWhile(s => s.StartsWith("<")));
            if (string.IsNullOrEmpty(sXml))
                return smartAttributes;
            xmlDoc.LoadXml(sXml);
            // SAS drives carry only name/value pairs and are always marked OK. An id already
            // filled from the first block is replaced by this list.
            foreach (XmlNode xnPhysDrv in xmlDoc.SelectNodes("/SASSmartStats/PhysicalDriveSmartStats"))
            {
                int pdId = int.Parse(xnPhysDrv.Attributes["id"].Value);
                smartAttributes[pdId] = xnPhysDrv.SelectNodes("Attribute").OfType<XmlNode>().Select(xnAttr => new Model.SmartAttribute()
                {
                    Name = xnAttr.Attributes["name"].Value,
                    SasValue = xnAttr.Attributes["Value"].Value,
                    IsOK = true
                }).ToList();
            }

            return smartAttributes;
        }

        public static string GetFirmwareVersion()
        {
            string result = null;
            try
            {
                result = GetArcconfOutput("getversion");
            }
            catch (InvalidOperationException)
            {
                return null;
            }

            var lines = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

            if (ParseControllerCount(lines.First()) == 0)
                return null;

            // Returns the text after the last colon of the first line starting with "Firmware",
            // trimmed, so "Firmware : X" gives "X". Null comes back when the tool fails, no
            // controller is reported, or no such line exists.
            var firmwareLine = lines.FirstOrDefault(l => l.StartsWith("Firmware"));
            if (string.IsNullOrEmpty(firmwareLine))
                return null;

            return firmwareLine.Split(':').Last().Trim();
        }

        public static void UpdateFirmware(string firmwarePath)
        {
            string result = null;
            try
            {
                // Double quotes are removed from the path so it can be wrapped in quotes as a
                // single argument; a null path becomes an empty quoted argument.
                result = GetArcconfOutput($"romupdate 1 \"{firmwarePath?.Replace("\"", string.Empty)}\" noprompt");
            }
            catch (InvalidOperationException)
            {
                throw; 
            }

            var lines = result.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Success needs a controller on the header line and arcconf's closing "Command
            // completed successfully." line.
            if (ParseControllerCount(lines.First()) == 0)
                throw new InvalidOperationException("No controllers found.");
            // Only the final output line is inspected, and its text is carried in the exception
            // message on failure.
            if (!lines.Last().StartsWith("Command completed successfully"))
                throw new InvalidOperationException("Firmware update failed: " + lines.Last());
        }

        #endregion Public

        #region Private

        /// <summary>
        /// Reads the text after the last colon as an integer, so a header like "Controllers found:
        /// 2" gives 2. A line without a number gives 0 because TryParse leaves the default value.
        /// </summary>
        private static int ParseControllerCount(string line)
        {
            int.TryParse(line.Split(':').Last().Trim(), out int controllerCount);
            return controllerCount;
        }

        /// <summary>
        /// Starts the executable with the given arguments, with no shell and no window, and returns
        /// everything written to standard output. ReadToEnd returns once the process closes that
        /// stream.
        /// </summary>
        private static string GetArcconfOutput(string args)
        {
            if (string.IsNullOrEmpty(ArcconfExe))
                throw new InvalidOperationException("Arcconf.exe not found.");

            var psi = new ProcessStartInfo(ArcconfExe, args);
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (var process = Process.Start(psi))
                return process.StandardOutput.ReadToEnd();
        }

        #endregion Private
    }
}
