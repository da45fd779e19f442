// Stand-in for Katana's Microsoft.Owin.FileSystems (IFileSystem, IFileInfo, PhysicalFileSystem), not served here.
// PhysicalFileSystem serves files below a root folder; a relative root is taken from the application's base folder
// (the exe folder), and a path that would leave the root finds nothing.
using System;
using System.IO;

namespace Microsoft.Owin.FileSystems
{
    public interface IFileSystem
    {
        /// <summary>Finds a file or folder by its path below the root ("/a/b.txt").</summary>
        bool TryGetFileInfo(string subpath, out IFileInfo fileInfo);
    }

    public interface IFileInfo
    {
        long Length { get; }
        string PhysicalPath { get; }
        string Name { get; }
        DateTime LastModified { get; }
        bool IsDirectory { get; }
        Stream CreateReadStream();
    }

    public class PhysicalFileSystem : IFileSystem
    {
        public PhysicalFileSystem(string root)
        {
            Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, root));
            if (!Root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                Root += Path.DirectorySeparatorChar;
        }

        /// <summary>The full path of the root folder, ending in a separator.</summary>
        public string Root { get; }

        public bool TryGetFileInfo(string subpath, out IFileInfo fileInfo)
        {
            fileInfo = null;
            var relative = (subpath ?? string.Empty).TrimStart('/', '\\');
            if (relative.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
                return false;
            var fullPath = Path.GetFullPath(Path.Combine(Root, relative));
            if (!fullPath.StartsWith(Root, StringComparison.Ordinal) && fullPath + Path.DirectorySeparatorChar != Root)
                return false;
            if (File.Exists(fullPath))
                fileInfo = new PhysicalFileInfo(new FileInfo(fullPath));
            else if (Directory.Exists(fullPath))
                fileInfo = new PhysicalDirectoryInfo(new DirectoryInfo(fullPath));
            return fileInfo != null;
        }

        private sealed class PhysicalFileInfo : IFileInfo
        {
            private readonly FileInfo _info;

            public PhysicalFileInfo(FileInfo info) { _info = info; }

            public long Length => _info.Length;
            public string PhysicalPath => _info.FullName;
            public string Name => _info.Name;
            public DateTime LastModified => _info.LastWriteTimeUtc;
            public bool IsDirectory => false;
            public Stream CreateReadStream() => new FileStream(_info.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 64 * 1024, true);
        }

        private sealed class PhysicalDirectoryInfo : IFileInfo
        {
            private readonly DirectoryInfo _info;

            public PhysicalDirectoryInfo(DirectoryInfo info) { _info = info; }

            public long Length => -1;
            public string PhysicalPath => _info.FullName;
            public string Name => _info.Name;
            public DateTime LastModified => _info.LastWriteTimeUtc;
            public bool IsDirectory => true;
            public Stream CreateReadStream() => throw new InvalidOperationException(_info.FullName + " is a folder.");
        }
    }
}
