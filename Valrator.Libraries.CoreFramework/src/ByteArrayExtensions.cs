using System.Runtime.InteropServices;

namespace Valrator.Libraries.CoreFramework
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        /// Reads a structure laid out by its StructLayout from the start of the bytes.
        /// </summary>
        public static T ByteArrayToStructure<T>(this byte[] bytes)
            where T : struct
        {
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
