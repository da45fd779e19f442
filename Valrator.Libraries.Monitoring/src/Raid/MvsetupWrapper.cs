/*
 * Queries a RAID controller by running the mvsetup.exe command-line tool and parsing its text
 * output into dictionaries and SMART attribute lists. The static constructor picks the executable
 * path once. Every query then goes through GetMvsetupOutput, which throws
 * InvalidOperationException when no path was found. Each public method catches that exception and
 * returns false or an empty collection, so callers see a missing tool the same way as a missing
 * controller. The info parsers split each line on colons into a key and a value, and the device
 * lists group lines under the id header that comes before them.
 */
namespace Valrator.Libraries.Monitoring.Raid
{
    using Valrator.Libraries.CoreFramework;
    using Valrator.Libraries.Model;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public static class MvsetupWrapper
    {
        /// <summary>
        /// Sysnative is the alias through which a 32-bit process on 64-bit Windows reaches the real
        /// System32. Trying it first makes a 32-bit host run the 64-bit tool instead of being
        /// redirected to SysWOW64.
        /// </summary>
        private const string sysNative64bit = "C:\\Windows\\Sysnative\\mvsetup.exe";
        private const string sysNative32bit = "C:\\Windows\\System32\\mvsetup.exe";

        /// <summary>
        /// Set once by the static constructor. It stays null when neither path exists, a case that
        /// GetMvsetupOutput and IsControllerPresent both check.
        /// </summary>
        public static readonly string MvsetupExe;

        static MvsetupWrapper()
        {
            if (File.Exists(sysNative64bit))
            {
                MvsetupExe = sysNative64bit;
            }
            else if (File.Exists(sysNative32bit))
            {
                MvsetupExe = sysNative32bit;
            }
        }

        /// <summary>
        /// Only the exact text 'No adapter is found.' marks the controller absent; any other
        /// output, even empty output, counts as present. Only InvalidOperationException is caught,
        /// so any other failure from starting the process propagates.
        /// </summary>
        public static bool IsControllerPresent()
        {
            try
            {
                if (string.IsNullOrEmpty(MvsetupExe))
                {
                    return false;
                }
                string output = GetMvsetupOutput("info -o hba");
                if (output.Contains("No adapter is found."))
                {
                    return false;
                }

                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        public static Dictionary<string, string> GetControllerInfo()
        {
            string output = null;
            try
            {
                output = GetMvsetupOutput("info -o hba");
            }
            catch (InvalidOperationException)
            {
                return new Dictionary<string, string>();
            }
            // Output is split on Environment.NewLine. Lines without a colon are skipped, and a
            // repeated key overwrites the earlier one.
            // Values that contain colons are cut at the second colon.
            string[] lines = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, string> info = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                string[] keyValue = line.Split(':').Select(s => s.Trim()).ToArray();
                if (keyValue.Length < 2)
                {
                    continue;
                }
                info[keyValue[0]] = keyValue[1];
            }
            return info;
        }

        /// <summary>
        /// Groups lines into one dictionary per virtual disk. The loop starts at index 1, so the
        /// first non-empty line is never parsed. Lines before the first 'id: ' header are ignored
        /// because vdId is still -1, and a repeated id replaces the earlier record.
        /// </summary>
        public static Dictionary<int, Dictionary<string, string>> GetLogicalDeviceInfo()
        {
            string output = null;
            try
            {
                output = GetMvsetupOutput("info -o vd");
            }
            catch (InvalidOperationException)
            {
                return new Dictionary<int, Dictionary<string, string>>();
            }
            string[] lines = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<int, Dictionary<string, string>> vdInfo = new Dictionary<int, Dictionary<string, string>>();
            int vdId = -1;
            for (int i = 1; i < lines.Length; ++i)
            {
                string line = lines[i].Trim();
                int thisVdId;
                // The trimmed line 'id: 3' ends in '3' after splitting on spaces, so a new record
                // keyed 3 starts, seeded with 'id' set to '3'. The match is case-sensitive and
                // needs the space after the colon.
                if (line.StartsWith("id: ") && int.TryParse(line.Split(' ').Last(), out thisVdId))
                {
                    vdId = thisVdId;
                    vdInfo[vdId] = new Dictionary<string, string>();
                    vdInfo[vdId]["id"] = string.Format("{0}", vdId);
                    continue;
                }

                // Without this check, the 'Total # of VD:' summary line would be stored as a key
                // in the last record. Key/value lines follow the same colon rules as
                // GetControllerInfo.
                if (vdId >= 0 && !line.StartsWith("Total # of VD:"))
                {
                    string[] keyValue = line.Split(':').Select(s => s.Trim()).ToArray();
                    if (keyValue.Length < 2)
                    {
                        continue;
                    }
                    vdInfo[vdId][keyValue[0]] = keyValue[1];
                }
            }
            return vdInfo;
        }

        /// <summary>
        /// Has the same structure as GetLogicalDeviceInfo, keyed by the number after each 'PD ID: '
        /// header and skipping the 'Total # of PD:' line.
        /// </summary>
        public static Dictionary<int, Dictionary<string, string>> GetPhysicalDeviceInfo()
        {
            string output = null;
            try
            {
                output = GetMvsetupOutput("info -o pd");
            }
            catch (InvalidOperationException)
            {
                return new Dictionary<int, Dictionary<string, string>>();
            }
            string[] lines = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<int, Dictionary<string, string>> pdInfo = new Dictionary<int, Dictionary<string, string>>();
            int pdId = -1;
            for (int i = 1; i < lines.Length; ++i)
            {
                string line = lines[i].Trim();
                int thisPdId;
                if (line.StartsWith("PD ID: ") && int.TryParse(line.Split(' ').Last(), out thisPdId))
                {
                    pdId = thisPdId;
                    pdInfo[pdId] = new Dictionary<string, string>();
                    pdInfo[pdId]["id"] = string.Format("{0}", pdId);
                    continue;
                }

                if (pdId >= 0 && !line.StartsWith("Total # of PD:"))
                {
                    string[] keyValue = line.Split(':').Select(s => s.Trim()).ToArray();
                    if (keyValue.Length < 2)
                    {
                        continue;
                    }
                    pdInfo[pdId][keyValue[0]] = keyValue[1];
                }
            }
            return pdInfo;
        }

        /// <summary>
        /// The first three non-empty lines are skipped as headers, and with three or fewer lines
        /// the list is empty. Each remaining line must hold at least six tab-separated fields: a
        /// hex id, a name, decimal current, worst and threshold bytes, and a hex raw value. A short
        /// or malformed line throws out of the method, because only InvalidOperationException is
        /// caught.
        /// </summary>
        public static List<SmartAttribute> GetSmartAttributes(int deviceId)
        {
            string output = null;
            try
            {
                output = GetMvsetupOutput(string.Format("smart -p {0}", deviceId));
            }
            catch (InvalidOperationException)
            {
                return new List<SmartAttribute>();
            }
            string[] lines = output.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            List<SmartAttribute> attributes = new List<SmartAttribute>();
            if (lines.Length > 3)
            {
                lines = lines.Skip(3).ToArray();
                foreach (string line in lines)
                {
                    string[] tok = line.Split('\t').Select(tt => tt.Trim()).ToArray();
                    // For the fields C2, a name, 100, 100, 0 and 1A, the attribute gets Id 194,
                    // Current 100, Worst 100, Threshold 0 and RawValue 26.
                    SmartAttribute attribute = new SmartAttribute
                    {
                        Id = Convert.ToInt32(tok[0], 16),
                        Name = tok[1],
                        Current = (int)byte.Parse(tok[2]),
                        Worst = (int)byte.Parse(tok[3]),
                        Threshold = (int)byte.Parse(tok[4]),
                        RawValue = Convert.ToInt64(tok[5], 16),
                        RawBytes = tok[5].StringToByteArray()
                    };
                    attributes.Add(attribute);
                }
                // An attribute is OK when its current value is at or above its threshold: current
                // 100 with threshold 36 is OK, and a value equal to the threshold also counts as
                // OK.
                attributes.ForEach(s => s.IsOK = s.Current >= s.Threshold);
            }
            return attributes;
        }

        /// <summary>
        /// Runs the tool with the given arguments and returns everything it writes to standard
        /// output; redirecting that output requires UseShellExecute to be false. ReadToEnd blocks
        /// until the process closes its output. The exit code and standard error are not examined,
        /// so a failing command returns whatever it printed.
        /// </summary>
        private static string GetMvsetupOutput(string args)
        {
            if (string.IsNullOrEmpty(MvsetupExe))
            {
                throw new InvalidOperationException("Mvsetup.exe not found.");
            }
            ProcessStartInfo psi = new ProcessStartInfo(MvsetupExe, args);
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                return output;
            }
        }
    }
}
