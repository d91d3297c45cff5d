/* Stand-in for Windows CE's toolhelp.dll (the board's operating system), built as libtoolhelp.so
 * beside each program: a process snapshot of this machine's /proc. A program run by mono is listed
 * under the name of its .exe, as on the board. */
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define SNAPSHOTS 16
#define NAME_CHARS 129 /* the caller decodes 260 bytes of the WCHAR name: 129 characters and a NUL */

typedef struct { uint32_t pid, ppid, threads; char name[NAME_CHARS + 1]; } Entry;
typedef struct { int used, count, next; Entry *entries; } Snapshot;

static Snapshot snapshots[SNAPSHOTS];

static const char *base_name(const char *path)
{
	const char *p = strrchr(path, '/');
	const char *q = strrchr(path, '\\');
	if (q > p)
		p = q;
	return p ? p + 1 : path;
}

/* Fills e from /proc/<pid>; 0 for a zombie or a process that is gone. */
static int read_process(const char *pid, Entry *e)
{
	char path[64], stat[1024], cmd[4096], state;
	const char *name = NULL, *arg;
	size_t n;
	FILE *f;
	char *comm, *end;

	snprintf(path, sizeof path, "/proc/%s/stat", pid);
	if ((f = fopen(path, "r")) == NULL)
		return 0;
	n = fread(stat, 1, sizeof stat - 1, f);
	fclose(f);
	stat[n] = 0;
	comm = strchr(stat, '(');
	end = strrchr(stat, ')');
	if (comm == NULL || end == NULL || sscanf(end + 2, "%c %u %*d %*d %*d %*d %*u %*u %*u %*u %*u %*u %*u %*d %*d %*d %*d %u",
						  &state, &e->ppid, &e->threads) != 3 || state == 'Z')
		return 0;
	*end = 0;
	e->pid = (uint32_t)atoi(pid);

	snprintf(path, sizeof path, "/proc/%s/cmdline", pid);
	n = 0;
	if ((f = fopen(path, "r")) != NULL) {
		n = fread(cmd, 1, sizeof cmd - 1, f);
		fclose(f);
	}
	cmd[n] = 0;
	if (n > 0) {
		name = base_name(cmd);
		if (strncmp(name, "mono", 4) == 0)
			for (arg = cmd + strlen(cmd) + 1; arg < cmd + n; arg += strlen(arg) + 1)
				if (strlen(arg) > 4 && strcasecmp(arg + strlen(arg) - 4, ".exe") == 0) {
					name = base_name(arg);
					break;
				}
	}
	snprintf(e->name, sizeof e->name, "%s", name && *name ? name : comm + 1);
	return 1;
}

void *CreateToolhelp32Snapshot(unsigned int flags, unsigned int processId)
{
	DIR *proc;
	struct dirent *d;
	Snapshot *s;
	int h, capacity = 256;

	for (h = 0; h < SNAPSHOTS; h++)
		if (__sync_bool_compare_and_swap(&snapshots[h].used, 0, 1))
			break;
	if (h == SNAPSHOTS || (proc = opendir("/proc")) == NULL) {
		if (h < SNAPSHOTS)
			snapshots[h].used = 0;
		return (void *)(intptr_t)-1;
	}
	s = &snapshots[h];
	s->count = s->next = 0;
	s->entries = malloc(capacity * sizeof(Entry));
	while ((d = readdir(proc)) != NULL) {
		if (!isdigit((unsigned char)d->d_name[0]))
			continue;
		if (s->count == capacity)
			s->entries = realloc(s->entries, (capacity *= 2) * sizeof(Entry));
		if (read_process(d->d_name, &s->entries[s->count]))
			s->count++;
	}
	closedir(proc);
	return (void *)(intptr_t)(h + 1);
}

static Snapshot *snapshot(void *handle)
{
	intptr_t h = (intptr_t)handle - 1;
	return h >= 0 && h < SNAPSHOTS && snapshots[h].used ? &snapshots[h] : NULL;
}

static void put32(uint8_t *pe, int offset, uint32_t value)
{
	memcpy(pe + offset, &value, 4);
}

/* PROCESSENTRY32 (564 bytes): dwSize 0, cntUsage 4, th32ProcessID 8, cntThreads 20,
 * th32ParentProcessID 24, szExeFile 36 (WCHAR[260]), the rest 0. */
int Process32Next(void *handle, uint8_t *pe)
{
	Snapshot *s = snapshot(handle);
	Entry *e;
	int i;

	if (s == NULL || s->next >= s->count)
		return 0;
	e = &s->entries[s->next++];
	memset(pe + 4, 0, 560);
	put32(pe, 0, 564);
	put32(pe, 4, 1);
	put32(pe, 8, e->pid);
	put32(pe, 20, e->threads);
	put32(pe, 24, e->ppid);
	for (i = 0; e->name[i]; i++)
		pe[36 + 2 * i] = (uint8_t)e->name[i];
	return 1;
}

int Process32First(void *handle, uint8_t *pe)
{
	Snapshot *s = snapshot(handle);

	if (s == NULL)
		return 0;
	s->next = 0;
	return Process32Next(handle, pe);
}

int CloseToolhelp32Snapshot(void *handle)
{
	Snapshot *s = snapshot(handle);

	if (s == NULL)
		return 0;
	free(s->entries);
	s->entries = NULL;
	s->used = 0;
	return 1;
}
