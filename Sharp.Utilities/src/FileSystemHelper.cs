using System;
using System.Collections.Generic;
using System.Drawing;
using Welsatia.ShellIcons;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Win32;
using Win32.Enums;
using Win32.Structs;

namespace Sharp.Utilities
{
    /// <summary>
    /// Some useful methods on file system
    /// </summary>
    public static class FileSystemHelper
    {
        static FileSystemHelper()
        {
            // Turns on the shell icon library's image caching for every caller in the process.
            ShellIcons.CachImages = true;
        }

        /// <summary>
        /// Gets file/folder type
        /// </summary>
        public static string GetTypeDescription(string Extension)
        {
            SHFILEINFO shFile = new SHFILEINFO();

            // SHGetFileInfo with UseFileAttributes looks up the type by extension only, so the
            // file need not exist. "txt" and ".txt" both become ".txt".
            Shell32.SHGetFileInfo(
                String.Concat(
                    (Extension.StartsWith(".") ? "" : "."),
                     Extension),
                    (int)FileAttributes.Normal, ref shFile,
                    Marshal.SizeOf(shFile),
                    FileInfoFlags.TypeName | FileInfoFlags.UseFileAttributes);

            // The type name comes back in a fixed-size buffer and is trimmed before returning.
            return shFile.szTypeName.Trim();
        }

        /// <summary>
        /// Gets a handle for a file(icon) of a specific type
        /// </summary>
        public static IntPtr GetTypeIconHandle(string Extension, bool LargeIcon)
        {
            // A dummy file name carries the extension, and passing true makes the shell use the
            // extension without touching the disk. The extension is expected without a leading
            // dot: "txt" gives "AnyThing.txt".
            return ShellIcons.GetIconHandleForFile(
                String.Format("AnyThing.{0}", Extension),
                true, LargeIcon);
        }

        /// <summary>
        /// Gets an icon for a file of a specific type
        /// </summary>
        public static Icon GetTypeIcon(string Extension, bool LargeIcon)
        {
            return ShellIcons.GetIconForFile(
                String.Format("AnyThing.{0}", Extension),
                true, LargeIcon);
        }

        /// <summary>
        /// Get a bitmap for a file of a specific type
        /// </summary>
        public static Bitmap GetTypeBitmap(string Extension, bool LargeIcon)
        {
            return ShellIcons.GetBitmapForFile(
                String.Format("AnyThing.{0}", Extension),
                true, LargeIcon);
        }

        /// <summary>
        /// Get an image for a file of a specific type
        /// </summary>
        public static Image GetTypeImage(string Extension, bool LargeIcon)
        {
            return ShellIcons.GetImageForFile(
                String.Format("AnyThing.{0}", Extension),
                true, LargeIcon);
        }

        /// <summary>
        /// Get an icon for a file
        /// </summary>
        public static Icon GetIconForFile(string FilePath,
            bool UseExtension, bool LargeIcon)
        {
            return ShellIcons.GetIconForFile(FilePath, UseExtension, LargeIcon);
        }

        /// <summary>
        /// Get a bitmap for a file
        /// </summary>
        public static Bitmap GetBitmapForFile(string FilePath,
            bool UseExtension, bool LargeIcon)
        {
            return ShellIcons.GetBitmapForFile(FilePath, UseExtension, LargeIcon);
        }

        /// <summary>
        /// Get an image for a file
        /// </summary>
        public static Image GetImageForFile(string FilePath,
            bool UseExtension, bool LargeIcon)
        {
            return ShellIcons.GetImageForFile(FilePath, UseExtension, LargeIcon);
        }

        /// <summary>
        /// This function will return true if a file is locked or in use.
        /// A false means that the file is free
        /// </summary>
        /// <param name="Path">Full file path</param>
        public static bool IsFileLocked(String Path)
        {
            FileStream stream = null;

            try
            {
                // Opening for write is only a probe and creates no file; a missing file throws
                // FileNotFoundException, an IOException. An UnauthorizedAccessException is not an
                // IOException, so it propagates instead of returning true.
                stream = File.Open(Path, FileMode.Open, FileAccess.Write);
            }
            catch (IOException) //Problem!!! Could not open access local path
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or its folder does not exist
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        /// <summary>
        /// Copies source to target directory
        /// </summary>
        public static List<String> CopyDirectory(String Source, String Target, List<string> ExcludedPaths)
        {
            // Only an exception that escapes CopyDirectoryCore, such as a missing source folder,
            // reaches the caller. Per-item failures come back as messages in the returned list,
            // which is empty when everything copied.
            try
            {
                List<String> Errors = new List<string>();

                CopyDirectoryCore(Source, Target, Errors, ExcludedPaths);
                return Errors;
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                throw ex;
            }
        }

        /// <summary>
        /// Copies source to target directory, collecting error messages
        /// </summary>
        private static void CopyDirectoryCore(string SourceDirectory, string TargetDirectory,
            List<String> Errors, List<string> ExcludedPaths)
        {
            // Exclusion is an exact string match against the path as enumerated, so excluded
            // entries must be spelled the way Directory.GetDirectories and GetFiles return them,
            // built from the Source argument. An excluded folder skips its whole subtree.
            if (ExcludedPaths != null && ExcludedPaths.Contains(SourceDirectory))
                return;

            // A failure to create the target is recorded but does not stop the copy, so the file
            // copies below will likely add further messages.
            try
            {
                if (!Directory.Exists(TargetDirectory))
                {
                    Directory.CreateDirectory(TargetDirectory);
                }
            }
            catch (Exception ex)
            {
                Errors.Add(ex.Message);
            }

            //Copy directories
            var Directories = Directory.GetDirectories(SourceDirectory);
            // Subdirectories are copied before this folder's files. A failure to list them is not
            // caught here and ends the entire copy.
            foreach (string directory in Directories)
            {
                CopyDirectoryCore(
                    directory,
                    Path.Combine(TargetDirectory, Path.GetFileName(directory)),
                    Errors, ExcludedPaths);
            }

            // Each failing copy records its message and the loop goes on with the next file; a
            // failure to list the files records one message. Subfolders were already handled above.
            try
            {
                //Copy files
                var filePaths = Directory.GetFiles(SourceDirectory);
                foreach (string filePath in filePaths)
                {
                    if (ExcludedPaths != null && ExcludedPaths.Contains(filePath))
                        continue;

                    // Existing files in the target are overwritten.
                    try
                    {
                        File.Copy(filePath,
                            Path.Combine(TargetDirectory, Path.GetFileName(filePath)), true);
                    }
                    catch (Exception ex)
                    {
                        Errors.Add(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                Errors.Add(ex.Message);
            }
        }
    }
}
