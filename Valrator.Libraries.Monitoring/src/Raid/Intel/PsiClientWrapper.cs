using System;
using System.Linq;
using System.Reflection;

namespace Valrator.Libraries.Monitoring.Raid.Intel
{
    /// <summary>
    /// The 32-bit Intel RST client: PSIClient.dll, found under Program Files by
    /// IntelRaidInterface.FindPsiClientDll and read through its SDMSnapshot type.
    /// </summary>
    public static class PsiClientWrapper
    {
        private const string SnapshotTypeName = "SDMSnapshot";
        private static Assembly psiClient;

        /// <summary>
        /// False when no PSIClient.dll is installed; throws when the file is not an assembly this
        /// process can load.
        /// </summary>
        public static bool Init()
        {
            var path = IntelRaidInterface.FindPsiClientDll().FirstOrDefault();
            if (path == null)
                return false;

            psiClient = Assembly.LoadFrom(path);
            return psiClient.GetTypes().Any(t => t.Name == SnapshotTypeName);
        }

        /// <summary>
        /// Takes a new snapshot of the storage manager. Init must have returned true.
        /// </summary>
        public static RstSnapshot SDMSnapshot()
        {
            var sdmSnapshot = Activator.CreateInstance(psiClient.GetTypes().First(t => t.Name == SnapshotTypeName));
            try
            {
                return RstSnapshot.From(sdmSnapshot);
            }
            finally
            {
                (sdmSnapshot as IDisposable)?.Dispose();
            }
        }
    }
}
