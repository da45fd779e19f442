namespace Valrator.Libraries.CoreFramework
{
    using System.IO;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Defines extension methods that retrieve embedded resources from an <see cref="Assembly"/>.
    /// </summary>
    public static class EmbeddedResource
    {
        /// <summary>
        /// Gets a string value of an embedded resource.
        /// </summary>
        /// <param name="name">
        /// The resource value.
        /// </param>
        /// <returns>
        /// A <see cref="string"/>.
        /// </returns>
        public static string GetString(string name)
        {
            // Searched in order: this library, then the caller, then the entry assembly; the first
            // match wins. GetCallingAssembly is evaluated inside this method, so it names whoever
            // called GetString(string).
            return GetString(
                    Assembly.GetExecutingAssembly(), name) ??
                GetString(Assembly.GetCallingAssembly(), name) ??
                GetString(Assembly.GetEntryAssembly(), name);
        }

        /// <summary>
        /// Gets a string value of an embedded resource.
        /// </summary>
        /// <param name="assembly">
        /// The assemply.
        /// </param>
        /// <param name="name">
        /// The resource value.
        /// </param>
        /// <returns>
        /// A <see cref="string"/>.
        /// </returns>
        public static string GetString(Assembly assembly, string name)
        {
            if (assembly == null)
            {
                return null;
            }

            // Disposing the resource stream also releases it on the null-return path and once the
            // read finishes.
            using var stream = GetStream(assembly, name);
            if (stream == null)
            {
                return null;
            }

            // The reader detects encoding from a byte-order mark and falls back to UTF-8.
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Gets an embedded resource.
        /// </summary>
        /// <param name="name">
        /// The resource value.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/>.
        /// </returns>
        public static MemoryStream GetBytes(string name)
        {
            return GetBytes(
                    Assembly.GetExecutingAssembly(), name) ??
                GetBytes(Assembly.GetCallingAssembly(), name) ??
                GetBytes(Assembly.GetEntryAssembly(), name);
        }

        /// <summary>
        /// Gets an embedded resource.
        /// </summary>
        /// <param name="assembly">
        /// The assemply.
        /// </param>
        /// <param name="name">
        /// The resource value.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/>.
        /// </returns>
        public static MemoryStream GetBytes(Assembly assembly, string name)
        {
            if (assembly == null)
            {
                return null;
            }

            using var stream = GetStream(assembly, name);
            if (stream == null)
            {
                return null;
            }

            // Copied into memory so the result outlives the disposed resource stream; the caller
            // owns the returned MemoryStream.
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            // Rewound so the caller reads from the start rather than the end left by CopyTo.
            ms.Position = 0L;
            return ms;
        }

        /// <summary>
        /// Gets an embedded resource.
        /// </summary>
        /// <param name="name">
        /// The resource value.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/>.
        /// </returns>
        public static Stream GetStream(string name)
        {
            // Here the caller owns and must dispose the returned stream.
            return GetStream(
                    Assembly.GetExecutingAssembly(), name) ??
                GetStream(Assembly.GetCallingAssembly(), name) ??
                GetStream(Assembly.GetEntryAssembly(), name);
        }

        /// <summary>
        /// Gets an embedded resource.
        /// </summary>
        /// <param name="assembly">
        /// The assemply.
        /// </param>
        /// <param name="name">
        /// The resource value.
        /// </param>
        /// <returns>
        /// A <see cref="Stream"/>.
        /// </returns>
        public static Stream GetStream(Assembly assembly, string name)
        {
            if (assembly == null)
            {
                return null;
            }

            // The match is a case-insensitive suffix, so "a.html" finds "Root.Templates.a.html".
            // SingleOrDefault throws if two resource names end with the same text, and an empty
            // name matches every resource.
            var resourceName = assembly.GetManifestResourceNames().SingleOrDefault(s => s.EndsWith(name, System.StringComparison.OrdinalIgnoreCase));
            return !string.IsNullOrEmpty(resourceName) ? assembly.GetManifestResourceStream(resourceName) : null;
        }
    }
}
