/*
 * Imports the native RtlMoveMemory so callers can copy count bytes between pointers.
 */
using System.Runtime.InteropServices;

namespace WinAPI
{
    public static class Kernel
    {
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, nint count);
    }
}
