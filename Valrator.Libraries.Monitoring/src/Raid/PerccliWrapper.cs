/*
 * Runs the perccli64.exe command-line tool as a hidden child process and parses its JSON output
 * for RAID controller data, mostly about controller 0. A static constructor picks the executable
 * path once, preferring Sysnative (which lets a 32-bit process reach the 64-bit System32) over
 * System32. Each public method checks that path and returns 0 or null when the tool is absent.
 * Otherwise it calls GetPerccliOutput with a command ending in "j", which asks for JSON.
 * Physical-drive output is reshaped so each drive's two properties merge into one object.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Diagnostics;
using System.IO;

namespace Valrator.Libraries.Monitoring.Raid
{
    public static class PerccliWrapper
    {
        /// <summary>
        /// Stays null when neither path exists, which every method treats as "tool not installed".
        /// </summary>
        public static readonly string PerccliExe;
        static PerccliWrapper()
        {
            if (File.Exists(@"C:\Windows\Sysnative\perccli64.exe"))
            {
                PerccliExe = @"C:\Windows\Sysnative\perccli64.exe";
            }
            else if (File.Exists(@"C:\Windows\System32\perccli64.exe"))
            {
                PerccliExe = @"C:\Windows\System32\perccli64.exe";
            }
        }

        public static int GetControllerCount()
        {
            if (string.IsNullOrEmpty(PerccliExe))
            {
                return 0;
            }
            string output = null;
            try
            {
                output = PerccliWrapper.GetPerccliOutput("show j");
            }
            catch (InvalidOperationException)
            {
                return 0;
            }
            // Reads Controllers[0], then "Response Data", then "Number of Controllers"; the catch
            // above covers only the missing-executable case.
            return int.Parse(JsonConvert.DeserializeObject<JObject>(output)["Controllers"][0]["Response Data"].Value<int>("Number of Controllers").ToString());
        }

        /// <summary>
        /// Fetch all information for a raid controller at controller 0
        /// </summary>
        public static JObject GetAllControllerInfo()
        {
            if (string.IsNullOrEmpty(PerccliExe))
            {
                return null;
            }
            string output = null;
            try
            {
                output = PerccliWrapper.GetPerccliOutput("/c0 show j");
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            var controllerResponse = JsonConvert.DeserializeObject<JObject>(output)["Controllers"][0]["Response Data"];
            return (JObject)controllerResponse;
        }

        public static JObject GetPhysicalDeviceInfo()
        {
            if (string.IsNullOrEmpty(PerccliExe))
            {
                return null;
            }
            string output = null;
            try
            {
                output = PerccliWrapper.GetPerccliOutput("/c0/eall/sall show all j");
            }
            catch (InvalidOperationException)
            {
                return null;
            }
            var pages = (JObject)JsonConvert.DeserializeObject<JObject>(output)["Controllers"][0]["Response Data"];

            // consolidate the perccli json because it's annoying with data split between two properties
            var newRoot = new JObject();
            var prop = pages.Properties().ToList();
            // Steps by two because drive properties arrive in pairs: a summary at i and its
            // details at i+1.
            for (int i = 0; i < prop.Count; i += 2)
            {
                // prop[i] is something like "Drive /c0/e252/s0"
                string key = prop[i].Name;

                JObject consolidatedObj = new JObject();
                // Keeps only the first element of the drive's summary array.
                consolidatedObj.Add("Information", prop[i].Value[0]);
                foreach (JProperty detail in prop[i + 1].Value.Children().OfType<JProperty>())
                {
                    // Strips the drive key from each detail name, e.g. "Drive /c0/e252/s0 Device
                    // attributes" becomes "Device attributes".
                    consolidatedObj.Add(detail.Name.Replace(key, "").Trim(), detail.Value);
                }
                newRoot.Add(key, consolidatedObj);
            }
            return newRoot;
        }

        private static string GetPerccliOutput(string args)
        {
            if (string.IsNullOrEmpty(PerccliExe))
            {
                throw new InvalidOperationException("Perccli64.exe not found.");
            }
            ProcessStartInfo info = new ProcessStartInfo(PerccliExe, args);
            info.RedirectStandardOutput = true;
            // Output redirection requires UseShellExecute to be false.
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            using (Process process = Process.Start(info))
            {
                // ReadToEnd blocks until the tool closes its output, so the process is disposed
                // only after it has printed everything.
                return process.StandardOutput.ReadToEnd();
            }
        }
    }
}
