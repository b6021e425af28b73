/*
 * P/Invoke declarations for reading a comctl32 image list (counting its images, drawing one onto a
 * device context, taking one out as an icon handle) and for deleting a gdi32 object.
 */
using System;
using System.Runtime.InteropServices;
using Sharp.UnusedReferences.Enums;

namespace Sharp.UnusedReferences
{
    /// <summary>
    /// comctl32 image list and gdi32 declarations.
    /// </summary>
    internal static class SafeNativeMethods
    {
        /// <summary>
        /// HandleRef keeps the object that wraps the handle alive until the native call returns.
        /// </summary>
        [DllImport("comctl32.dll")]
        public static extern int ImageList_GetImageCount(HandleRef ImageList);

        [DllImport("comctl32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ImageList_Draw(HandleRef ImageList, int Index, HandleRef DeviceContext, int X, int Y, int Style);

        [DllImport("comctl32.dll")]
        public static extern IntPtr ImageList_GetIcon(IntPtr ImageList, int Index, FStyle Flags);

        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr Object);
    }
}
