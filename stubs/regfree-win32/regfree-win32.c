/*
 * Stand-in for the Windows DLLs that Tornetec.Regfree.Utilities (002) calls by P/Invoke, for Mono
 * on Linux: kernel32, shlwapi, mscoree and rstrtmgr, mapped to this library by the <dllmap>
 * entries in Tornetec.Regfree.Utilities.dll.config. It exports only the functions NativeMethods
 * declares and sets the Win32 error codes the callers test (Mono hands errno on as the last error).
 *
 * - File mapping (CreateFile, CreateFileMapping, MapViewOfFile, GetFileSizeEx, UnmapViewOfFile,
 *   CloseHandle): opens an existing file for reading and maps it read-only with mmap.
 * - Resources (LoadLibraryEx as data file, Enum/Find/Sizeof/Load/LockResource, FreeLibrary): reads
 *   the PE file and walks its resource directory, as Windows does for a data-file module. Names
 *   and types given as strings are UTF-16, as with the W functions.
 * - Writing resources (BeginUpdateResource, UpdateResource, EndUpdateResource): an update holds
 *   the file's resources (none with deleteExisting), adds, replaces or deletes (null data) one per
 *   call, and on commit writes the whole tree back into the file in place: the resource section
 *   grows when it is the last one; otherwise (e.g. .reloc follows it) the tree goes to a new last
 *   section ".rsrc", or, without room for one more section header (a C# compiler's exe), the
 *   relocation section moves behind the grown resource section. The data directories, SizeOfImage
 *   and SizeOfInitializedData follow; the checksum is set to 0. String names are stored upper-cased.
 * - PathRelativePathTo: relative path between two absolute paths, with '/' as separator.
 * - StrongNameSignatureVerificationEx: true when the managed image is marked strong-name signed
 *   and carries a filled-in signature blob; the RSA signature itself is not checked.
 * - Restart Manager (RmStartSession, RmRegisterResources, RmGetList, RmEndSession): lists the
 *   processes that have a registered file open or mapped, from /proc.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/mman.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint16_t WCHAR;

#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_GEN_FAILURE 31
#define ERROR_INVALID_PARAMETER 87
#define ERROR_CALL_NOT_IMPLEMENTED 120
#define ERROR_BAD_EXE_FORMAT 193
#define ERROR_MORE_DATA 234
#define ERROR_FILE_INVALID 1006
#define ERROR_RESOURCE_DATA_NOT_FOUND 1812
#define ERROR_RESOURCE_TYPE_NOT_FOUND 1813
#define ERROR_RESOURCE_NAME_NOT_FOUND 1814
#define ERROR_RESOURCE_LANG_NOT_FOUND 1815
#define ERROR_RESOURCE_ENUM_USER_STOP 15106

#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define OPEN_EXISTING 3
#define LOAD_LIBRARY_AS_DATAFILE 0x2
#define COMIMAGE_FLAGS_STRONGNAMESIGNED 0x8

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int win32_error(int unix_error)
{
    switch (unix_error)
    {
    case ENOENT: return ERROR_FILE_NOT_FOUND;
    case ENOTDIR: return ERROR_PATH_NOT_FOUND;
    case EACCES: case EPERM: case EISDIR: return ERROR_ACCESS_DENIED;
    case ENOMEM: return ERROR_NOT_ENOUGH_MEMORY;
    default: return ERROR_GEN_FAILURE;
    }
}

/* UTF-16 (as the W functions take it) to a newly allocated UTF-8 string. */
static char *utf16_to_utf8(const WCHAR *s)
{
    size_t n = 0, o = 0;
    while (s[n]) n++;
    char *r = malloc(n * 3 + 1);
    if (!r) return NULL;
    for (size_t i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) r[o++] = (char)c;
        else if (c < 0x800) { r[o++] = 0xC0 | (c >> 6); r[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { r[o++] = 0xE0 | (c >> 12); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
        else { r[o++] = 0xF0 | (c >> 18); r[o++] = 0x80 | ((c >> 12) & 0x3F); r[o++] = 0x80 | ((c >> 6) & 0x3F); r[o++] = 0x80 | (c & 0x3F); }
    }
    r[o] = 0;
    return r;
}

/* ---------------------------------------------------------------- file mapping (kernel32) */

/* A file handle goes back to Mono inside a SafeFileHandle, which Mono closes with its own close
 * call; so file handles are small tagged numbers that can never be file descriptors, and the
 * record behind one is freed when the mapping made from it is closed. */
#define FILE_HANDLE_BASE 0x52460000
#define MAX_FILES 4096

struct file_obj { char *path; int64_t size; };
static struct file_obj *files[MAX_FILES];

struct mapping_obj { struct mapping_obj *next; int file_slot; };
static struct mapping_obj *mappings;

struct view_obj { struct view_obj *next; void *addr; size_t len; };
static struct view_obj *views;

static struct file_obj *file_from_handle(void *handle, int *slot)
{
    intptr_t i = (intptr_t)handle - FILE_HANDLE_BASE;
    if (i < 0 || i >= MAX_FILES || !files[i]) return NULL;
    if (slot) *slot = (int)i;
    return files[i];
}

void *CreateFile(const char *name, uint32_t desired_access, uint32_t share, void *security,
                 uint32_t disposition, uint32_t attributes, void *template_file)
{
    struct stat st;
    if (disposition != OPEN_EXISTING) { errno = ERROR_INVALID_PARAMETER; return (void *)-1; }
    if (stat(name, &st) != 0) { errno = win32_error(errno); return (void *)-1; }
    if (S_ISDIR(st.st_mode) || access(name, R_OK) != 0) { errno = ERROR_ACCESS_DENIED; return (void *)-1; }

    struct file_obj *f = calloc(1, sizeof *f);
    if (!f || !(f->path = strdup(name))) { free(f); errno = ERROR_NOT_ENOUGH_MEMORY; return (void *)-1; }
    f->size = st.st_size;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_FILES; i++)
    {
        if (!files[i])
        {
            files[i] = f;
            pthread_mutex_unlock(&lock);
            return (void *)(intptr_t)(FILE_HANDLE_BASE + i);
        }
    }
    pthread_mutex_unlock(&lock);
    free(f->path);
    free(f);
    errno = ERROR_NOT_ENOUGH_MEMORY;
    return (void *)-1;
}

int GetFileSizeEx(void *file, int64_t *size)
{
    pthread_mutex_lock(&lock);
    struct file_obj *f = file_from_handle(file, NULL);
    if (f) *size = f->size;
    pthread_mutex_unlock(&lock);
    if (!f) { errno = ERROR_INVALID_HANDLE; return 0; }
    return 1;
}

void *CreateFileMapping(void *file, void *attributes, uint32_t protection,
                        uint32_t size_high, uint32_t size_low, const char *name)
{
    int slot;
    pthread_mutex_lock(&lock);
    struct file_obj *f = file_from_handle(file, &slot);
    struct mapping_obj *m = NULL;
    int error = ERROR_INVALID_HANDLE;
    if (f && f->size == 0) error = ERROR_FILE_INVALID;
    else if (f && (m = calloc(1, sizeof *m)) != NULL)
    {
        m->file_slot = slot;
        m->next = mappings;
        mappings = m;
    }
    else if (f) error = ERROR_NOT_ENOUGH_MEMORY;
    pthread_mutex_unlock(&lock);
    if (!m) errno = error;
    return m;
}

void *MapViewOfFile(void *mapping, uint32_t access, uint32_t offset_high, uint32_t offset_low, size_t bytes)
{
    pthread_mutex_lock(&lock);
    struct mapping_obj *m = mappings;
    while (m && m != mapping) m = m->next;
    struct file_obj *f = m ? files[m->file_slot] : NULL;
    char *path = f ? strdup(f->path) : NULL;
    int64_t size = f ? f->size : 0;
    pthread_mutex_unlock(&lock);
    if (!path) { errno = ERROR_INVALID_HANDLE; return NULL; }
    if (offset_high || offset_low || (bytes && (int64_t)bytes > size)) { free(path); errno = ERROR_INVALID_PARAMETER; return NULL; }

    size_t len = bytes ? bytes : (size_t)size;
    int fd = open(path, O_RDONLY);
    free(path);
    if (fd < 0) { errno = win32_error(errno); return NULL; }
    void *addr = mmap(NULL, len, PROT_READ, MAP_PRIVATE, fd, 0);
    int map_error = errno;
    close(fd);
    struct view_obj *v = addr != MAP_FAILED ? malloc(sizeof *v) : NULL;
    if (!v)
    {
        if (addr != MAP_FAILED) munmap(addr, len);
        errno = addr == MAP_FAILED ? win32_error(map_error) : ERROR_NOT_ENOUGH_MEMORY;
        return NULL;
    }
    v->addr = addr;
    v->len = len;
    pthread_mutex_lock(&lock);
    v->next = views;
    views = v;
    pthread_mutex_unlock(&lock);
    return addr;
}

int UnmapViewOfFile(void *address)
{
    pthread_mutex_lock(&lock);
    struct view_obj **p = &views;
    while (*p && (*p)->addr != address) p = &(*p)->next;
    struct view_obj *v = *p;
    if (v) *p = v->next;
    pthread_mutex_unlock(&lock);
    if (!v) { errno = ERROR_INVALID_PARAMETER; return 0; }
    munmap(v->addr, v->len);
    free(v);
    return 1;
}

/* Closes a file mapping handle, and with it the file record it was made from. */
int CloseHandle(void *handle)
{
    pthread_mutex_lock(&lock);
    struct mapping_obj **p = &mappings;
    while (*p && *p != handle) p = &(*p)->next;
    struct mapping_obj *m = *p;
    if (m)
    {
        *p = m->next;
        if (files[m->file_slot])
        {
            free(files[m->file_slot]->path);
            free(files[m->file_slot]);
            files[m->file_slot] = NULL;
        }
        free(m);
    }
    pthread_mutex_unlock(&lock);
    if (!m) { errno = ERROR_INVALID_HANDLE; return 0; }
    return 1;
}

/* ---------------------------------------------------------------- PE image and resources */

struct image
{
    uint8_t *data;
    size_t size;
    const uint8_t *sections;     /* section table */
    unsigned section_count;
    const uint8_t *dirs;         /* data directories */
    unsigned dir_count;
};

struct module { struct image img; uint32_t rsrc; uint32_t rsrc_size; /* file offset and size of the resource directory */ };

static uint16_t rd16(const uint8_t *p) { return (uint16_t)(p[0] | p[1] << 8); }
static uint32_t rd32(const uint8_t *p) { return (uint32_t)rd16(p) | (uint32_t)rd16(p + 2) << 16; }

/* File offset of an RVA, or 0 when no section holds it. */
static uint32_t rva_to_offset(const struct image *img, uint32_t rva)
{
    for (unsigned i = 0; i < img->section_count; i++)
    {
        const uint8_t *s = img->sections + i * 40;
        uint32_t vsize = rd32(s + 8), va = rd32(s + 12), raw_size = rd32(s + 16), raw = rd32(s + 20);
        if (vsize == 0) vsize = raw_size;
        if (rva >= va && rva < va + vsize)
            return rva - va < raw_size ? raw + (rva - va) : 0;
    }
    return 0;
}

/* Reads a whole PE file; sets errno to a Win32 error and returns 0 on failure. */
static int load_image(const char *path, struct image *img)
{
    memset(img, 0, sizeof *img);
    int fd = open(path, O_RDONLY);
    struct stat st;
    if (fd < 0 || fstat(fd, &st) != 0) { int e = win32_error(errno); if (fd >= 0) close(fd); errno = e; return 0; }
    if (S_ISDIR(st.st_mode)) { close(fd); errno = ERROR_ACCESS_DENIED; return 0; }
    img->size = (size_t)st.st_size;
    img->data = malloc(img->size ? img->size : 1);
    size_t done = 0;
    while (img->data && done < img->size)
    {
        ssize_t r = read(fd, img->data + done, img->size - done);
        if (r <= 0) break;
        done += (size_t)r;
    }
    close(fd);
    if (!img->data || done != img->size) { free(img->data); img->data = NULL; errno = ERROR_GEN_FAILURE; return 0; }

    const uint8_t *d = img->data;
    uint32_t nt = img->size >= 64 ? rd32(d + 60) : 0;
    if (img->size < 64 || rd16(d) != 0x5A4D || nt > img->size - 24 || rd32(d + nt) != 0x00004550)
    {
        free(img->data);
        img->data = NULL;
        errno = ERROR_BAD_EXE_FORMAT;
        return 0;
    }
    unsigned count = rd16(d + nt + 6), opt_size = rd16(d + nt + 20);
    uint32_t opt = nt + 24, magic = opt + 2 <= img->size ? rd16(d + opt) : 0;
    uint32_t dirs = magic == 0x10b ? opt + 96 : magic == 0x20b ? opt + 112 : 0;
    uint64_t table = (uint64_t)opt + opt_size;
    if (!dirs || dirs + 4 > img->size || table + count * 40ull > img->size)
    {
        free(img->data);
        img->data = NULL;
        errno = ERROR_BAD_EXE_FORMAT;
        return 0;
    }
    img->dir_count = rd32(d + dirs - 4);
    if (img->dir_count > 16) img->dir_count = 16;
    while (img->dir_count && dirs + img->dir_count * 8ull > opt + opt_size) img->dir_count--;
    img->dirs = d + dirs;
    img->sections = d + table;
    img->section_count = count;
    return 1;
}

/* File offset and size of data directory entry i, or 0 when missing or outside the file. */
static uint32_t directory(const struct image *img, unsigned i, uint32_t *size)
{
    if (i >= img->dir_count) return 0;
    uint32_t rva = rd32(img->dirs + i * 8), len = rd32(img->dirs + i * 8 + 4);
    uint32_t off = rva && len ? rva_to_offset(img, rva) : 0;
    if (!off || off > img->size || len > img->size - off) return 0;
    *size = len;
    return off;
}

void *LoadLibraryEx(const char *name, void *file, uint32_t flags)
{
    if (!(flags & LOAD_LIBRARY_AS_DATAFILE)) { errno = ERROR_CALL_NOT_IMPLEMENTED; return NULL; }
    struct module *m = calloc(1, sizeof *m);
    if (!m) { errno = ERROR_NOT_ENOUGH_MEMORY; return NULL; }
    if (!load_image(name, &m->img)) { int e = errno; free(m); errno = e; return NULL; }
    m->rsrc = directory(&m->img, 2, &m->rsrc_size);
    return m;
}

int FreeLibrary(void *module)
{
    struct module *m = module;
    if (!m) { errno = ERROR_INVALID_HANDLE; return 0; }
    free(m->img.data);
    free(m);
    return 1;
}

/* A resource directory at offset dir (relative to the resource section): entry count and entries. */
static const uint8_t *dir_entries(const struct module *m, uint32_t dir, unsigned *count)
{
    if (!m->rsrc || dir > m->rsrc_size || m->rsrc_size - dir < 16) { *count = 0; return NULL; }
    const uint8_t *p = m->img.data + m->rsrc + dir;
    unsigned n = rd16(p + 12) + rd16(p + 14);
    while (n && (uint64_t)dir + 16 + n * 8ull > m->rsrc_size) n--;
    *count = n;
    return p + 16;
}

/* The UTF-16 name of a named entry, copied with a terminating NUL. */
static WCHAR *entry_name(const struct module *m, const uint8_t *entry)
{
    uint32_t off = rd32(entry) & 0x7FFFFFFF;
    if (off + 2ull > m->rsrc_size) return NULL;
    const uint8_t *p = m->img.data + m->rsrc + off;
    unsigned len = rd16(p);
    if (off + 2ull + len * 2ull > m->rsrc_size) return NULL;
    WCHAR *s = malloc((len + 1) * sizeof(WCHAR));
    if (!s) return NULL;
    for (unsigned i = 0; i < len; i++) s[i] = rd16(p + 2 + i * 2);
    s[len] = 0;
    return s;
}

static int is_int_resource(const void *p) { return ((uintptr_t)p >> 16) == 0; }

static WCHAR upcase(WCHAR c) { return c < 0x80 ? (WCHAR)toupper(c) : c; }

/* Orders keys as a resource directory does: names (upper-cased) before ids, ids ascending. */
static int key_cmp(const void *a, const void *b)
{
    int ia = is_int_resource(a), ib = is_int_resource(b);
    if (ia != ib) return ia - ib;
    if (ia) return (uintptr_t)a < (uintptr_t)b ? -1 : (uintptr_t)a > (uintptr_t)b;
    const WCHAR *s = a, *t = b;
    while (*s && upcase(*s) == upcase(*t)) s++, t++;
    return upcase(*s) - upcase(*t);
}

static int entry_matches(const struct module *m, const uint8_t *entry, const void *key)
{
    uint32_t name = rd32(entry);
    if (is_int_resource(key)) return !(name & 0x80000000) && name == (uintptr_t)key;
    if (!(name & 0x80000000)) return 0;
    WCHAR *s = entry_name(m, entry);
    int same = s && !key_cmp(s, key);
    free(s);
    return same;
}

/* Offset of the subdirectory of the entry named key in directory dir, or -1. */
static int64_t find_subdir(const struct module *m, uint32_t dir, const void *key)
{
    unsigned n;
    const uint8_t *e = dir_entries(m, dir, &n);
    for (unsigned i = 0; i < n; i++, e += 8)
        if ((rd32(e + 4) & 0x80000000) && entry_matches(m, e, key)) return rd32(e + 4) & 0x7FFFFFFF;
    return -1;
}

/* Passes an entry's name as Windows does: an integer identifier or a UTF-16 string. */
static const void *name_arg(const struct module *m, const uint8_t *entry, WCHAR **allocated)
{
    *allocated = NULL;
    if (!(rd32(entry) & 0x80000000)) return (const void *)(uintptr_t)rd32(entry);
    *allocated = entry_name(m, entry);
    return *allocated;
}

typedef int (*EnumResTypeProc)(void *module, const void *type, intptr_t param);
typedef int (*EnumResNameProc)(void *module, const void *type, const void *name, intptr_t param);
typedef int (*EnumResLangProc)(void *module, const void *type, const void *name, uint16_t language, intptr_t param);

int EnumResourceTypes(void *module, EnumResTypeProc proc, intptr_t param)
{
    struct module *m = module;
    unsigned n;
    const uint8_t *e = m ? dir_entries(m, 0, &n) : NULL;
    if (!e) { errno = ERROR_RESOURCE_DATA_NOT_FOUND; return 0; }
    for (unsigned i = 0; i < n; i++, e += 8)
    {
        WCHAR *s;
        const void *type = name_arg(m, e, &s);
        int go = type ? proc(module, type, param) : 1;
        free(s);
        if (!go) { errno = ERROR_RESOURCE_ENUM_USER_STOP; return 0; }
    }
    return 1;
}

int EnumResourceNames(void *module, const void *type, EnumResNameProc proc, intptr_t param)
{
    struct module *m = module;
    int64_t dir = m ? find_subdir(m, 0, type) : -1;
    if (dir < 0) { errno = ERROR_RESOURCE_TYPE_NOT_FOUND; return 0; }
    unsigned n;
    const uint8_t *e = dir_entries(m, (uint32_t)dir, &n);
    for (unsigned i = 0; i < n; i++, e += 8)
    {
        WCHAR *s;
        const void *name = name_arg(m, e, &s);
        int go = name ? proc(module, type, name, param) : 1;
        free(s);
        if (!go) { errno = ERROR_RESOURCE_ENUM_USER_STOP; return 0; }
    }
    return 1;
}

int EnumResourceLanguages(void *module, const void *type, const void *name, EnumResLangProc proc, intptr_t param)
{
    struct module *m = module;
    int64_t dir = m ? find_subdir(m, 0, type) : -1;
    if (dir < 0) { errno = ERROR_RESOURCE_TYPE_NOT_FOUND; return 0; }
    dir = find_subdir(m, (uint32_t)dir, name);
    if (dir < 0) { errno = ERROR_RESOURCE_NAME_NOT_FOUND; return 0; }
    unsigned n;
    const uint8_t *e = dir_entries(m, (uint32_t)dir, &n);
    for (unsigned i = 0; i < n; i++, e += 8)
    {
        if (!proc(module, type, name, (uint16_t)rd32(e), param)) { errno = ERROR_RESOURCE_ENUM_USER_STOP; return 0; }
    }
    return 1;
}

/* Returns the data entry of the resource (language neutral if present, else the first). */
void *FindResource(void *module, const void *name, const void *type)
{
    struct module *m = module;
    int64_t dir = m ? find_subdir(m, 0, type) : -1;
    if (dir < 0) { errno = ERROR_RESOURCE_TYPE_NOT_FOUND; return NULL; }
    dir = find_subdir(m, (uint32_t)dir, name);
    if (dir < 0) { errno = ERROR_RESOURCE_NAME_NOT_FOUND; return NULL; }
    unsigned n;
    const uint8_t *e = dir_entries(m, (uint32_t)dir, &n), *chosen = NULL;
    for (unsigned i = 0; i < n; i++, e += 8)
    {
        if (!(rd32(e + 4) & 0x80000000) && (!chosen || rd32(e) == 0)) chosen = e;
    }
    uint32_t data = chosen ? rd32(chosen + 4) : 0;
    if (!chosen || data + 16ull > m->rsrc_size) { errno = ERROR_RESOURCE_LANG_NOT_FOUND; return NULL; }
    return m->img.data + m->rsrc + data;
}

static int valid_entry(const struct module *m, const uint8_t *entry)
{
    return m && entry && m->rsrc && entry >= m->img.data + m->rsrc && entry + 16 <= m->img.data + m->rsrc + m->rsrc_size;
}

int SizeofResource(void *module, void *resource)
{
    if (!valid_entry(module, resource)) { errno = ERROR_INVALID_HANDLE; return 0; }
    return (int)rd32((const uint8_t *)resource + 4);
}

void *LoadResource(void *module, void *resource)
{
    struct module *m = module;
    if (!valid_entry(m, resource)) { errno = ERROR_INVALID_HANDLE; return NULL; }
    uint32_t rva = rd32(resource), size = rd32((const uint8_t *)resource + 4);
    uint32_t off = rva_to_offset(&m->img, rva);
    if (!off || off > m->img.size || size > m->img.size - off) { errno = ERROR_RESOURCE_DATA_NOT_FOUND; return NULL; }
    return m->img.data + off;
}

void *LockResource(void *data)
{
    return data;
}

/* ---------------------------------------------------------------- resource updates */

struct res_entry { void *type, *name; uint16_t lang; uint32_t size; uint8_t *data; };
struct update { struct module *m; char *path; struct res_entry *e; unsigned count, cap; };

static void wr16(uint8_t *p, uint32_t v) { p[0] = (uint8_t)v; p[1] = (uint8_t)(v >> 8); }
static void wr32(uint8_t *p, uint32_t v) { wr16(p, v); wr16(p + 2, v >> 16); }
static uint32_t align_up(uint32_t v, uint32_t a) { return (v + a - 1) & ~(a - 1); }

static int entry_cmp(const void *a, const void *b)
{
    const struct res_entry *x = a, *y = b;
    int c = key_cmp(x->type, y->type);
    if (!c) c = key_cmp(x->name, y->name);
    return c ? c : x->lang - y->lang;
}

/* An integer id as it is, or an upper-cased copy of a UTF-16 name (NULL when out of memory). */
static void *copy_key(const void *key)
{
    if (is_int_resource(key)) return (void *)key;
    const WCHAR *k = key;
    size_t n = 0;
    while (k[n]) n++;
    WCHAR *s = malloc((n + 1) * sizeof(WCHAR));
    for (size_t i = 0; s && i <= n; i++) s[i] = upcase(k[i]);
    return s;
}

static void free_entry(struct res_entry *e)
{
    if (!is_int_resource(e->type)) free(e->type);
    if (!is_int_resource(e->name)) free(e->name);
    free(e->data);
}

static void free_update(struct update *u)
{
    for (unsigned i = 0; i < u->count; i++) free_entry(&u->e[i]);
    free(u->e);
    free(u->path);
    if (u->m) FreeLibrary(u->m);
    free(u);
}

int UpdateResource(void *update, const void *type, const void *name, uint16_t language, const void *data, uint32_t size)
{
    struct update *u = update;
    if (!u || !type || !name) { errno = ERROR_INVALID_PARAMETER; return 0; }
    unsigned i = 0;
    while (i < u->count && (key_cmp(u->e[i].type, type) || key_cmp(u->e[i].name, name) || u->e[i].lang != language)) i++;
    if (!data)
    {
        if (i < u->count) { free_entry(&u->e[i]); u->e[i] = u->e[--u->count]; }
        return 1;
    }
    if (i == u->count && u->count == u->cap)
    {
        struct res_entry *grown = realloc(u->e, (u->cap * 2 + 8) * sizeof *grown);
        if (!grown) { errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
        u->e = grown;
        u->cap = u->cap * 2 + 8;
    }
    struct res_entry *e = &u->e[i];
    uint8_t *copy = malloc(size ? size : 1);
    if (copy && i == u->count)
    {
        *e = (struct res_entry){ copy_key(type), copy_key(name), language, 0, NULL };
        if (e->type && e->name) u->count++;
        else { free_entry(e); free(copy); copy = NULL; }
    }
    if (!copy) { errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
    free(e->data);
    memcpy(copy, data, size);
    e->data = copy;
    e->size = size;
    return 1;
}

/* Takes every resource of the file into the update. */
static int read_tree(struct update *u)
{
    struct module *m = u->m;
    unsigned nt, nn = 0, nl = 0;
    const uint8_t *t = dir_entries(m, 0, &nt);
    for (unsigned i = 0; i < nt; i++, t += 8)
    {
        const uint8_t *n = rd32(t + 4) & 0x80000000 ? dir_entries(m, rd32(t + 4) & 0x7FFFFFFF, &nn) : NULL;
        for (unsigned j = 0; n && j < nn; j++, n += 8)
        {
            const uint8_t *l = rd32(n + 4) & 0x80000000 ? dir_entries(m, rd32(n + 4) & 0x7FFFFFFF, &nl) : NULL;
            for (unsigned k = 0; l && k < nl; k++, l += 8)
            {
                WCHAR *ts, *ns;
                const void *type = name_arg(m, t, &ts), *name = name_arg(m, n, &ns);
                uint8_t *entry = m->img.data + m->rsrc + (rd32(l + 4) & 0x7FFFFFFF);
                errno = ERROR_BAD_EXE_FORMAT;
                void *data = type && name && !(rd32(l + 4) & 0x80000000) ? LoadResource(m, entry) : NULL;
                int ok = data && UpdateResource(u, type, name, (uint16_t)rd32(l), data, (uint32_t)SizeofResource(m, entry));
                free(ts);
                free(ns);
                if (!ok) return 0;
            }
        }
    }
    return 1;
}

void *BeginUpdateResource(const char *file, int delete_existing)
{
    struct update *u = calloc(1, sizeof *u);
    if (!u || !(u->path = strdup(file))) errno = ERROR_NOT_ENOUGH_MEMORY;
    else if ((u->m = LoadLibraryEx(file, NULL, LOAD_LIBRARY_AS_DATAFILE)) && (delete_existing || read_tree(u))) return u;
    int e = errno;
    if (u) free_update(u);
    errno = e;
    return NULL;
}

/* Cursors into a resource tree being written (offsets of the next directory table, name, data
 * entry and data) and the tree's RVA; with p NULL it only measures. */
struct layout { uint8_t *p; uint32_t dir, str, ent, dat, rva; };

static const void *level_key(const struct res_entry *e, int level) { return level ? e->name : e->type; }

/* Writes the directory of the sorted entries [lo, hi) at level 0 (types), 1 (names) or 2
 * (languages), and those below it; returns its offset. */
static uint32_t write_dir(struct layout *o, const struct res_entry *e, unsigned lo, unsigned hi, int level)
{
    unsigned groups = 0, named = 0;
    for (unsigned i = lo; i < hi; i++)
    {
        if (level < 2 && i > lo && !key_cmp(level_key(&e[i - 1], level), level_key(&e[i], level))) continue;
        groups++;
        named += level < 2 && !is_int_resource(level_key(&e[i], level));
    }
    uint32_t at = o->dir;
    o->dir += 16 + 8 * groups;
    if (o->p) { wr16(o->p + at + 12, named); wr16(o->p + at + 14, groups - named); }
    for (unsigned i = lo, g = 0; i < hi; g++)
    {
        uint8_t *entry = o->p ? o->p + at + 16 + 8 * g : NULL;
        unsigned j = i + 1;
        if (level == 2)
        {
            if (o->p)
            {
                wr32(entry, e[i].lang);
                wr32(entry + 4, o->ent);
                wr32(o->p + o->ent, o->rva + o->dat);
                wr32(o->p + o->ent + 4, e[i].size);
                memcpy(o->p + o->dat, e[i].data, e[i].size);
            }
            o->ent += 16;
            o->dat += align_up(e[i].size, 8);
        }
        else
        {
            const WCHAR *key = level_key(&e[i], level);
            while (j < hi && !key_cmp(key, level_key(&e[j], level))) j++;
            uint32_t id = (uint32_t)(uintptr_t)key;
            if (!is_int_resource(key))
            {
                unsigned n = 0;
                while (key[n]) n++;
                id = 0x80000000 | o->str;
                for (unsigned k = 0; o->p && k <= n; k++) wr16(o->p + o->str + 2 * k, k ? key[k - 1] : n);
                o->str += 2 + 2 * n;
            }
            uint32_t sub = write_dir(o, e, i, j, level + 1);
            if (o->p) { wr32(entry, id); wr32(entry + 4, 0x80000000 | sub); }
        }
        i = j;
    }
    return at;
}

static int write_file(const char *path, const uint8_t *data, size_t size)
{
    int fd = open(path, O_WRONLY);
    size_t done = 0;
    while (fd >= 0 && done < size)
    {
        ssize_t w = write(fd, data + done, size - done);
        if (w <= 0) break;
        done += (size_t)w;
    }
    int ok = fd >= 0 && done == size && ftruncate(fd, (off_t)size) == 0;
    int e = win32_error(errno);
    if (fd >= 0 && close(fd) != 0) ok = 0;
    if (!ok) errno = e;
    return ok;
}

/* Writes the update's resource tree into its file: into the resource section when that is the
 * last one and holds the tree from its start, else into a new last section. Without room for one
 * more section header, a relocation section that is the last one moves behind the grown resource
 * section (nothing but its data directory points into it). */
static int write_resources(struct update *u)
{
    struct image *img = &u->m->img;
    uint8_t *d = img->data, *dirs = d + (img->dirs - img->data);
    uint32_t opt = rd32(d + 60) + 24, table = (uint32_t)(img->sections - img->data), count = img->section_count;
    uint32_t salign = rd32(d + opt + 32), falign = rd32(d + opt + 36), headers = rd32(d + opt + 60);
    if (img->dir_count < 3 || !salign || (salign & (salign - 1)) || !falign || (falign & (falign - 1))) { errno = ERROR_BAD_EXE_FORMAT; return 0; }

    /* the resource section s, the relocation section r, and the ends of the others */
    uint32_t end_va, end_raw, first_raw = headers, reloc_rva = img->dir_count > 5 ? rd32(dirs + 40) : 0;
    int s = -1, r = -1, last, skip = -1;
    for (int pass = 0; pass < 2; pass++)
    {
        end_va = end_raw = headers;
        last = -1;
        for (unsigned i = 0; i < count; i++)
        {
            const uint8_t *h = d + table + i * 40;
            uint32_t va = rd32(h + 12), raw = rd32(h + 20), raw_size = rd32(h + 16), vsize = rd32(h + 8) ? rd32(h + 8) : raw_size;
            if (va && va == rd32(dirs + 16)) s = (int)i;
            if (va && va == reloc_rva) r = (int)i;
            if ((int)i == skip) continue;
            if (va + vsize >= end_va) { end_va = va + vsize; last = (int)i; }
            if (raw_size && raw + raw_size > end_raw) end_raw = raw + raw_size;
            if (raw_size && raw < first_raw) first_raw = raw;
        }
        if (table + (count + 1) * 40 <= first_raw || r < 0 || last != r) break;
        skip = r;
    }
    uint8_t *sh = d + table + (s >= 0 ? (uint32_t)s : count) * 40, *rh = d + table + (uint32_t)(skip >= 0 ? skip : 0) * 40;
    int in_place = s >= 0 && s == last && rd32(sh + 20) + rd32(sh + 16) == end_raw;
    if (!in_place && table + (count + 1) * 40 > first_raw) { errno = ERROR_BAD_EXE_FORMAT; return 0; }
    if (!in_place) sh = d + table + count * 40;
    uint32_t va = in_place ? rd32(sh + 12) : align_up(end_va, salign), raw = in_place ? rd32(sh + 20) : align_up(end_raw, falign);

    qsort(u->e, u->count, sizeof *u->e, entry_cmp);
    struct layout o = { NULL, 0, 0, 0, 0, 0 };
    write_dir(&o, u->e, 0, u->count, 0);
    uint32_t ent = align_up(o.dir + o.str, 8), size = ent + o.ent + o.dat, raw_size = align_up(size, falign);
    /* the tree, then the relocation section when it moves */
    uint32_t moved = skip >= 0 ? rd32(rh + 16) : 0, image_end = va + size;
    uint8_t *tail = calloc(1, raw_size + moved);
    if (!tail) { errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
    o = (struct layout){ tail, 0, o.dir, ent, ent + o.ent, va };
    write_dir(&o, u->e, 0, u->count, 0);
    if (skip >= 0)
    {
        memcpy(tail + raw_size, d + rd32(rh + 20), moved);
        uint32_t r_va = align_up(va + size, salign);
        image_end = r_va + (rd32(rh + 8) ? rd32(rh + 8) : moved);
        wr32(rh + 12, r_va);
        wr32(rh + 20, raw + raw_size);
        wr32(dirs + 40, r_va);
    }

    uint32_t old_raw_size = in_place ? rd32(sh + 16) : 0;
    if (!in_place)
    {
        memset(sh, 0, 40);
        memcpy(sh, ".rsrc", 5);
        wr32(sh + 12, va);
        wr32(sh + 20, raw);
        wr32(sh + 36, 0x40000040);
        wr16(d + rd32(d + 60) + 6, count + 1);
    }
    wr32(sh + 8, size);
    wr32(sh + 16, raw_size);
    wr32(dirs + 16, va);
    wr32(dirs + 20, size);
    wr32(d + opt + 8, rd32(d + opt + 8) - old_raw_size + raw_size);
    wr32(d + opt + 56, align_up(image_end, salign));
    wr32(d + opt + 64, 0);

    size_t file_size = (size_t)raw + raw_size + moved;
    if (file_size > img->size)
    {
        uint8_t *grown = realloc(d, file_size);
        if (!grown) { free(tail); errno = ERROR_NOT_ENOUGH_MEMORY; return 0; }
        memset(grown + img->size, 0, file_size - img->size);
        img->data = d = grown;
    }
    memcpy(d + raw, tail, raw_size + moved);
    free(tail);
    return write_file(u->path, d, file_size);
}

int EndUpdateResource(void *update, int discard)
{
    if (!update) { errno = ERROR_INVALID_HANDLE; return 0; }
    int ok = discard || write_resources(update);
    int e = errno;
    free_update(update);
    errno = e;
    return ok;
}

/* ---------------------------------------------------------------- shlwapi */

#define MAX_PATH 260

/* Writes the path from "from" to "to" (e.g. ./sub/a.dll or ../x/), both absolute; a "from" that
 * is no directory counts from the folder that holds it. */
int PathRelativePathTo(char *out, const char *from, uint32_t from_attributes, const char *to, uint32_t to_attributes)
{
    if (!out || !from || !to || from[0] != '/' || to[0] != '/') { errno = ERROR_INVALID_PARAMETER; return 0; }
    char f[PATH_MAX], t[PATH_MAX];
    snprintf(f, sizeof f, "%s", from);
    snprintf(t, sizeof t, "%s", to);
    if (!(from_attributes & FILE_ATTRIBUTE_DIRECTORY))
    {
        char *slash = strrchr(f, '/');
        slash[1] = 0;
    }

    /* common leading components */
    size_t i = 0, common = 0;
    while (f[i] && f[i] == t[i])
    {
        if (f[i] == '/') common = i + 1;
        i++;
    }
    if ((!f[i] || f[i] == '/') && (!t[i] || t[i] == '/')) common = i;

    char result[PATH_MAX] = "";
    size_t len = 0;
    const char *rest = f + common;
    int ups = 0;
    for (const char *p = rest; *p; p++)
    {
        if (*p != '/' && (p == rest || p[-1] == '/')) ups++;
    }
    for (int k = 0; k < ups; k++) len += snprintf(result + len, sizeof result - len, "../");
    if (!ups) len += snprintf(result + len, sizeof result - len, "./");
    const char *tail = t + common;
    while (*tail == '/') tail++;
    snprintf(result + len, sizeof result - len, "%s", tail);
    if (strlen(result) >= MAX_PATH) { errno = ERROR_INVALID_PARAMETER; return 0; }
    strcpy(out, result);
    return 1;
}

/* ---------------------------------------------------------------- mscoree */

int StrongNameSignatureVerificationEx(const char *path, int force_verification, int *was_verified)
{
    struct image img;
    int signed_image = 0;
    if (was_verified) *was_verified = 0;
    if (!load_image(path, &img)) return 0;
    uint32_t size, cor = directory(&img, 14, &size);
    if (cor && size >= 72)
    {
        const uint8_t *h = img.data + cor;
        uint32_t flags = rd32(h + 16), rva = rd32(h + 32), len = rd32(h + 36);
        uint32_t off = rva && len ? rva_to_offset(&img, rva) : 0;
        if ((flags & COMIMAGE_FLAGS_STRONGNAMESIGNED) && off && off <= img.size && len <= img.size - off)
        {
            for (uint32_t i = 0; i < len && !signed_image; i++) signed_image = img.data[off + i] != 0;
        }
    }
    free(img.data);
    if (was_verified) *was_verified = signed_image;
    return signed_image;
}

/* ---------------------------------------------------------------- rstrtmgr */

#define MAX_SESSIONS 64
#define MAX_RESOURCES 64

typedef struct
{
    uint32_t process_id;
    uint32_t start_time_low;
    uint32_t start_time_high;
    WCHAR app_name[256];
    WCHAR service_short_name[64];
    int32_t application_type;
    uint32_t app_status;
    uint32_t ts_session_id;
    int32_t restartable;
} RM_PROCESS_INFO;

struct session { int used; unsigned count; char *paths[MAX_RESOURCES]; };
static struct session sessions[MAX_SESSIONS];

int RmStartSession(uint32_t *session, uint32_t flags, WCHAR *key)
{
    pthread_mutex_lock(&lock);
    int i = 0;
    while (i < MAX_SESSIONS && sessions[i].used) i++;
    if (i < MAX_SESSIONS) sessions[i].used = 1;
    pthread_mutex_unlock(&lock);
    if (i == MAX_SESSIONS) return ERROR_NOT_ENOUGH_MEMORY;
    *session = (uint32_t)i + 1;
    if (key)
    {
        char text[33];
        snprintf(text, sizeof text, "%032x", (unsigned)(i + 1));
        for (int k = 0; k < 33; k++) key[k] = (WCHAR)text[k];
    }
    return 0;
}

static struct session *get_session(uint32_t handle)
{
    return handle >= 1 && handle <= MAX_SESSIONS && sessions[handle - 1].used ? &sessions[handle - 1] : NULL;
}

int RmRegisterResources(uint32_t handle, uint32_t file_count, const WCHAR **file_names,
                        uint32_t application_count, void *applications, uint32_t service_count, const WCHAR **services)
{
    struct session *s = get_session(handle);
    if (!s) return ERROR_INVALID_HANDLE;
    for (uint32_t i = 0; i < file_count; i++)
    {
        if (s->count == MAX_RESOURCES) return ERROR_NOT_ENOUGH_MEMORY;
        char *name = utf16_to_utf8(file_names[i]);
        char *full = name ? realpath(name, NULL) : NULL;
        s->paths[s->count++] = full ? full : name;
        if (full) free(name);
    }
    return 0;
}

static int holds_file(const struct session *s, const char *path)
{
    for (unsigned i = 0; i < s->count; i++)
        if (s->paths[i] && strcmp(s->paths[i], path) == 0) return 1;
    return 0;
}

/* True when process pid has a registered file open (/proc/pid/fd) or mapped (/proc/pid/maps). */
static int process_holds(const struct session *s, const char *pid)
{
    char dir[300], link[PATH_MAX + 300], target[PATH_MAX];
    snprintf(dir, sizeof dir, "/proc/%s/fd", pid);
    DIR *fds = opendir(dir);
    int found = 0;
    struct dirent *e;
    while (fds && !found && (e = readdir(fds)) != NULL)
    {
        snprintf(link, sizeof link, "%s/%s", dir, e->d_name);
        ssize_t n = readlink(link, target, sizeof target - 1);
        if (n > 0) { target[n] = 0; found = holds_file(s, target); }
    }
    if (fds) closedir(fds);

    snprintf(dir, sizeof dir, "/proc/%s/maps", pid);
    FILE *maps = found ? NULL : fopen(dir, "r");
    char line[PATH_MAX + 128];
    while (maps && !found && fgets(line, sizeof line, maps))
    {
        char *path = strchr(line, '/');
        if (!path) continue;
        path[strcspn(path, "\n")] = 0;
        found = holds_file(s, path);
    }
    if (maps) fclose(maps);
    return found;
}

int RmGetList(uint32_t handle, uint32_t *needed, uint32_t *count, RM_PROCESS_INFO *infos, uint32_t *reboot_reasons)
{
    struct session *s = get_session(handle);
    if (!s || !needed || !count) return s ? ERROR_INVALID_PARAMETER : ERROR_INVALID_HANDLE;
    if (reboot_reasons) *reboot_reasons = 0;

    uint32_t found = 0;
    DIR *proc = opendir("/proc");
    struct dirent *e;
    while (proc && (e = readdir(proc)) != NULL)
    {
        if (!isdigit((unsigned char)e->d_name[0]) || !process_holds(s, e->d_name)) continue;
        if (infos && found < *count)
        {
            RM_PROCESS_INFO *info = &infos[found];
            memset(info, 0, sizeof *info);
            info->process_id = (uint32_t)strtoul(e->d_name, NULL, 10);
            char path[300], name[256] = "";
            snprintf(path, sizeof path, "/proc/%s/comm", e->d_name);
            FILE *comm = fopen(path, "r");
            if (comm && fgets(name, sizeof name, comm)) name[strcspn(name, "\n")] = 0;
            if (comm) fclose(comm);
            for (int k = 0; name[k] && k < 255; k++) info->app_name[k] = (unsigned char)name[k];
        }
        found++;
    }
    if (proc) closedir(proc);

    *needed = found;
    if (found > *count || (found && !infos)) return ERROR_MORE_DATA;
    *count = found;
    return 0;
}

int RmEndSession(uint32_t handle)
{
    pthread_mutex_lock(&lock);
    struct session *s = get_session(handle);
    if (s)
    {
        for (unsigned i = 0; i < s->count; i++) free(s->paths[i]);
        memset(s, 0, sizeof *s);
    }
    pthread_mutex_unlock(&lock);
    return s ? 0 : ERROR_INVALID_HANDLE;
}
