/*
 * Stand-in for the Windows shell's user32.dll, built by shell.targets away from Windows.
 * DestroyIcon frees an icon made by the shell32 stand-in, which is a GDI+ bitmap.
 */
#include <stddef.h>

int GdipDisposeImage(void *image);

int DestroyIcon(void *icon)
{
	return icon != NULL && GdipDisposeImage(icon) == 0;
}
