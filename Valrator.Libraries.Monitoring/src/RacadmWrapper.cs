using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Valrator.Libraries.Monitoring
{
    /// <summary>
    /// Wrapper around Dell's racadm command-line tool (iDRAC tools) that reads configuration groups
    /// from the management controller.
    /// </summary>
    public static class RacadmWrapper
    {
        public static readonly string RacadmExe;

        static RacadmWrapper()
        {
            // The iDRAC tools install under Program Files\Dell\SysMgt\iDRACTools\racadm.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Dell\SysMgt\iDRACTools\racadm\racadm.exe");
            if (File.Exists(path))
            {
                RacadmExe = path;
            }
        }

        public static bool IsAvailable => !string.IsNullOrEmpty(RacadmExe);

        /// <summary>
        /// Reads one group with "racadm get group": each "Name=Value" line becomes an entry; the
        /// "[Key=...]" header and other lines are skipped.
        /// </summary>
        public static Dictionary<string, string> GetConfig(string group)
        {
            if (!IsAvailable)
            {
                throw new InvalidOperationException("racadm.exe not found.");
            }

            var psi = new ProcessStartInfo(RacadmExe, "get " + group);
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            string output;
            using (var process = Process.Start(psi))
            {
                output = process.StandardOutput.ReadToEnd();
            }

            var config = new Dictionary<string, string>();
            foreach (var line in output.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") || equals <= 0)
                    continue;

                // Read-only entries are marked with a leading '#'.
                config[line.Substring(0, equals).TrimStart('#').Trim()] = line.Substring(equals + 1).Trim();
            }
            return config;
        }
    }
}
