/*
 * Stand-in for the Windows Installer (msi.dll) on Linux/Mono. Not the Windows Installer.
 *
 * Exports only the msi.dll functions that the Helpers library (torneTec.SetupGen.Helpers) and
 * DTF's Microsoft.Deployment.WindowsInstaller.dll call on this project's paths. Mono reaches it
 * through <dllmap dll="msi.dll" target="libmsistandin.so"/> in the .config beside each assembly.
 *
 * - Database reading (MsiOpenDatabase, views, records, streams) hands on to Debian's libmsi
 *   (libmsi-1.0, package libmsi0/libmsi-dev), which does the real reading.
 * - Install side (MsiInstallProduct, MsiConfigureProductEx, MsiBegin/EndTransaction,
 *   MsiSetInternalUI, MsiEnableLog, MsiGetProductInfo, MsiSourceListSetInfo) is a plain
 *   stand-in for the Windows Installer service: nothing is installed. Each call is logged with
 *   its command line to $MSI_STANDIN_DIR/msistandin.log (and to the log file set by MsiEnableLog),
 *   and installed products are recorded in $MSI_STANDIN_DIR/products.txt (one line per value:
 *   product code, name, value) with a copy of the package in $MSI_STANDIN_DIR/cache/ that
 *   MsiGetProductInfo(..., "LocalPackage") names, so later maintenance runs answer from it.
 *   MSI_STANDIN_DIR defaults to $HOME/.msi-standin. A transaction keeps a copy of the record
 *   and puts it back on rollback. Embedded transforms (TRANSFORMS=":name", instances) cannot be
 *   applied by libmsi; such an install fails with 1624 (ERROR_INSTALL_TRANSFORM_FAILURE).
 *
 * Paths given with Windows '\\' separators are opened with '/'.
 * libmsi's and GLib's few prototypes are declared here, so only the libraries are needed to build.
 */
#define _GNU_SOURCE
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <errno.h>
#include <time.h>
#include <unistd.h>
#include <pthread.h>
#include <sys/stat.h>
#include <strings.h>

/* ---- libmsi / GLib (see libmsi-1.0 headers) ---- */
typedef struct { uint32_t domain; int code; char *message; } GError;
typedef struct LibmsiDatabase LibmsiDatabase;
typedef struct LibmsiQuery LibmsiQuery;
typedef struct LibmsiRecord LibmsiRecord;
typedef struct GInputStream GInputStream;
LibmsiDatabase *libmsi_database_new(const char *path, unsigned flags, const char *persist, GError **error);
int libmsi_database_apply_transform(LibmsiDatabase *db, const char *file, GError **error);
LibmsiRecord *libmsi_database_get_primary_keys(LibmsiDatabase *db, const char *table, GError **error);
int libmsi_database_is_table_persistent(LibmsiDatabase *db, const char *table, GError **error);
LibmsiQuery *libmsi_query_new(LibmsiDatabase *db, const char *query, GError **error);
int libmsi_query_execute(LibmsiQuery *query, LibmsiRecord *rec, GError **error);
LibmsiRecord *libmsi_query_fetch(LibmsiQuery *query, GError **error);
LibmsiRecord *libmsi_query_get_column_info(LibmsiQuery *query, int info, GError **error);
LibmsiRecord *libmsi_record_new(unsigned count);
unsigned libmsi_record_get_field_count(const LibmsiRecord *rec);
int libmsi_record_is_null(const LibmsiRecord *rec, unsigned field);
int libmsi_record_set_int(LibmsiRecord *rec, unsigned field, int val);
int libmsi_record_set_string(LibmsiRecord *rec, unsigned field, const char *val);
char *libmsi_record_get_string(const LibmsiRecord *rec, unsigned field);
GInputStream *libmsi_record_get_stream(LibmsiRecord *rec, unsigned field);
long g_input_stream_read(GInputStream *s, void *buf, unsigned long count, void *cancellable, GError **error);
void *g_object_ref(void *obj);
void g_object_unref(void *obj);
void g_free(void *mem);
void g_error_free(GError *error);
typedef void (*GLogFunc)(const char *domain, int level, const char *message, void *data);
unsigned g_log_set_handler(const char *domain, int levels, GLogFunc func, void *data);
#define LIBMSI_DB_FLAGS_READONLY 1
#define LIBMSI_DB_FLAGS_CREATE 2
#define LIBMSI_DB_FLAGS_TRANSACT 4
#define LIBMSI_RESULT_INVALID_TABLE 16

/* ---- Windows Installer types and codes (msi.h, winerror.h) ---- */
typedef uint32_t UINT;
typedef uint32_t MSIHANDLE;
typedef uint16_t WCHAR;
#define ERROR_SUCCESS 0
#define ERROR_INVALID_HANDLE 6
#define ERROR_OPEN_FAILED 110
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_FUNCTION_FAILED 1627
#define ERROR_INVALID_TABLE 1628
#define ERROR_INVALID_DATATYPE 1804
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define ERROR_INVALID_HANDLE_STATE 1609
#define ERROR_BAD_QUERY_SYNTAX 1615
#define ERROR_INSTALL_ALREADY_RUNNING 1618
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619
#define ERROR_INSTALL_PACKAGE_INVALID 1620
#define ERROR_INSTALL_TRANSFORM_FAILURE 1624
#define MSI_NULL_INTEGER ((int)0x80000000)
#define MSICONDITION_FALSE 0
#define MSICONDITION_TRUE 1
#define MSICONDITION_NONE 2
#define MSICONDITION_ERROR 3
#define INSTALLSTATE_ABSENT 2

/* ---- UTF-16 <-> UTF-8 ---- */
static char *u8(const WCHAR *w)
{
    size_t n = 0, i, o = 0;
    if (!w) return NULL;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1);
    for (i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) s[o++] = (char)c;
        else if (c < 0x800) { s[o++] = 0xC0 | (c >> 6); s[o++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { s[o++] = 0xE0 | (c >> 12); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
        else { s[o++] = 0xF0 | (c >> 18); s[o++] = 0x80 | ((c >> 12) & 0x3F); s[o++] = 0x80 | ((c >> 6) & 0x3F); s[o++] = 0x80 | (c & 0x3F); }
    }
    s[o] = 0;
    return s;
}

/* A path as the Windows program gives it (UTF-16, '\\' separators) as a file name here. */
static char *native_path(const WCHAR *w)
{
    char *p = u8(w), *c;
    for (c = p; c && *c; c++) if (*c == '\\') *c = '/';
    return p;
}

/* UTF-8 to UTF-16 (malloc'd, NUL-terminated); *len gets the length in WCHARs. */
static WCHAR *u16(const char *s, size_t *len)
{
    const unsigned char *p = (const unsigned char *)(s ? s : "");
    WCHAR *w = malloc((strlen((const char *)p) + 1) * sizeof(WCHAR) * 2);
    size_t o = 0;
    while (*p) {
        uint32_t c = *p++;
        if (c >= 0xF0) { c = (c & 7) << 18; c |= (*p++ & 0x3F) << 12; c |= (*p++ & 0x3F) << 6; c |= (*p++ & 0x3F); }
        else if (c >= 0xE0) { c = (c & 0xF) << 12; c |= (*p++ & 0x3F) << 6; c |= (*p++ & 0x3F); }
        else if (c >= 0xC0) { c = (c & 0x1F) << 6; c |= (*p++ & 0x3F); }
        if (c >= 0x10000) { c -= 0x10000; w[o++] = 0xD800 + (c >> 10); w[o++] = 0xDC00 + (c & 0x3FF); }
        else w[o++] = (WCHAR)c;
    }
    w[o] = 0;
    if (len) *len = o;
    return w;
}

/* Copies a UTF-8 value into a caller's WCHAR buffer the way msi.dll does: *pcch holds the buffer
 * size in characters on entry and the value's length (without NUL) on return. */
static UINT put_string(const char *value, WCHAR *buf, UINT *pcch)
{
    size_t len;
    WCHAR *w = u16(value, &len);
    UINT r = ERROR_SUCCESS;
    if (buf) {
        if (!pcch) r = ERROR_INVALID_PARAMETER;
        else if (len >= *pcch) {
            if (*pcch > 0) { memcpy(buf, w, (*pcch - 1) * sizeof(WCHAR)); buf[*pcch - 1] = 0; }
            r = ERROR_MORE_DATA;
        } else memcpy(buf, w, (len + 1) * sizeof(WCHAR));
    }
    if (pcch) *pcch = (UINT)len;
    free(w);
    return r;
}

static void log_line(const char *fmt, ...) __attribute__((format(printf, 1, 2)));

/* libmsi's warnings (e.g. for a table that is not there) go to the stand-in's log, not stderr. */
static void libmsi_warning(const char *domain, int level, const char *message, void *data)
{
    log_line("  libmsi: %.*s", (int)strcspn(message, "\n"), message);
}

__attribute__((constructor)) static void init(void)
{
    g_log_set_handler(NULL, (1 << 3) | (1 << 4) | (1 << 5), libmsi_warning, NULL); /* CRITICAL, WARNING, MESSAGE */
}

/* ---- handles ---- */
enum { H_DATABASE = 1, H_VIEW, H_RECORD };
typedef struct {
    int type;
    void *obj;                 /* LibmsiDatabase / LibmsiQuery / LibmsiRecord */
    LibmsiRecord *types;       /* view, fetched record: the column types ("s72", "i2", "v0" ...) */
    int stream_field;          /* record: field whose stream is buffered below */
    unsigned char *stream;
    size_t stream_size, stream_pos;
} Handle;
static Handle **handles;
static UINT handle_count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static MSIHANDLE new_handle(int type, void *obj, LibmsiRecord *types)
{
    UINT i;
    Handle *h = calloc(1, sizeof(Handle));
    h->type = type;
    h->obj = obj;
    h->types = types ? g_object_ref(types) : NULL;
    h->stream_field = -1;
    pthread_mutex_lock(&lock);
    for (i = 1; i < handle_count && handles[i]; i++) ;
    if (i >= handle_count) {
        UINT n = handle_count ? handle_count * 2 : 64;
        handles = realloc(handles, n * sizeof(Handle *));
        memset(handles + handle_count, 0, (n - handle_count) * sizeof(Handle *));
        if (i == 0) i = 1;
        handle_count = n;
    }
    handles[i] = h;
    pthread_mutex_unlock(&lock);
    return i;
}

static Handle *get_handle(MSIHANDLE h, int type)
{
    Handle *found = NULL;
    pthread_mutex_lock(&lock);
    if (h < handle_count && handles[h] && handles[h]->type == type) found = handles[h];
    pthread_mutex_unlock(&lock);
    return found;
}

static UINT error_code(GError *e, UINT fallback)
{
    UINT r = fallback;
    if (e) {
        if (e->code == LIBMSI_RESULT_INVALID_TABLE) r = ERROR_BAD_QUERY_SYNTAX;
        g_error_free(e);
    }
    return r;
}

UINT MsiCloseHandle(MSIHANDLE h)
{
    Handle *found = NULL;
    if (h == 0) return ERROR_SUCCESS;
    pthread_mutex_lock(&lock);
    if (h < handle_count) { found = handles[h]; handles[h] = NULL; }
    pthread_mutex_unlock(&lock);
    if (!found) return ERROR_INVALID_HANDLE;
    if (found->obj) g_object_unref(found->obj);
    if (found->types) g_object_unref(found->types);
    free(found->stream);
    free(found);
    return ERROR_SUCCESS;
}

UINT MsiCloseAllHandles(void)
{
    UINT i, n = 0;
    for (i = 1; i < handle_count; i++)
        if (MsiCloseHandle(i) == ERROR_SUCCESS) n++;
    return n;
}

/* ---- database reading, handed on to libmsi ---- */
UINT MsiOpenDatabaseW(const WCHAR *path, const WCHAR *persist, MSIHANDLE *phDatabase)
{
    uintptr_t mode = (uintptr_t)persist;
    unsigned flags;
    GError *e = NULL;
    char *p = native_path(path);
    if (!p || !phDatabase) { free(p); return ERROR_INVALID_PARAMETER; }
    /* MSIDBOPEN_READONLY 0, TRANSACT 1, DIRECT 2, CREATE 3, CREATEDIRECT 4 (+ PATCHFILE 16) */
    mode &= ~(uintptr_t)16;
    flags = mode == 0 ? LIBMSI_DB_FLAGS_READONLY
          : mode == 3 || mode == 4 ? LIBMSI_DB_FLAGS_CREATE | LIBMSI_DB_FLAGS_TRANSACT
          : LIBMSI_DB_FLAGS_TRANSACT;
    LibmsiDatabase *db = libmsi_database_new(p, flags, NULL, &e);
    free(p);
    if (!db) { if (e) g_error_free(e); return ERROR_OPEN_FAILED; }
    *phDatabase = new_handle(H_DATABASE, db, NULL);
    return ERROR_SUCCESS;
}

int MsiGetDatabaseState(MSIHANDLE hDatabase)
{
    return get_handle(hDatabase, H_DATABASE) ? 0 /* MSIDBSTATE_READ */ : -1 /* MSIDBSTATE_ERROR */;
}

int MsiDatabaseIsTablePersistentW(MSIHANDLE hDatabase, const WCHAR *table)
{
    Handle *d = get_handle(hDatabase, H_DATABASE);
    GError *e = NULL;
    int r;
    if (!d || !table) return MSICONDITION_ERROR;
    char *t = u8(table);
    r = libmsi_database_is_table_persistent(d->obj, t, &e);
    free(t);
    if (e) {
        r = e->code == LIBMSI_RESULT_INVALID_TABLE ? MSICONDITION_NONE : MSICONDITION_ERROR;
        g_error_free(e);
        return r;
    }
    return r ? MSICONDITION_TRUE : MSICONDITION_FALSE;
}

UINT MsiDatabaseGetPrimaryKeysW(MSIHANDLE hDatabase, const WCHAR *table, MSIHANDLE *phRecord)
{
    Handle *d = get_handle(hDatabase, H_DATABASE);
    GError *e = NULL;
    if (!d) return ERROR_INVALID_HANDLE;
    if (!table || !phRecord) return ERROR_INVALID_PARAMETER;
    char *t = u8(table);
    LibmsiRecord *rec = libmsi_database_get_primary_keys(d->obj, t, &e);
    free(t);
    if (!rec) return error_code(e, ERROR_INVALID_TABLE);
    *phRecord = new_handle(H_RECORD, rec, NULL);
    return ERROR_SUCCESS;
}

UINT MsiDatabaseOpenViewW(MSIHANDLE hDatabase, const WCHAR *query, MSIHANDLE *phView)
{
    Handle *d = get_handle(hDatabase, H_DATABASE);
    GError *e = NULL;
    if (!d) return ERROR_INVALID_HANDLE;
    if (!query || !phView) return ERROR_INVALID_PARAMETER;
    char *q = u8(query);
    LibmsiQuery *v = libmsi_query_new(d->obj, q, &e);
    free(q);
    if (!v) return error_code(e, ERROR_BAD_QUERY_SYNTAX);
    *phView = new_handle(H_VIEW, v, NULL);
    return ERROR_SUCCESS;
}

UINT MsiViewExecute(MSIHANDLE hView, MSIHANDLE hRecord)
{
    Handle *v = get_handle(hView, H_VIEW);
    Handle *r = hRecord ? get_handle(hRecord, H_RECORD) : NULL;
    GError *e = NULL;
    if (!v || (hRecord && !r)) return ERROR_INVALID_HANDLE;
    if (!libmsi_query_execute(v->obj, r ? r->obj : NULL, &e)) return error_code(e, ERROR_FUNCTION_FAILED);
    return ERROR_SUCCESS;
}

UINT MsiViewFetch(MSIHANDLE hView, MSIHANDLE *phRecord)
{
    Handle *v = get_handle(hView, H_VIEW);
    GError *e = NULL;
    if (!v) return ERROR_INVALID_HANDLE;
    if (!phRecord) return ERROR_INVALID_PARAMETER;
    LibmsiRecord *rec = libmsi_query_fetch(v->obj, &e);
    if (!rec) return e ? error_code(e, ERROR_FUNCTION_FAILED) : ERROR_NO_MORE_ITEMS;
    if (!v->types) v->types = libmsi_query_get_column_info(v->obj, 1, NULL);
    *phRecord = new_handle(H_RECORD, rec, v->types);
    return ERROR_SUCCESS;
}

UINT MsiViewClose(MSIHANDLE hView)
{
    return get_handle(hView, H_VIEW) ? ERROR_SUCCESS : ERROR_INVALID_HANDLE;
}

/* eColumnInfo: MSICOLINFO_NAMES 0, MSICOLINFO_TYPES 1 */
UINT MsiViewGetColumnInfo(MSIHANDLE hView, int eColumnInfo, MSIHANDLE *phRecord)
{
    Handle *v = get_handle(hView, H_VIEW);
    GError *e = NULL;
    if (!v) return ERROR_INVALID_HANDLE;
    if (!phRecord || eColumnInfo < 0 || eColumnInfo > 1) return ERROR_INVALID_PARAMETER;
    LibmsiRecord *rec = libmsi_query_get_column_info(v->obj, eColumnInfo, &e);
    if (!rec) return error_code(e, ERROR_FUNCTION_FAILED);
    *phRecord = new_handle(H_RECORD, rec, NULL);
    return ERROR_SUCCESS;
}

MSIHANDLE MsiCreateRecord(UINT cParams)
{
    return new_handle(H_RECORD, libmsi_record_new(cParams), NULL);
}

MSIHANDLE MsiGetLastErrorRecord(void)
{
    return 0;
}

UINT MsiRecordGetFieldCount(MSIHANDLE hRecord)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    return r ? libmsi_record_get_field_count(r->obj) : (UINT)-1;
}

int MsiRecordIsNull(MSIHANDLE hRecord, UINT field)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    return !r || libmsi_record_is_null(r->obj, field);
}

/* The column type's letter of a fetched record's field ('s', 'l', 'i', 'v' ...), 0 if unknown. */
static char column_type(Handle *r, UINT field)
{
    char *t, c = 0;
    if (!r->types || field == 0 || field > libmsi_record_get_field_count(r->types)) return 0;
    t = libmsi_record_get_string(r->types, field);
    if (t) c = (char)(t[0] | 0x20);
    g_free(t);
    return c;
}

/* A stream field: libmsi hands out a stream only for those. */
static int is_stream(Handle *r, UINT field)
{
    GInputStream *s;
    char type = column_type(r, field);
    if (type) return type == 'v' && !libmsi_record_is_null(r->obj, field);
    if (field == 0 || field > libmsi_record_get_field_count(r->obj) || libmsi_record_is_null(r->obj, field)) return 0;
    s = libmsi_record_get_stream(r->obj, field);
    if (s) g_object_unref(s);
    return s != NULL;
}

/* Reads a stream field whole into the handle, so that size and sequential reads can be answered. */
static int load_stream(Handle *r, UINT field)
{
    GInputStream *s;
    long n;
    if (r->stream_field == (int)field) return 1;
    free(r->stream);
    r->stream = NULL; r->stream_size = r->stream_pos = 0; r->stream_field = -1;
    s = libmsi_record_get_stream(r->obj, field);
    if (!s) return 0;
    size_t cap = 4096;
    r->stream = malloc(cap);
    while ((n = g_input_stream_read(s, r->stream + r->stream_size, cap - r->stream_size, NULL, NULL)) > 0) {
        r->stream_size += (size_t)n;
        if (r->stream_size == cap) r->stream = realloc(r->stream, cap *= 2);
    }
    g_object_unref(s);
    r->stream_field = (int)field;
    return 1;
}

static int parse_int(const char *s, int *out)
{
    char *end;
    long v;
    if (!s || !*s) return 0;
    errno = 0;
    v = strtol(s, &end, 10);
    if (*end || errno) return 0;
    *out = (int)v;
    return 1;
}

int MsiRecordGetInteger(MSIHANDLE hRecord, UINT field)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    int v = MSI_NULL_INTEGER;
    if (!r || libmsi_record_is_null(r->obj, field) || is_stream(r, field)) return MSI_NULL_INTEGER;
    char *s = libmsi_record_get_string(r->obj, field);
    if (!parse_int(s, &v)) v = MSI_NULL_INTEGER;
    g_free(s);
    return v;
}

UINT MsiRecordGetStringW(MSIHANDLE hRecord, UINT field, WCHAR *szValueBuf, UINT *pcchValueBuf)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    UINT res;
    if (!r) return ERROR_INVALID_HANDLE;
    if (libmsi_record_is_null(r->obj, field) || is_stream(r, field))
        return put_string("", szValueBuf, pcchValueBuf);
    char *s = libmsi_record_get_string(r->obj, field);
    res = put_string(s ? s : "", szValueBuf, pcchValueBuf);
    g_free(s);
    return res;
}

UINT MsiRecordDataSize(MSIHANDLE hRecord, UINT field)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    size_t len;
    int v;
    if (!r || libmsi_record_is_null(r->obj, field)) return 0;
    if (is_stream(r, field)) return load_stream(r, field) ? (UINT)r->stream_size : 0;
    char *s = libmsi_record_get_string(r->obj, field);
    WCHAR *w = u16(s, &len);
    free(w);
    /* an integer field counts sizeof(int), as in msi.dll */
    if (column_type(r, field) == 'i' || (!r->types && parse_int(s, &v))) len = sizeof(int);
    g_free(s);
    return (UINT)len;
}

UINT MsiRecordReadStream(MSIHANDLE hRecord, UINT field, char *szDataBuf, UINT *pcbDataBuf)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    size_t left, n;
    if (!r) return ERROR_INVALID_HANDLE;
    if (!pcbDataBuf) return ERROR_INVALID_PARAMETER;
    if (!is_stream(r, field) || !load_stream(r, field)) return ERROR_INVALID_DATATYPE;
    left = r->stream_size - r->stream_pos;
    if (!szDataBuf) { *pcbDataBuf = (UINT)left; return ERROR_SUCCESS; }
    n = *pcbDataBuf < left ? *pcbDataBuf : left;
    memcpy(szDataBuf, r->stream + r->stream_pos, n);
    r->stream_pos += n;
    *pcbDataBuf = (UINT)n;
    return ERROR_SUCCESS;
}

UINT MsiRecordSetStringW(MSIHANDLE hRecord, UINT field, const WCHAR *value)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    if (!r) return ERROR_INVALID_HANDLE;
    char *s = u8(value);
    int ok = libmsi_record_set_string(r->obj, field, s ? s : "");
    free(s);
    return ok ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

UINT MsiRecordSetInteger(MSIHANDLE hRecord, UINT field, int value)
{
    Handle *r = get_handle(hRecord, H_RECORD);
    if (!r) return ERROR_INVALID_HANDLE;
    return libmsi_record_set_int(r->obj, field, value) ? ERROR_SUCCESS : ERROR_INVALID_PARAMETER;
}

/* DLLVERSIONINFO: cbSize, major, minor, build, platform. The stand-in answers as Windows Installer 5.0. */
int DllGetVersion(UINT *info)
{
    if (!info) return (int)0x80070057; /* E_INVALIDARG */
    info[1] = 5; info[2] = 0; info[3] = 0; info[4] = 2; /* DLLVER_PLATFORM_NT */
    return 0;
}

/* ---- the Windows Installer service stand-in: log and product record ---- */
static char *log_file;          /* set by MsiEnableLog */
static int ui_level = 1;        /* INSTALLUILEVEL_DEFAULT */
static int in_transaction;
static char **txn_created, **txn_removed;
static size_t txn_created_n, txn_removed_n;

static char *join(const char *a, const char *b)
{
    char *s = malloc(strlen(a) + strlen(b) + 2);
    sprintf(s, "%s/%s", a, b);
    return s;
}

/* $MSI_STANDIN_DIR, else $HOME/.msi-standin; made if missing. */
static char *standin_dir(void)
{
    const char *d = getenv("MSI_STANDIN_DIR");
    char *dir, *cache;
    if (d && *d) dir = strdup(d);
    else dir = join(getenv("HOME") ? getenv("HOME") : "/tmp", ".msi-standin");
    mkdir(dir, 0755);
    cache = join(dir, "cache");
    mkdir(cache, 0755);
    free(cache);
    return dir;
}

static void log_line(const char *fmt, ...)
{
    char stamp[32], *msg = NULL;
    time_t t = time(NULL);
    va_list ap;
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", localtime(&t));
    va_start(ap, fmt);
    if (vasprintf(&msg, fmt, ap) < 0) msg = NULL;
    va_end(ap);
    char *dir = standin_dir(), *path = join(dir, "msistandin.log");
    const char *files[2] = { path, log_file };
    for (int i = 0; i < 2; i++) {
        FILE *f = files[i] ? fopen(files[i], "a") : NULL;
        if (f) { fprintf(f, "%s [%d] %s\n", stamp, (int)getpid(), msg ? msg : ""); fclose(f); }
    }
    free(path); free(dir); free(msg);
}

/* products.txt: one "code <TAB> name <TAB> value" line per recorded value; \t, \n and \\ escaped. */
typedef struct { char *code, *name, *value; } Entry;
typedef struct { Entry *e; size_t n; } Store;

static char *unescape(char *s)
{
    char *o = s, *p = s;
    for (; *p; p++) {
        if (*p == '\\' && p[1]) { p++; *o++ = *p == 't' ? '\t' : *p == 'n' ? '\n' : *p; }
        else *o++ = *p;
    }
    *o = 0;
    return s;
}

static void put_escaped(FILE *f, const char *s)
{
    for (; *s; s++) {
        if (*s == '\t') fputs("\\t", f);
        else if (*s == '\n') fputs("\\n", f);
        else if (*s == '\\') fputs("\\\\", f);
        else fputc(*s, f);
    }
}

static char *store_path(const char *suffix)
{
    char *dir = standin_dir(), *name = malloc(strlen(suffix) + 16), *p;
    sprintf(name, "products.txt%s", suffix);
    p = join(dir, name);
    free(dir); free(name);
    return p;
}

static Store load_store(void)
{
    Store st = { NULL, 0 };
    char *path = store_path(""), *line = NULL;
    size_t cap = 0;
    FILE *f = fopen(path, "r");
    free(path);
    if (!f) return st;
    while (getline(&line, &cap, f) > 0) {
        line[strcspn(line, "\r\n")] = 0;
        char *a = strtok(line, "\t"), *b = strtok(NULL, "\t"), *c = strtok(NULL, "");
        if (!a || !b) continue;
        st.e = realloc(st.e, (st.n + 1) * sizeof(Entry));
        st.e[st.n].code = strdup(a);
        st.e[st.n].name = unescape(strdup(b));
        st.e[st.n].value = unescape(strdup(c ? c : ""));
        st.n++;
    }
    free(line);
    fclose(f);
    return st;
}

static void save_store(Store *st)
{
    char *path = store_path(""), *tmp = store_path(".new");
    FILE *f = fopen(tmp, "w");
    if (f) {
        for (size_t i = 0; i < st->n; i++) {
            if (!st->e[i].code) continue;
            fprintf(f, "%s\t", st->e[i].code);
            put_escaped(f, st->e[i].name);
            fputc('\t', f);
            put_escaped(f, st->e[i].value);
            fputc('\n', f);
        }
        fclose(f);
        rename(tmp, path);
    }
    free(path); free(tmp);
}

static void free_store(Store *st)
{
    for (size_t i = 0; i < st->n; i++) { free(st->e[i].code); free(st->e[i].name); free(st->e[i].value); }
    free(st->e);
}

static Entry *find(Store *st, const char *code, const char *name)
{
    for (size_t i = 0; i < st->n; i++)
        if (st->e[i].code && strcasecmp(st->e[i].code, code) == 0 && (!name || strcmp(st->e[i].name, name) == 0))
            return &st->e[i];
    return NULL;
}

static void set_value(Store *st, const char *code, const char *name, const char *value)
{
    Entry *e = find(st, code, name);
    if (e) { free(e->value); e->value = strdup(value ? value : ""); return; }
    st->e = realloc(st->e, (st->n + 1) * sizeof(Entry));
    st->e[st->n].code = strdup(code);
    st->e[st->n].name = strdup(name);
    st->e[st->n].value = strdup(value ? value : "");
    st->n++;
}

static void add_path(char ***list, size_t *n, const char *path)
{
    *list = realloc(*list, (*n + 1) * sizeof(char *));
    (*list)[(*n)++] = strdup(path);
}

/* Removes a product's record; its cached package goes now, or at commit inside a transaction. */
static void remove_product(Store *st, const char *code)
{
    Entry *pkg = find(st, code, "LocalPackage");
    if (pkg) {
        if (in_transaction) add_path(&txn_removed, &txn_removed_n, pkg->value);
        else unlink(pkg->value);
    }
    for (size_t i = 0; i < st->n; i++)
        if (st->e[i].code && strcasecmp(st->e[i].code, code) == 0) { free(st->e[i].code); st->e[i].code = NULL; }
}

/* Command line "NAME=value NAME2=\"quoted \"\"value\"\"\"": names are taken in upper case, as
 * msiexec does for public properties. Returns a NULL-terminated name/value array. */
static char **parse_command_line(const char *cmd)
{
    char **props = calloc(1, sizeof(char *));
    size_t n = 0;
    const char *p = cmd ? cmd : "";
    while (*p) {
        while (*p == ' ' || *p == '\t') p++;
        const char *start = p;
        while (*p && *p != '=' && *p != ' ') p++;
        if (*p != '=') { while (*p && *p != ' ') p++; continue; }
        char *name = strndup(start, (size_t)(p - start));
        for (char *c = name; *c; c++) if (*c >= 'a' && *c <= 'z') *c -= 32;
        p++;
        char *value = malloc(strlen(p) + 1), *o = value;
        if (*p == '"') {
            for (p++; *p; p++) {
                if (*p == '"') { if (p[1] == '"') { *o++ = '"'; p++; } else { p++; break; } }
                else *o++ = *p;
            }
        } else while (*p && *p != ' ') *o++ = *p++;
        *o = 0;
        props = realloc(props, (n + 3) * sizeof(char *));
        props[n++] = name; props[n++] = value; props[n] = NULL;
    }
    return props;
}

static const char *prop(char **props, const char *name)
{
    const char *v = NULL;
    for (size_t i = 0; props[i]; i += 2) if (strcmp(props[i], name) == 0) v = props[i + 1];
    return v;
}

static void free_props(char **props)
{
    for (size_t i = 0; props[i]; i++) free(props[i]);
    free(props);
}

static void record_properties(Store *st, const char *code, char **props)
{
    for (size_t i = 0; props[i]; i += 2) {
        char *name = malloc(strlen(props[i]) + 10);
        sprintf(name, "Property.%s", props[i]);
        set_value(st, code, name, props[i + 1]);
        free(name);
    }
}

static int copy_file(const char *from, const char *to)
{
    char buf[65536];
    size_t n;
    FILE *in = fopen(from, "rb"), *out = in ? fopen(to, "wb") : NULL;
    if (!out) { if (in) fclose(in); return 0; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) fwrite(buf, 1, n, out);
    fclose(in);
    return fclose(out) == 0;
}

/* Property table values of the package (libmsi does the reading). */
static char *package_property(LibmsiDatabase *db, const char *name)
{
    char *value = NULL;
    LibmsiQuery *q = libmsi_query_new(db, "SELECT `Property`, `Value` FROM `Property`", NULL);
    LibmsiRecord *rec;
    if (!q) return NULL;
    if (libmsi_query_execute(q, NULL, NULL))
        while (!value && (rec = libmsi_query_fetch(q, NULL))) {
            char *n = libmsi_record_get_string(rec, 1);
            if (n && strcmp(n, name) == 0) value = libmsi_record_get_string(rec, 2);
            g_free(n);
            g_object_unref(rec);
        }
    g_object_unref(q);
    return value;
}

static UINT install_product(const char *package, char **props)
{
    GError *e = NULL;
    const char *transforms = prop(props, "TRANSFORMS"), *instance = prop(props, "MSIINSTANCEGUID");
    const char *remove = prop(props, "REMOVE");
    Store st = load_store();
    UINT r = ERROR_SUCCESS;
    int maintenance = instance && *instance && find(&st, instance, NULL);
    LibmsiDatabase *db = libmsi_database_new(package, transforms && *transforms && !maintenance ? LIBMSI_DB_FLAGS_TRANSACT : LIBMSI_DB_FLAGS_READONLY, NULL, &e);
    if (!db) { if (e) g_error_free(e); free_store(&st); return ERROR_INSTALL_PACKAGE_OPEN_FAILED; }
    if (transforms && *transforms && !maintenance) {
        char *list = strdup(transforms), *save = NULL;
        for (char *t = strtok_r(list, ";", &save); t && r == ERROR_SUCCESS; t = strtok_r(NULL, ";", &save)) {
            e = NULL;
            if (!libmsi_database_apply_transform(db, t, &e)) {
                log_line("  transform \"%s\" cannot be applied: %s", t, e ? e->message : "");
                r = ERROR_INSTALL_TRANSFORM_FAILURE;
            }
            if (e) g_error_free(e);
        }
        free(list);
    }
    char *code = package_property(db, "ProductCode");
    if (r == ERROR_SUCCESS && instance && *instance) { free(code); code = strdup(instance); }
    if (r == ERROR_SUCCESS && (!code || !*code)) r = ERROR_INSTALL_PACKAGE_INVALID;
    if (r == ERROR_SUCCESS && remove && strcasecmp(remove, "ALL") == 0) {
        if (!find(&st, code, NULL)) r = ERROR_UNKNOWN_PRODUCT;
        else { remove_product(&st, code); save_store(&st); log_line("  product %s removed", code); }
    } else if (r == ERROR_SUCCESS) {
        char *dir = standin_dir(), *cached = malloc(strlen(dir) + strlen(code) + 16);
        char *version = package_property(db, "ProductVersion"), *name = package_property(db, "ProductName");
        char *publisher = package_property(db, "Manufacturer"), date[16], *source = strdup(package);
        const char *base = strrchr(package, '/') ? strrchr(package, '/') + 1 : package;
        time_t t = time(NULL);
        int fresh = !find(&st, code, NULL);
        sprintf(cached, "%s/cache/%s.msi", dir, code);
        strftime(date, sizeof date, "%Y%m%d", localtime(&t));
        source[base - package] = 0;
        if (strcmp(package, cached) != 0 && !copy_file(package, cached)) r = ERROR_INSTALL_PACKAGE_OPEN_FAILED;
        else {
            if (fresh && in_transaction) add_path(&txn_created, &txn_created_n, cached);
            set_value(&st, code, "ProductCode", code);
            set_value(&st, code, "VersionString", version);
            set_value(&st, code, "ProductName", name);
            set_value(&st, code, "InstalledProductName", name);
            set_value(&st, code, "Publisher", publisher);
            set_value(&st, code, "PackageName", base);
            set_value(&st, code, "InstallSource", source);
            set_value(&st, code, "LocalPackage", cached);
            if (fresh) set_value(&st, code, "InstallDate", date);
            if (transforms && !maintenance) set_value(&st, code, "Transforms", transforms);
            record_properties(&st, code, props);
            save_store(&st);
            log_line("  product %s %s, version %s, cached as %s", code, fresh ? "installed" : "reconfigured", version ? version : "", cached);
        }
        g_free(version); g_free(name); g_free(publisher); free(source); free(cached); free(dir);
    }
    g_free(code);
    g_object_unref(db);
    free_store(&st);
    return r;
}

UINT MsiInstallProductW(const WCHAR *szPackagePath, const WCHAR *szCommandLine)
{
    char *package = native_path(szPackagePath), *cmd = u8(szCommandLine);
    UINT r;
    log_line("MsiInstallProduct package=\"%s\" commandline=\"%s\" uilevel=%d", package ? package : "", cmd ? cmd : "", ui_level);
    if (!package) r = ERROR_INVALID_PARAMETER;
    else {
        char **props = parse_command_line(cmd);
        r = install_product(package, props);
        free_props(props);
    }
    log_line("MsiInstallProduct -> %u", r);
    free(package); free(cmd);
    return r;
}

UINT MsiConfigureProductExW(const WCHAR *szProduct, int iInstallLevel, int eInstallState, const WCHAR *szCommandLine)
{
    char *code = u8(szProduct), *cmd = u8(szCommandLine);
    char **props = parse_command_line(cmd);
    const char *remove = prop(props, "REMOVE");
    Store st = load_store();
    UINT r = ERROR_SUCCESS;
    log_line("MsiConfigureProductEx product=%s level=%d state=%d commandline=\"%s\"", code ? code : "", iInstallLevel, eInstallState, cmd ? cmd : "");
    if (!code || !find(&st, code, NULL)) r = ERROR_UNKNOWN_PRODUCT;
    else if (eInstallState == INSTALLSTATE_ABSENT || (remove && strcasecmp(remove, "ALL") == 0)) {
        remove_product(&st, code);
        save_store(&st);
        log_line("  product %s removed", code);
    } else {
        record_properties(&st, code, props);
        save_store(&st);
        log_line("  product %s reconfigured", code);
    }
    log_line("MsiConfigureProductEx -> %u", r);
    free_store(&st); free_props(props); free(code); free(cmd);
    return r;
}

UINT MsiGetProductInfoW(const WCHAR *szProduct, const WCHAR *szProperty, WCHAR *lpValueBuf, UINT *pcchValueBuf)
{
    char *code = u8(szProduct), *name = u8(szProperty);
    Store st = load_store();
    Entry *e = NULL;
    UINT r;
    if (!code || !name) r = ERROR_INVALID_PARAMETER;
    else if (!find(&st, code, NULL)) r = ERROR_UNKNOWN_PRODUCT;
    else if (!(e = find(&st, code, name))) r = ERROR_UNKNOWN_PROPERTY;
    else r = put_string(e->value, lpValueBuf, pcchValueBuf);
    log_line("MsiGetProductInfo product=%s property=%s -> %u \"%s\"", code ? code : "", name ? name : "", r, e ? e->value : "");
    free_store(&st); free(code); free(name);
    return r;
}

UINT MsiSourceListSetInfoW(const WCHAR *szProduct, const WCHAR *szUserSid, int dwContext, UINT dwOptions, const WCHAR *szProperty, const WCHAR *szValue)
{
    char *code = u8(szProduct), *name = u8(szProperty), *value = u8(szValue);
    Store st = load_store();
    UINT r = ERROR_SUCCESS;
    if (!code || !name) r = ERROR_INVALID_PARAMETER;
    else if (!find(&st, code, NULL)) r = ERROR_UNKNOWN_PRODUCT;
    else { set_value(&st, code, name, value); save_store(&st); }
    log_line("MsiSourceListSetInfo product=%s context=%d options=%u %s=\"%s\" -> %u", code ? code : "", dwContext, dwOptions, name ? name : "", value ? value : "", r);
    free_store(&st); free(code); free(name); free(value);
    return r;
}

int MsiSetInternalUI(int dwUILevel, void **phWnd)
{
    int previous = ui_level;
    ui_level = dwUILevel;
    log_line("MsiSetInternalUI level=0x%x (was 0x%x)", dwUILevel, previous);
    return previous;
}

/* dwLogAttributes: INSTALLLOGATTRIBUTES_APPEND 1, FLUSHEACHLINE 2 */
UINT MsiEnableLogW(UINT dwLogMode, const WCHAR *szLogFile, UINT dwLogAttributes)
{
    free(log_file);
    log_file = native_path(szLogFile);
    if (log_file && !*log_file) { free(log_file); log_file = NULL; }
    if (log_file && !(dwLogAttributes & 1)) { FILE *f = fopen(log_file, "w"); if (f) fclose(f); }
    log_line("MsiEnableLog mode=0x%x file=\"%s\" attributes=0x%x", dwLogMode, log_file ? log_file : "", dwLogAttributes);
    return ERROR_SUCCESS;
}

/* A transaction keeps a copy of products.txt (products.txt.txn) to put back on rollback. */
UINT MsiBeginTransactionW(const WCHAR *szName, UINT dwTransactionAttributes, MSIHANDLE *phTransactionHandle, void **phChangeOfOwnerEvent)
{
    char *name = u8(szName), *path = store_path(""), *copy = store_path(".txn");
    UINT r = ERROR_SUCCESS;
    if (in_transaction) r = ERROR_INSTALL_ALREADY_RUNNING;
    else {
        FILE *f = fopen(path, "r");
        if (f) { fclose(f); copy_file(path, copy); }
        else unlink(copy);
        in_transaction = 1;
        if (phTransactionHandle) *phTransactionHandle = 1;
        if (phChangeOfOwnerEvent) *phChangeOfOwnerEvent = NULL;
    }
    log_line("MsiBeginTransaction name=\"%s\" attributes=0x%x -> %u", name ? name : "", dwTransactionAttributes, r);
    free(name); free(path); free(copy);
    return r;
}

/* dwTransactionState: MSITRANSACTIONSTATE_ROLLBACK 0, MSITRANSACTIONSTATE_COMMIT 1 */
UINT MsiEndTransaction(UINT dwTransactionState)
{
    char *path = store_path(""), *copy = store_path(".txn");
    UINT r = ERROR_SUCCESS;
    size_t i;
    if (!in_transaction) r = ERROR_INVALID_HANDLE_STATE;
    else {
        if (dwTransactionState == 1) {
            for (i = 0; i < txn_removed_n; i++) unlink(txn_removed[i]);
            unlink(copy);
        } else {
            for (i = 0; i < txn_created_n; i++) unlink(txn_created[i]);
            if (rename(copy, path) != 0) unlink(path);
        }
        for (i = 0; i < txn_created_n; i++) free(txn_created[i]);
        for (i = 0; i < txn_removed_n; i++) free(txn_removed[i]);
        txn_created_n = txn_removed_n = 0;
        in_transaction = 0;
    }
    log_line("MsiEndTransaction %s -> %u", dwTransactionState == 1 ? "commit" : "rollback", r);
    free(path); free(copy);
    return r;
}
