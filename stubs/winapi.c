/* Stand-in for the Windows API (Shell32, User32, kernel32) that DesktopClean and the
 * tray program call through DllImport. Built by stubs/winapi.targets into the library
 * names Mono looks for. There is no shell, window messaging or hotkey here: those calls
 * give a plain answer so the code goes on; long paths and atoms do their real work. */
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

typedef struct {
	void *hIcon;
	int iIcon;
	int dwAttributes;
	char *szDisplayName;
	char *szTypeName;
} SHFILEINFO;

/* No system image list: every item gets icon 0. */
void *SHGetFileInfo(const char *path, unsigned attributes, SHFILEINFO *info, int size, unsigned flags)
{
	info->iIcon = 0;
	return 0;
}

int SendMessage(void *hwnd, unsigned msg, void *wparam, void *lparam)
{
	return 0;
}

int SetForegroundWindow(int hwnd)
{
	return 0;
}

/* No short (8.3) names exist here, so the long path is the path itself. */
int GetLongPathName(const char *shortPath, char *longPath, int size)
{
	struct stat st;
	int length = strlen(shortPath);
	if (stat(shortPath, &st) != 0)
		return 0;
	if (length >= size)
		return length + 1;
	strcpy(longPath, shortPath);
	return length;
}

int RegisterHotKey(void *hwnd, int id, int modifiers, int vk)
{
	return 1;
}

int UnregisterHotKey(void *hwnd, int id)
{
	return 1;
}

/* Global atoms: a table of names with reference counts; ids start at 0xC000 as on Windows. */
#define MAX_ATOMS 64
static char atom_names[MAX_ATOMS][256];
static int atom_counts[MAX_ATOMS];

short GlobalAddAtom(const char *name)
{
	int i, free_slot = -1;
	if (strlen(name) >= sizeof atom_names[0])
		return 0;
	for (i = 0; i < MAX_ATOMS; i++) {
		if (atom_counts[i] > 0 && strcasecmp(atom_names[i], name) == 0) {
			atom_counts[i]++;
			return (short)(0xC000 + i);
		}
		if (atom_counts[i] == 0 && free_slot < 0)
			free_slot = i;
	}
	if (free_slot < 0)
		return 0;
	strcpy(atom_names[free_slot], name);
	atom_counts[free_slot] = 1;
	return (short)(0xC000 + free_slot);
}

/* Returns 0 on success, the atom itself when it is unknown, as on Windows. */
short GlobalDeleteAtom(short atom)
{
	int i = (unsigned short)atom - 0xC000;
	if (i < 0 || i >= MAX_ATOMS || atom_counts[i] == 0)
		return atom;
	atom_counts[i]--;
	return 0;
}
