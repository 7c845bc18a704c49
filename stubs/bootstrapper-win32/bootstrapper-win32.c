/*
 * Stand-in for the Win32 functions that the Bootstrapper (005, DataStores/Helpers.cs) P/Invokes
 * from advapi32.dll and mpr.dll; Mono maps them here by the dllmap in Bootstrapper.exe.config.
 *
 * Registry (RegOpenKeyEx, RegCreateKeyEx, RegCloseKey): Mono keeps the registry in files, one
 * folder per key (names lower-cased) under $MONO_REGISTRY_PATH or /etc/mono/registry; volatile keys
 * live under its "volatile-keys" folder, which Mono empties after a restart. These functions work
 * on that same tree, so a key created here is the key that Microsoft.Win32.Registry then opens.
 * Only HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER (Mono's user store ~/.mono/registry) are known.
 *
 * Network drives (WNetRestoreConnectionW, WNetRestoreSingleConnectionW): this machine has no
 * remembered Windows network connections, so there is nothing to restore; they answer
 * ERROR_NO_NET_OR_BAD_PATH.
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NO_NET_OR_BAD_PATH 1203
#define HKEY_CURRENT_USER ((int32_t)0x80000001)
#define HKEY_LOCAL_MACHINE ((int32_t)0x80000002)
#define REG_OPTION_VOLATILE 1
#define REG_CREATED_NEW_KEY 1
#define REG_OPENED_EXISTING_KEY 2
#define MAX_KEYS 64

static char *open_keys[MAX_KEYS];

static int hive_dir(int32_t hive, int is_volatile, char *out, size_t size)
{
    const char *root = getenv("MONO_REGISTRY_PATH");
    const char *name;
    char user_root[4096];
    if (hive == HKEY_LOCAL_MACHINE) {
        name = "LocalMachine";
        if (root == NULL || *root == '\0')
            root = "/etc/mono/registry";
    } else if (hive == HKEY_CURRENT_USER) {
        name = "CurrentUser";
        snprintf(user_root, sizeof user_root, "%s/.mono/registry", getenv("HOME") ? getenv("HOME") : "");
        root = user_root;
    } else {
        return 0;
    }
    snprintf(out, size, is_volatile ? "%s/volatile-keys/%s" : "%s/%s", root, name);
    return 1;
}

/* <hive dir>/<sub key with '\\' as '/', lower case> */
static void key_path(char *out, size_t size, const char *hive, const char *sub_key)
{
    size_t n = (size_t)snprintf(out, size, "%s/%s", hive, sub_key != NULL ? sub_key : "");
    for (size_t i = strlen(hive) + 1; i < n && i < size; i++)
        out[i] = out[i] == '\\' ? '/' : (char)tolower((unsigned char)out[i]);
}

static int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

static int make_dirs(char *path)
{
    for (char *p = path + 1; *p; p++) {
        if (*p == '/') {
            *p = '\0';
            if (mkdir(path, 0755) != 0 && errno != EEXIST) {
                *p = '/';
                return 0;
            }
            *p = '/';
        }
    }
    return mkdir(path, 0755) == 0 || errno == EEXIST;
}

static uintptr_t new_handle(const char *path)
{
    for (int i = 0; i < MAX_KEYS; i++) {
        if (open_keys[i] == NULL) {
            open_keys[i] = strdup(path);
            return (uintptr_t)(i + 1);
        }
    }
    return 0;
}

/* Finds an existing key, non-volatile or volatile. */
static int find_key(int32_t hive, const char *sub_key, char *out, size_t size)
{
    char dir[4096];
    for (int is_volatile = 0; is_volatile < 2; is_volatile++) {
        if (hive_dir(hive, is_volatile, dir, sizeof dir)) {
            key_path(out, size, dir, sub_key);
            if (is_dir(out))
                return 1;
        }
    }
    return 0;
}

/* LONG RegOpenKeyExW(HKEY, LPCWSTR, DWORD, REGSAM, PHKEY); the key name arrives as UTF-16. */
int32_t RegOpenKeyEx(int32_t hive, const uint16_t *sub_key, uint32_t options, int32_t sam, uintptr_t *result)
{
    char name[4096], path[4096];
    size_t n = 0;
    (void)options; (void)sam;
    for (; sub_key != NULL && sub_key[n] != 0 && n + 1 < sizeof name; n++)
        name[n] = sub_key[n] < 128 ? (char)sub_key[n] : '_';
    name[n] = '\0';
    *result = 0;
    if (!find_key(hive, name, path, sizeof path))
        return ERROR_FILE_NOT_FOUND;
    *result = new_handle(path);
    return *result ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}

/* LONG RegCreateKeyExA(HKEY, LPCSTR, DWORD, LPSTR, DWORD, REGSAM, LPSECURITY_ATTRIBUTES, PHKEY, LPDWORD) */
int32_t RegCreateKeyEx(int32_t hive, const char *sub_key, int32_t reserved, const char *key_class, int32_t options,
                       int32_t sam, void *security, uintptr_t *result, int32_t *disposition)
{
    char dir[4096], path[4096];
    (void)reserved; (void)key_class; (void)sam; (void)security;
    *result = 0;
    if (find_key(hive, sub_key, path, sizeof path)) {
        *disposition = REG_OPENED_EXISTING_KEY;
    } else {
        if (!hive_dir(hive, (options & REG_OPTION_VOLATILE) != 0, dir, sizeof dir))
            return ERROR_INVALID_HANDLE;
        key_path(path, sizeof path, dir, sub_key);
        if (!make_dirs(path))
            return ERROR_ACCESS_DENIED;
        *disposition = REG_CREATED_NEW_KEY;
    }
    *result = new_handle(path);
    return *result ? ERROR_SUCCESS : ERROR_ACCESS_DENIED;
}

int32_t RegCloseKey(uintptr_t key)
{
    if (key == 0 || key > MAX_KEYS || open_keys[key - 1] == NULL)
        return ERROR_INVALID_HANDLE;
    free(open_keys[key - 1]);
    open_keys[key - 1] = NULL;
    return ERROR_SUCCESS;
}

int32_t WNetRestoreConnectionW(void *window, const uint16_t *device)
{
    (void)window; (void)device;
    return ERROR_NO_NET_OR_BAD_PATH;
}

int32_t WNetRestoreSingleConnectionW(void *window, const uint16_t *device, int32_t use_ui)
{
    (void)window; (void)device; (void)use_ui;
    return ERROR_NO_NET_OR_BAD_PATH;
}
