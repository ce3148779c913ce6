using System;
using System.Runtime.InteropServices;

namespace MVc2
{
    /// <summary>
    /// The Win32 clipboard calls used to copy the plot as an enhanced metafile. The callers hold
    /// window and metafile handles as 32-bit values; they are widened to IntPtr here.
    /// </summary>
    internal static class NativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "OpenClipboard", SetLastError = true)]
        private static extern bool OpenClipboardNative(IntPtr hWndNewOwner);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool EmptyClipboard();

        [DllImport("user32.dll", EntryPoint = "SetClipboardData", SetLastError = true)]
        private static extern IntPtr SetClipboardDataNative(uint uFormat, IntPtr hMem);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool CloseClipboard();

        public static bool OpenClipboard(UInt32 hWndNewOwner)
        {
            return OpenClipboardNative(new IntPtr(hWndNewOwner));
        }

        public static IntPtr SetClipboardData(uint uFormat, UInt32 hMem)
        {
            return SetClipboardDataNative(uFormat, new IntPtr(hMem));
        }

        /// <summary>
        /// A handle cut to 32 bits is usable if it is not 0 and its top bit is clear, so that
        /// widening it again gives the same value as the sign-extended Win32 handle.
        /// </summary>
        public static bool isCompatible32BitClipboardHandle(UInt32 handle)
        {
            return (handle != 0) && (handle <= Int32.MaxValue);
        }
    }
}
