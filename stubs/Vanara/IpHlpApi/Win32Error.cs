// Stand-in for Vanara.PInvoke.Win32Error (a Windows error code), which the real library keeps in
// Vanara.PInvoke.Shared. That package is served, but its Win32Error.ToString() (and so every log line
// the callers write with an error code in it) calls Windows' FormatMessage, which throws
// EntryPointNotFoundException on Mono/Linux (seen in a probe). The callers log these codes on their
// error paths, so this small struct takes its place here: the codes the IpHlpApi stand-in returns,
// comparison, the uint cast, GetException() and a ToString() that names the code.
// Do not reference Vanara.PInvoke.Shared (or Vanara.PInvoke.Kernel32) beside this assembly: the two
// Win32Error types would clash.
using System;
using System.ComponentModel;

namespace Vanara.PInvoke
{
    public struct Win32Error : IEquatable<Win32Error>
    {
        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_ACCESS_DENIED = 5;
        public const uint ERROR_GEN_FAILURE = 31;
        public const uint ERROR_NOT_SUPPORTED = 50;
        public const uint ERROR_INVALID_PARAMETER = 87;
        public const uint ERROR_INSUFFICIENT_BUFFER = 122;
        public const uint ERROR_NO_DATA = 232;
        public const uint ERROR_NOT_FOUND = 1168;
        public const uint ERROR_OBJECT_ALREADY_EXISTS = 5010;

        private readonly uint value;

        public Win32Error(uint code) => value = code;

        public static implicit operator Win32Error(uint code) => new Win32Error(code);

        public static explicit operator uint(Win32Error error) => error.value;

        public static bool operator ==(Win32Error left, Win32Error right) => left.value == right.value;

        public static bool operator !=(Win32Error left, Win32Error right) => left.value != right.value;

        public static bool operator ==(Win32Error left, uint right) => left.value == right;

        public static bool operator !=(Win32Error left, uint right) => left.value != right;

        public bool Equals(Win32Error other) => value == other.value;

        public override bool Equals(object obj) => obj is Win32Error other && Equals(other);

        public override int GetHashCode() => value.GetHashCode();

        /// <summary>The exception that describes this error, or null for ERROR_SUCCESS.</summary>
        public Exception GetException(string message = null) =>
            value == ERROR_SUCCESS ? null : new Win32Exception(unchecked((int)value), message ?? ToString());

        public override string ToString()
        {
            switch (value)
            {
                case ERROR_SUCCESS: return "ERROR_SUCCESS";
                case ERROR_ACCESS_DENIED: return "ERROR_ACCESS_DENIED";
                case ERROR_GEN_FAILURE: return "ERROR_GEN_FAILURE";
                case ERROR_NOT_SUPPORTED: return "ERROR_NOT_SUPPORTED";
                case ERROR_INVALID_PARAMETER: return "ERROR_INVALID_PARAMETER";
                case ERROR_INSUFFICIENT_BUFFER: return "ERROR_INSUFFICIENT_BUFFER";
                case ERROR_NO_DATA: return "ERROR_NO_DATA";
                case ERROR_NOT_FOUND: return "ERROR_NOT_FOUND";
                case ERROR_OBJECT_ALREADY_EXISTS: return "ERROR_OBJECT_ALREADY_EXISTS";
                default: return "0x" + value.ToString("X8");
            }
        }
    }
}
