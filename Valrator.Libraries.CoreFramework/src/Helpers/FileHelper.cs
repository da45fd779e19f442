using System.IO;
using System.Text;
using System.Threading;

namespace Valrator.Libraries.CoreFramework.Helpers
{
    /// <summary>
    /// Reads files that another writer (the logger) may hold open.
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Opens the file, retrying on IOException up to the given number of attempts with the given
        /// delay between them; the last failure is thrown.
        /// </summary>
        public static FileStream GetFileAccesssWithRetry(string path, FileMode mode, FileAccess access, FileShare share, int retries, int delayMilliseconds)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    return new FileStream(path, mode, access, share);
                }
                catch (IOException) when (attempt < retries)
                {
                    Thread.Sleep(delayMilliseconds);
                }
            }
        }

        public static string ReadFileStreamText(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true))
            {
                return reader.ReadToEnd();
            }
        }

        public static byte[] ReadFileStreamBytes(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
