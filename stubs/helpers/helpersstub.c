/*
 * Stand-in for the Windows system functions (kernel32.dll, ntdll.dll) that the Helpers library
 * (009, torneTec.SetupGen.Helpers) calls by P/Invoke, for running under Mono on Linux. Mono maps
 * the DLL names to this library through torneTec.SetupGen.Helpers.dll.config.
 *
 * - GetDiskFreeSpaceExW: the space of the file system that holds the path (statvfs).
 * - CreateFileW / DeviceIoControl / CloseHandle: opens a path; FSCTL_QUERY_PERSISTENT_VOLUME_STATE
 *   answers that the volume creates no 8.3 short names, which is true for Linux file systems.
 * - GetProductInfo: there is no Windows product type here (PRODUCT_UNDEFINED, FALSE).
 * - AttachConsole: a Linux process already writes to the terminal of its parent; succeeds.
 * - NtQueryInformationProcess (ProcessBasicInformation of the current process): own and parent
 *   process id.
 *
 * Failures leave errno set (Mono reports it as the last Win32 error).
 * Windows paths are read as Mono's MONO_IOMAP does: "\\?\" and "\\.\" prefixes and a drive
 * letter are dropped, backslashes become slashes.
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <string.h>
#include <sys/statvfs.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;

#define FSCTL_QUERY_PERSISTENT_VOLUME_STATE 0x0009023C
#define PERSISTENT_VOLUME_STATE_SHORT_NAME_CREATION_DISABLED 0x00000001
#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define CURRENT_PROCESS ((intptr_t)-1)
#define STATUS_SUCCESS 0
#define STATUS_INVALID_PARAMETER ((int32_t)0xC000000D)
#define STATUS_INFO_LENGTH_MISMATCH ((int32_t)0xC0000004)

/* Windows path (UTF-16) to a Linux path (UTF-8). */
static void to_unix_path(const WCHAR *in, char *out, size_t size)
{
    char utf8[4096];
    size_t n = 0;
    for (; in && *in && n + 4 < sizeof(utf8); in++) {
        uint32_t c = *in;
        if (c >= 0xD800 && c <= 0xDBFF && in[1] >= 0xDC00 && in[1] <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (in[1] - 0xDC00);
            in++;
        }
        if (c < 0x80) {
            utf8[n++] = (char)(c == '\\' ? '/' : c);
        } else if (c < 0x800) {
            utf8[n++] = (char)(0xC0 | (c >> 6));
            utf8[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            utf8[n++] = (char)(0xE0 | (c >> 12));
            utf8[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            utf8[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            utf8[n++] = (char)(0xF0 | (c >> 18));
            utf8[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            utf8[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            utf8[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    utf8[n] = 0;

    const char *p = utf8;
    if (strncmp(p, "//?/", 4) == 0 || strncmp(p, "//./", 4) == 0)
        p += 4;
    if (((p[0] | 0x20) >= 'a' && (p[0] | 0x20) <= 'z') && p[1] == ':')
        p += 2;
    if (*p == 0)
        p = "/";
    strncpy(out, p, size - 1);
    out[size - 1] = 0;
}

BOOL GetDiskFreeSpaceExW(const WCHAR *directory, uint64_t *freeBytesAvailable,
                         uint64_t *totalNumberOfBytes, uint64_t *totalNumberOfFreeBytes)
{
    char path[4096];
    struct statvfs st;
    to_unix_path(directory, path, sizeof(path));
    if (statvfs(path, &st) != 0)
        return 0;
    if (freeBytesAvailable)
        *freeBytesAvailable = (uint64_t)st.f_bavail * st.f_frsize;
    if (totalNumberOfBytes)
        *totalNumberOfBytes = (uint64_t)st.f_blocks * st.f_frsize;
    if (totalNumberOfFreeBytes)
        *totalNumberOfFreeBytes = (uint64_t)st.f_bfree * st.f_frsize;
    return 1;
}

intptr_t CreateFileW(const WCHAR *fileName, uint32_t access, uint32_t shareMode, void *security,
                     uint32_t disposition, uint32_t flags, intptr_t templateFile)
{
    char path[4096];
    to_unix_path(fileName, path, sizeof(path));
    int fd = open(path, O_RDONLY);
    if (fd < 0)
        return INVALID_HANDLE_VALUE;
    return (intptr_t)fd + 1;
}

BOOL DeviceIoControl(intptr_t device, uint32_t code, void *inBuffer, uint32_t inSize,
                     void *outBuffer, uint32_t outSize, uint32_t *bytesReturned, void *overlapped)
{
    if (code != FSCTL_QUERY_PERSISTENT_VOLUME_STATE || outSize < 16 || outBuffer == NULL) {
        errno = EINVAL;
        return 0;
    }
    uint32_t *info = (uint32_t *)outBuffer;
    memset(info, 0, 16);
    info[0] = PERSISTENT_VOLUME_STATE_SHORT_NAME_CREATION_DISABLED;
    if (bytesReturned)
        *bytesReturned = 16;
    return 1;
}

BOOL CloseHandle(intptr_t handle)
{
    return close((int)(handle - 1)) == 0;
}

BOOL GetProductInfo(uint32_t major, uint32_t minor, uint32_t spMajor, uint32_t spMinor,
                    uint32_t *productType)
{
    *productType = 0; /* PRODUCT_UNDEFINED */
    return 0;
}

BOOL AttachConsole(uint32_t processId)
{
    return 1;
}

/* PROCESS_BASIC_INFORMATION */
struct process_basic_information {
    intptr_t exitStatus;
    void *pebBaseAddress;
    uintptr_t affinityMask;
    intptr_t basePriority;
    uintptr_t uniqueProcessId;
    uintptr_t inheritedFromUniqueProcessId;
};

int32_t NtQueryInformationProcess(intptr_t process, int32_t infoClass, void *info,
                                  uint32_t infoLength, uint32_t *returnLength)
{
    if (process != CURRENT_PROCESS || infoClass != 0)
        return STATUS_INVALID_PARAMETER;
    if (infoLength < sizeof(struct process_basic_information))
        return STATUS_INFO_LENGTH_MISMATCH;
    struct process_basic_information *pbi = info;
    memset(pbi, 0, sizeof(*pbi));
    pbi->uniqueProcessId = (uintptr_t)getpid();
    pbi->inheritedFromUniqueProcessId = (uintptr_t)getppid();
    if (returnLength)
        *returnLength = sizeof(*pbi);
    return STATUS_SUCCESS;
}
