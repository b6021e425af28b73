/*
 * Stand-in for the Windows shell's shell32.dll, built by shell.targets away from Windows.
 * SHGetFileInfo answers the type name Windows gives an extension with no registered type
 * ("TXT File" for ".txt") and, for the icon flag, a blank icon made as a GDI+ bitmap
 * (16 pixels square with the small-icon flag, 32 without): under Mono an icon handle is one.
 */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define SHGFI_SMALLICON 0x1
#define SHGFI_USEFILEATTRIBUTES 0x10
#define SHGFI_ICON 0x100
#define SHGFI_TYPENAME 0x400
#define PIXEL_FORMAT_32BPP_ARGB 0x26200A
#define GDIPLUS_NOT_INITIALIZED 18

typedef struct {
	void *hIcon;
	int iIcon;
	unsigned int dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

typedef struct {
	unsigned int GdiplusVersion;
	void *DebugEventCallback;
	int SuppressBackgroundThread;
	int SuppressExternalCodecs;
} GdiplusStartupInput;

int GdiplusStartup(unsigned long *token, const GdiplusStartupInput *input, void *output);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);

static void *create_blank_icon(int size)
{
	void *bitmap = NULL;
	int status = GdipCreateBitmapFromScan0(size, size, 0, PIXEL_FORMAT_32BPP_ARGB, NULL, &bitmap);
	if (status == GDIPLUS_NOT_INITIALIZED) {
		GdiplusStartupInput input = { 1, NULL, 0, 0 };
		unsigned long token;
		if (GdiplusStartup(&token, &input, NULL) != 0)
			return NULL;
		status = GdipCreateBitmapFromScan0(size, size, 0, PIXEL_FORMAT_32BPP_ARGB, NULL, &bitmap);
	}
	return status == 0 ? bitmap : NULL;
}

static void type_name(const char *path, char *name, size_t size)
{
	const char *file = path;
	const char *extension;
	size_t i;
	for (i = 0; path[i]; i++)
		if (path[i] == '/' || path[i] == '\\')
			file = path + i + 1;
	extension = strrchr(file, '.');
	if (extension == NULL || extension[1] == '\0') {
		snprintf(name, size, "File");
		return;
	}
	snprintf(name, size, "%s File", extension + 1);
	for (i = 0; name[i] != ' '; i++)
		name[i] = (char)toupper((unsigned char)name[i]);
}

unsigned long SHGetFileInfo(const char *path, int attributes, SHFILEINFO *info, int info_size, unsigned int flags)
{
	(void)attributes;
	if (path == NULL || info == NULL || info_size < (int)sizeof(SHFILEINFO))
		return 0;
	/* Without the flag the shell reads the file itself, so it has to exist. */
	if (!(flags & SHGFI_USEFILEATTRIBUTES) && access(path, F_OK) != 0)
		return 0;
	if (flags & SHGFI_TYPENAME)
		type_name(path, info->szTypeName, sizeof(info->szTypeName));
	if (flags & SHGFI_ICON) {
		info->hIcon = create_blank_icon((flags & SHGFI_SMALLICON) ? 16 : 32);
		if (info->hIcon == NULL)
			return 0;
	}
	return 1;
}
