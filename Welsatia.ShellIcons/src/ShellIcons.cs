using System;

using System.IO;
using System.Drawing;

using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Collections;
using Win32;

namespace Welsatia.ShellIcons 
{

// Summary description for ShellIcons.
public static class ShellIcons
{
	/// <summary>
	/// Cache of small icon handles, keyed by lower-cased path or extension; only used while
	/// CachImages is true.
	/// </summary>
	static Hashtable _SmallImages;
	static Hashtable _LargeImages;

	public static System.Drawing.Image GetImageForFile(String FilePath, bool UseExtension, bool LargeIcon)
	{
		return GetBitmapForFile(FilePath, UseExtension, LargeIcon);

	}

	public static System.Drawing.Bitmap GetBitmapForFile(String FilePath, bool UseExtension, bool LargeIcon)
	{
		// The bitmap is a copy, so the icon is released here; a cached handle stays alive.
		using (Icon icon = GetIconForFile(FilePath, UseExtension, LargeIcon))
		{
			return icon.ToBitmap() ;
		}
	}


	public static System.Drawing.Icon GetIconForFile(String FilePath, bool UseExtension, bool LargeIcon)
	{
		IntPtr iconHandle = GetIconHandleForFile(FilePath, UseExtension, LargeIcon);
		Icon icon = Icon.FromHandle(iconHandle);
		if (CachImages)
		{
			return icon;
		}
		// Without the cache nothing else holds the shell's handle, so a copy that owns its own
		// handle is returned and the shell's is destroyed.
		Icon copy = (Icon)icon.Clone();
		Win32.User32.DestroyIcon(iconHandle);
		return copy;
	}

	/// <summary>
	/// With caching on, the same handle is returned on later calls for the same key, so callers
	/// sharing it must not destroy it.
	/// </summary>
	public static IntPtr GetIconHandleForFile(String FilePath, bool UseExtension, bool LargeIcon)
	{
		IntPtr iconHandle = IntPtr.Zero;
		// The cache key is what the shell is asked for: the extension when the icon is looked up
		// by extension, so files of one type share one entry.
		string key = UseExtension ? Path.GetExtension(FilePath) : FilePath;

		if (CachImages)
		{
			// A cached zero handle counts as a miss, so the shell is asked again.
			iconHandle = GetIconFromCach(key, LargeIcon);
			if (iconHandle != IntPtr.Zero)
			{
				return iconHandle;
			}
		}

		iconHandle = GetIconForFileCore(FilePath, UseExtension, LargeIcon);

		if (CachImages)
		{
			AddIconToCach(key, LargeIcon, iconHandle);
		}

		return iconHandle;
	}

	public static Hashtable SmallImages
	{
		get
		{
			// The table is created lazily only while caching is on; with caching off the getter
			// may return null.
			if (CachImages && _SmallImages == null)
			{
				_SmallImages = new Hashtable();
			}
			return _SmallImages;
		}
		set
		{
			_SmallImages = value;
		}
	}

	public static Hashtable LargeImages
	{
		get
		{	
			if (CachImages && _LargeImages == null)
			{
				_LargeImages = new Hashtable();
			}
			return _LargeImages;
		}
		set
		{
			_LargeImages = value;
		}
	}
	static bool _cachImages;
	public static bool CachImages
	{
		get 
		{
			return _cachImages;
		}
		set
		{
			_cachImages = value ;
		}
	}

//Privates
	static IntPtr GetIconForFileCore(String path, bool useExtension, bool largeIcon)
	{
		// In extension mode only the extension is passed, e.g. "C:\a\b.txt" becomes ".txt", so the
		// file need not exist.
		string key = useExtension ? Path.GetExtension(path) : path;

		return GetIconFromShell(key, useExtension, largeIcon) ;
	}

	static void AddIconToCach(String Key, bool LargeIcon, IntPtr IconData)
	{
		if (LargeIcon)
		{
			LargeImages[Key.ToLower()] = IconData;
		}
		else
		{
			SmallImages[Key.ToLower()] = IconData;
		}
	}

	static IntPtr GetIconFromCach(String Key, bool LargeIcon)
	{
		Object IconData = null;
		if (LargeIcon)
		{
			IconData = LargeImages[Key.ToLower()] ;
		}
		else
		{
			IconData = SmallImages[Key.ToLower()];
		} 

		return IconData == null ? IntPtr.Zero : (IntPtr) IconData;
	}

	private static IntPtr GetIconFromShell(string path, bool useExtension, bool largeIcon)
	{
		IntPtr retval = IntPtr.Zero;

		Win32.Structs.SHFILEINFO fileInfo = new Win32.Structs.SHFILEINFO();

		// Get flags for Win32 API call
		int attribs = (int)FileAttributes.Normal;
		Win32.Enums.FileInfoFlags flags = Win32.Enums.FileInfoFlags.SHGFI_ICON;


		if (largeIcon == false)
		{
			flags |= Win32.Enums.FileInfoFlags.SHGFI_SMALLICON;
		}

		if (useExtension == true)
		{
			// With this flag the shell uses attribs instead of reading the file, which is what
			// makes extension-only lookups work.
			flags |= Win32.Enums.FileInfoFlags.SHGFI_USEFILEATTRIBUTES;
			if (string.IsNullOrEmpty(path))
			{			
				// An empty extension (such as a path with no dot) is looked up with the directory
				// attribute.
				attribs = (int)FileAttributes.Directory;
			}
		}

		try
		{
			if (Win32.Shell32.SHGetFileInfo(path, attribs, ref fileInfo, Marshal.SizeOf(fileInfo), flags) == IntPtr.Zero)
				throw new Win32Exception(Marshal.GetLastWin32Error());
			// A nonzero return without an icon handle means no icon could be created.
			if (fileInfo.hIcon == IntPtr.Zero)
				throw new Exception("You have exceeded the maximum number of open GDI handles. Close some of the existing icon handles to avoid this condition.");
			retval = fileInfo.hIcon;

		}
		catch 
		{
			throw;
		}


		return retval;
	}

}
}
