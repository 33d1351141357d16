/*
 * Stand-in for the Windows DLLs kernel32, advapi32, wininet and user32, which Mono can't call here.
 * A Mono dllmap (MONO_CONFIG, written beside this library by the build) points those DLL names at
 * it. It holds just the functions the product calls, answered from this machine:
 *  - GetNativeSystemInfo: the architecture from PROCESSOR_ARCHITECTURE, else from the machine;
 *  - WTSGetActiveConsoleSessionId, ProcessIdToSessionId: one interactive session, 1;
 *  - CreateToolhelp32Snapshot, Process32First/Next, OpenProcess, OpenProcessToken, CloseHandle: the
 *    running processes from /proc, each with its executable's file name;
 *  - CreateProcessAsUser: starts lpApplicationName (a managed exe) under mono with lpCommandLine,
 *    whose first word, as on Windows, is the program's name and not an argument;
 *  - RegOpenKeyEx, RegQueryValueEx, RegSetValueEx, RegCloseKey: string values in Mono's registry
 *    store (MONO_REGISTRY_PATH for HKLM, ~/.mono/registry for HKCU), the files that
 *    Microsoft.Win32.Registry reads and writes; one registry view;
 *  - InternetGetConnectedState: connected when a network interface other than loopback is up;
 *  - FlashWindowEx: this host has no taskbar; reports success.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <ifaddrs.h>
#include <limits.h>
#include <net/if.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/types.h>
#include <sys/utsname.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234
#define REG_SZ 1

/* ---- kernel32: system information ---- */

typedef struct {
    uint16_t wProcessorArchitecture;
    uint16_t wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress;
    void *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors;
    uint32_t dwProcessorType;
    uint32_t dwAllocationGranularity;
    uint16_t wProcessorLevel;
    uint16_t wProcessorRevision;
} SYSTEM_INFO;

static int architecture_code(const char *name)
{
    if (!strcasecmp(name, "AMD64") || !strcmp(name, "x86_64")) return 9;
    if (!strcasecmp(name, "x86") || (name[0] == 'i' && !strcmp(name + 2, "86"))) return 0;
    if (!strcasecmp(name, "IA64")) return 6;
    if (!strcasecmp(name, "ARM64") || !strcmp(name, "aarch64")) return 12;
    return 0xffff;
}

void GetNativeSystemInfo(SYSTEM_INFO *info)
{
    struct utsname machine;
    const char *arch = getenv("PROCESSOR_ARCHITECTURE");
    memset(info, 0, sizeof *info);
    if (!arch || !*arch) {
        uname(&machine);
        arch = machine.machine;
    }
    info->wProcessorArchitecture = (uint16_t)architecture_code(arch);
    info->dwPageSize = (uint32_t)sysconf(_SC_PAGESIZE);
    info->dwNumberOfProcessors = (uint32_t)sysconf(_SC_NPROCESSORS_ONLN);
    info->dwAllocationGranularity = 65536;
}

/* ---- kernel32: sessions and processes ---- */

uint32_t WTSGetActiveConsoleSessionId(void) { return 1; }

int ProcessIdToSessionId(uint32_t pid, uint32_t *session)
{
    char path[64];
    snprintf(path, sizeof path, "/proc/%u", pid);
    if (access(path, F_OK) != 0) return 0;
    *session = 1;
    return 1;
}

typedef struct {
    uint32_t dwSize;
    uint32_t cntUsage;
    uint32_t th32ProcessID;
    uintptr_t th32DefaultHeapID;
    uint32_t th32ModuleID;
    uint32_t cntThreads;
    uint32_t th32ParentProcessID;
    int32_t pcPriClassBase;
    uint32_t dwFlags;
    char szExeFile[260];
} PROCESSENTRY32;

#define SNAPSHOT_MAGIC 0x534e4150u

typedef struct {
    uint32_t magic;
    size_t count, next;
    uint32_t *pids;
} Snapshot;

void *CreateToolhelp32Snapshot(uint32_t flags, uint32_t pid)
{
    DIR *proc = opendir("/proc");
    struct dirent *entry;
    size_t capacity = 256;
    Snapshot *snap;
    (void)flags; (void)pid;
    if (!proc) return NULL;
    snap = calloc(1, sizeof *snap);
    snap->magic = SNAPSHOT_MAGIC;
    snap->pids = malloc(capacity * sizeof *snap->pids);
    while ((entry = readdir(proc)) != NULL) {
        if (!isdigit((unsigned char)entry->d_name[0])) continue;
        if (snap->count == capacity) snap->pids = realloc(snap->pids, (capacity *= 2) * sizeof *snap->pids);
        snap->pids[snap->count++] = (uint32_t)strtoul(entry->d_name, NULL, 10);
    }
    closedir(proc);
    return snap;
}

/* The file name of a process's executable; its command name when the link can't be read. */
static int process_entry(uint32_t pid, PROCESSENTRY32 *entry)
{
    char path[64], target[PATH_MAX];
    ssize_t length;
    const char *name = target;
    snprintf(path, sizeof path, "/proc/%u/exe", pid);
    length = readlink(path, target, sizeof target - 1);
    if (length > 0) {
        target[length] = 0;
        if (strrchr(target, '/')) name = strrchr(target, '/') + 1;
    } else {
        FILE *comm;
        snprintf(path, sizeof path, "/proc/%u/comm", pid);
        if (!(comm = fopen(path, "r"))) return 0;
        if (!fgets(target, sizeof target, comm)) target[0] = 0;
        fclose(comm);
        target[strcspn(target, "\n")] = 0;
    }
    entry->th32ProcessID = pid;
    snprintf(entry->szExeFile, sizeof entry->szExeFile, "%s", name);
    return 1;
}

int Process32Next(void *handle, PROCESSENTRY32 *entry)
{
    Snapshot *snap = handle;
    while (snap && snap->next < snap->count)
        if (process_entry(snap->pids[snap->next++], entry)) return 1;
    return 0;
}

int Process32First(void *handle, PROCESSENTRY32 *entry)
{
    if (!handle) return 0;
    ((Snapshot *)handle)->next = 0;
    return Process32Next(handle, entry);
}

/* A process handle or token is the process id. */
void *OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    (void)access; (void)inherit;
    return (void *)(uintptr_t)pid;
}

int OpenProcessToken(void *process, int32_t access, void **token)
{
    (void)access;
    *token = process;
    return process != NULL;
}

int CloseHandle(void *handle)
{
    Snapshot *snap = handle;
    if ((uintptr_t)handle > 0x400000 && snap->magic == SNAPSHOT_MAGIC) {
        snap->magic = 0;
        free(snap->pids);
        free(snap);
    }
    return 1;
}

/* ---- advapi32: starting a process ---- */

typedef struct {
    void *hProcess;
    void *hThread;
    int32_t dwProcessId;
    int32_t dwThreadId;
} PROCESS_INFORMATION;

/* Splits a Windows command line into arguments; double quotes hold spaces together. */
static int split_command_line(const char *line, char **argv, int max)
{
    int argc = 0;
    while (line && *line && argc < max) {
        char *arg, *out;
        int quoted = 0;
        while (*line == ' ' || *line == '\t') line++;
        if (!*line) break;
        arg = out = malloc(strlen(line) + 1);
        while (*line && (quoted || (*line != ' ' && *line != '\t'))) {
            if (*line == '"') quoted = !quoted;
            else *out++ = *line;
            line++;
        }
        *out = 0;
        argv[argc++] = arg;
    }
    return argc;
}

int CreateProcessAsUser(void *token, const char *application, const char *commandLine, void *processAttributes,
                        void *threadAttributes, int inherit, uint32_t flags, const char *environment,
                        const char *directory, void *startupInfo, PROCESS_INFORMATION *info)
{
    char *argv[128];
    int argc = 0, words;
    pid_t pid;
    (void)token; (void)processAttributes; (void)threadAttributes; (void)inherit; (void)flags; (void)environment; (void)startupInfo;
    if (!application || access(application, R_OK) != 0) {
        errno = ENOENT;
        return 0;
    }
    argv[argc++] = "mono";
    argv[argc++] = (char *)application;
    words = split_command_line(commandLine, argv + argc, 126 - argc);
    if (words > 0) {
        free(argv[argc]);
        memmove(argv + argc, argv + argc + 1, (size_t)(words - 1) * sizeof *argv);
        argc += words - 1;
    }
    argv[argc] = NULL;
    pid = fork();
    if (pid < 0) return 0;
    if (pid == 0) {
        setsid();
        if (directory && *directory && chdir(directory) != 0) _exit(127);
        execvp("mono", argv);
        _exit(127);
    }
    memset(info, 0, sizeof *info);
    info->hProcess = (void *)(uintptr_t)pid;
    info->dwProcessId = pid;
    return 1;
}

/* ---- advapi32: Mono's registry store ---- */

#define HKEY_CURRENT_USER ((uintptr_t)0x80000001u)
#define HKEY_LOCAL_MACHINE ((uintptr_t)0x80000002u)

typedef struct {
    char folder[PATH_MAX];
} RegKey;

static int key_folder(uintptr_t root, const char *subKey, char *folder, size_t size)
{
    const char *store;
    size_t length;
    if (root == HKEY_LOCAL_MACHINE) {
        store = getenv("MONO_REGISTRY_PATH");
        length = (size_t)snprintf(folder, size, "%s/LocalMachine", store && *store ? store : "/etc/mono/registry");
    } else if (root == HKEY_CURRENT_USER) {
        store = getenv("HOME");
        length = (size_t)snprintf(folder, size, "%s/.mono/registry/CurrentUser", store ? store : "");
    } else if (root > 0x80000005u) {
        length = (size_t)snprintf(folder, size, "%s", ((RegKey *)root)->folder);
    } else {
        return 0;
    }
    if (subKey && *subKey) {
        if (length + 1 + strlen(subKey) >= size) return 0;
        folder[length++] = '/';
        for (; *subKey; subKey++)
            folder[length++] = *subKey == '\\' ? '/' : (char)tolower((unsigned char)*subKey);
        folder[length] = 0;
    }
    return 1;
}

int RegOpenKeyEx(uintptr_t root, const char *subKey, uint32_t options, int32_t access, uintptr_t *result)
{
    RegKey *key = calloc(1, sizeof *key);
    struct stat info;
    (void)options; (void)access;
    *result = 0;
    if (!key_folder(root, subKey, key->folder, sizeof key->folder) || stat(key->folder, &info) != 0 || !S_ISDIR(info.st_mode)) {
        free(key);
        return ERROR_FILE_NOT_FOUND;
    }
    *result = (uintptr_t)key;
    return ERROR_SUCCESS;
}

uint32_t RegCloseKey(uintptr_t key)
{
    if (key > 0x80000005u || key < 0x80000000u) free((void *)key);
    return ERROR_SUCCESS;
}

static char *read_file(const char *path)
{
    FILE *file = fopen(path, "r");
    char *text;
    long size;
    if (!file) return NULL;
    fseek(file, 0, SEEK_END);
    size = ftell(file);
    rewind(file);
    text = malloc((size_t)size + 1);
    size = (long)fread(text, 1, (size_t)size, file);
    text[size] = 0;
    fclose(file);
    return text;
}

static void xml_escape(const char *text, char *out, size_t size)
{
    size_t n = 0;
    for (; *text && n + 7 < size; text++) {
        const char *entity = *text == '&' ? "&amp;" : *text == '<' ? "&lt;" : *text == '>' ? "&gt;" : *text == '"' ? "&quot;" : NULL;
        if (entity) n += (size_t)sprintf(out + n, "%s", entity);
        else out[n++] = *text;
    }
    out[n] = 0;
}

static void xml_unescape(const char *text, size_t length, char *out, size_t size)
{
    static const char *entities[][2] = { { "&amp;", "&" }, { "&lt;", "<" }, { "&gt;", ">" }, { "&quot;", "\"" }, { "&apos;", "'" } };
    size_t n = 0, i = 0, e;
    while (i < length && n + 1 < size) {
        for (e = 0; e < 5; e++)
            if (!strncmp(text + i, entities[e][0], strlen(entities[e][0]))) break;
        if (e < 5) {
            out[n++] = entities[e][1][0];
            i += strlen(entities[e][0]);
        } else {
            out[n++] = text[i++];
        }
    }
    out[n] = 0;
}

/* Finds <value name="NAME" ...>...</value>; gives where the element and its text start and end. */
static int find_value(const char *xml, const char *name, const char **start, const char **end, const char **text, const char **textEnd)
{
    char wanted[1024], attribute[1100];
    const char *at = xml;
    xml_escape(name, wanted, sizeof wanted);
    snprintf(attribute, sizeof attribute, "name=\"%s\"", wanted);
    while ((at = strstr(at, "<value")) != NULL) {
        const char *close = strchr(at, '>'), *found = strstr(at, attribute);
        if (!close) return 0;
        if (found && found < close && (found[-1] == ' ' || found[-1] == '\n' || found[-1] == '\t')) {
            *start = at;
            *text = close + 1;
            if (close[-1] == '/') {
                *textEnd = close + 1;
                *end = close + 1;
            } else {
                *textEnd = strstr(*text, "</value>");
                if (!*textEnd) return 0;
                *end = *textEnd + strlen("</value>");
            }
            return 1;
        }
        at = close;
    }
    return 0;
}

int RegQueryValueEx(uintptr_t key, const char *name, int32_t reserved, uint32_t *type, char *data, uint32_t *size)
{
    char path[PATH_MAX + 16], value[4096];
    const char *start, *end, *text, *textEnd;
    char *xml;
    uint32_t needed;
    (void)reserved;
    snprintf(path, sizeof path, "%s/values.xml", ((RegKey *)key)->folder);
    if (!(xml = read_file(path))) return ERROR_FILE_NOT_FOUND;
    if (!find_value(xml, name ? name : "", &start, &end, &text, &textEnd)) {
        free(xml);
        return ERROR_FILE_NOT_FOUND;
    }
    xml_unescape(text, (size_t)(textEnd - text), value, sizeof value);
    free(xml);
    needed = (uint32_t)strlen(value) + 1;
    if (type) *type = REG_SZ;
    if (data && size && *size < needed) {
        *size = needed;
        return ERROR_MORE_DATA;
    }
    if (data) memcpy(data, value, needed);
    if (size) *size = needed;
    return ERROR_SUCCESS;
}

int RegSetValueEx(uintptr_t key, const char *name, int32_t reserved, int32_t type, const char *data, int32_t size)
{
    char path[PATH_MAX + 16], escapedName[1024], escapedData[8192];
    const char *start, *end, *text, *textEnd;
    char *xml = NULL;
    FILE *file;
    (void)reserved; (void)type; (void)size;
    snprintf(path, sizeof path, "%s/values.xml", ((RegKey *)key)->folder);
    xml = read_file(path);
    xml_escape(name ? name : "", escapedName, sizeof escapedName);
    xml_escape(data ? data : "", escapedData, sizeof escapedData);
    if (!(file = fopen(path, "w"))) {
        free(xml);
        return 5;
    }
    if (xml && find_value(xml, name ? name : "", &start, &end, &text, &textEnd)) {
        fwrite(xml, 1, (size_t)(start - xml), file);
        fprintf(file, "<value name=\"%s\"\ntype=\"string\">%s</value>%s", escapedName, escapedData, end);
    } else if (xml && strstr(xml, "</values>")) {
        const char *close = strstr(xml, "</values>");
        fwrite(xml, 1, (size_t)(close - xml), file);
        fprintf(file, "<value name=\"%s\"\ntype=\"string\">%s</value>\n%s", escapedName, escapedData, close);
    } else {
        fprintf(file, "<values>\n<value name=\"%s\"\ntype=\"string\">%s</value>\n</values>\n", escapedName, escapedData);
    }
    fclose(file);
    free(xml);
    return ERROR_SUCCESS;
}

/* ---- wininet and user32 ---- */

int InternetGetConnectedState(uint32_t *flags, uint32_t reserved)
{
    struct ifaddrs *interfaces, *i;
    int connected = 0;
    (void)reserved;
    if (getifaddrs(&interfaces) != 0) return 0;
    for (i = interfaces; i; i = i->ifa_next)
        if ((i->ifa_flags & IFF_UP) && (i->ifa_flags & IFF_RUNNING) && !(i->ifa_flags & IFF_LOOPBACK)) connected = 1;
    freeifaddrs(interfaces);
    if (flags) *flags = connected ? 0x02 : 0x20; /* INTERNET_CONNECTION_LAN or _OFFLINE */
    return connected;
}

int FlashWindowEx(void *info)
{
    (void)info;
    return 1;
}
