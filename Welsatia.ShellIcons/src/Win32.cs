using System;
using System.Runtime.InteropServices;

namespace Win32
{
    /// <summary>
    /// shell32 declarations used by the shell icon and file type helpers.
    /// </summary>
    public static class Shell32
    {
        /// <summary>
        /// Fills FileInfo for the file or, with UseFileAttributes, for its extension alone; returns
        /// zero on failure.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string Path, int FileAttributes, ref Structs.SHFILEINFO FileInfo, int FileInfoSize, Enums.FileInfoFlags Flags);
    }

    /// <summary>
    /// user32 declarations.
    /// </summary>
    public static class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DestroyIcon(IntPtr Icon);
    }
}

namespace Win32.Structs
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }
}

namespace Win32.Enums
{
    /// <summary>
    /// SHGetFileInfo flags; TypeName and UseFileAttributes name the same flags as the SHGFI_ forms.
    /// </summary>
    [Flags]
    public enum FileInfoFlags : uint
    {
        SHGFI_SMALLICON = 0x1,
        SHGFI_USEFILEATTRIBUTES = 0x10,
        SHGFI_ICON = 0x100,
        TypeName = 0x400,
        UseFileAttributes = SHGFI_USEFILEATTRIBUTES
    }
}
