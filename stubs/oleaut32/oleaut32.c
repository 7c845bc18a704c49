/* Stand-in for Windows' type library service in oleaut32.dll, for Tornetec.Common.Tools under Mono
 * (mapped by a <dllmap> in Tornetec.Common.Tools.exe.config). Only the functions the registrar calls:
 * LoadTypeLibEx, RegisterTypeLib[ForUser], UnRegisterTypeLib[ForUser].
 * LoadTypeLibEx reads the library's GUID, version, LCID, system kind and flags from the MSFT type library
 * in the file (a .tlb file, or the N-th type library found in a module for "path\N"; no PE resource
 * lookup) and hands out a COM object with the ITypeLib vtable, of which GetLibAttr and ReleaseTLibAttr
 * work. A file without a type library fails with TYPE_E_CANTLOADLIBRARY.
 * The registry is a folder: $TYPELIB_REGISTRY_DIR, else $TMPDIR/typelib-registry. Registering writes
 * <dir>/<machine|user>/{GUID}_<major>.<minor>_<lcid>_<syskind> holding the path and the help folder,
 * unregistering deletes that file. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { GUID guid; int32_t lcid; int32_t syskind; uint16_t major, minor, flags; } TLIBATTR;
typedef struct TypeLib { void **vtbl; int refs; TLIBATTR attr; } TypeLib;

#define S_OK ((HRESULT)0)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define TYPE_E_REGISTRYACCESS ((HRESULT)0x8002801C)
#define TYPE_E_CANTLOADLIBRARY ((HRESULT)0x80029C4A)

static const GUID IID_IUnknown = { 0x00000000, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_ITypeLib = { 0x00020402, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };

/* ---- the ITypeLib object ---- */
static HRESULT TL_QueryInterface(TypeLib *This, const GUID *riid, void **ppv)
{
    if (!ppv) return E_POINTER;
    if (memcmp(riid, &IID_IUnknown, sizeof(GUID)) && memcmp(riid, &IID_ITypeLib, sizeof(GUID))) {
        *ppv = NULL;
        return E_NOINTERFACE;
    }
    This->refs++;
    *ppv = This;
    return S_OK;
}

static uint32_t TL_AddRef(TypeLib *This) { return ++This->refs; }

static uint32_t TL_Release(TypeLib *This)
{
    int refs = --This->refs;
    if (refs == 0) free(This);
    return refs;
}

static HRESULT TL_GetLibAttr(TypeLib *This, TLIBATTR **ppattr)
{
    if (!ppattr) return E_POINTER;
    *ppattr = malloc(sizeof(TLIBATTR));
    **ppattr = This->attr;
    return S_OK;
}

static void TL_ReleaseTLibAttr(TypeLib *This, TLIBATTR *pattr) { free(pattr); }

static HRESULT TL_NotImpl(void) { return E_NOTIMPL; }

/* IUnknown, then ITypeLib: GetTypeInfoCount, GetTypeInfo, GetTypeInfoType, GetTypeInfoOfGuid, GetLibAttr,
 * GetTypeComp, GetDocumentation, IsName, FindName, ReleaseTLibAttr */
static void *TypeLibVtbl[] = {
    TL_QueryInterface, TL_AddRef, TL_Release,
    TL_NotImpl, TL_NotImpl, TL_NotImpl, TL_NotImpl, TL_GetLibAttr,
    TL_NotImpl, TL_NotImpl, TL_NotImpl, TL_NotImpl, TL_ReleaseTLibAttr
};

/* ---- helpers ---- */
static char *to_utf8(const WCHAR *s)
{
    size_t n = 0, i = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *p = out;
    for (; i < n; i++) {
        uint32_t c = s[i];
        if (c < 0x80) *p++ = (char)c;
        else if (c < 0x800) { *p++ = (char)(0xC0 | c >> 6); *p++ = (char)(0x80 | (c & 0x3F)); }
        else { *p++ = (char)(0xE0 | c >> 12); *p++ = (char)(0x80 | (c >> 6 & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    }
    *p = 0;
    return out;
}

static int32_t rd32(const uint8_t *p) { return (int32_t)(p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24); }

/* Reads the attributes of the index-th MSFT type library in the file (index 0 and 1: the first). */
static int read_typelib(const char *path, int index, TLIBATTR *attr)
{
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    fseek(f, 0, SEEK_END);
    long size = ftell(f), off;
    fseek(f, 0, SEEK_SET);
    uint8_t *buf = malloc(size > 0 ? size : 1);
    int ok = size > 0 && fread(buf, 1, size, f) == (size_t)size, found = 0;
    fclose(f);
    for (off = 0; ok && off + 0x54 <= size; off++) {
        if (memcmp(buf + off, "MSFT\x02\x00\x01\x00", 8) || ++found < (index > 1 ? index : 1))
            continue;
        const uint8_t *h = buf + off;
        int32_t varflags = rd32(h + 0x14), version = rd32(h + 0x18);
        long segdir = off + 0x54 + ((varflags & 0x100) ? 4 : 0) + 4L * rd32(h + 0x20);
        if (segdir < off || segdir + 6 * 16 > size) break;
        long guid = off + rd32(buf + segdir + 5 * 16) + rd32(h + 8); /* guid table + libid position */
        if (guid < off || guid + 16 > size) break;
        memcpy(&attr->guid, buf + guid, 16);
        attr->lcid = rd32(h + 0x0C);
        attr->syskind = varflags & 0x0F;
        attr->major = (uint16_t)(version & 0xFFFF);
        attr->minor = (uint16_t)((uint32_t)version >> 16);
        attr->flags = (uint16_t)rd32(h + 0x1C);
        free(buf);
        return 1;
    }
    free(buf);
    return 0;
}

static char *registry_file(const GUID *g, uint16_t major, uint16_t minor, int32_t lcid, int32_t syskind,
                           const char *scope)
{
    static const char *kinds[] = { "win16", "win32", "mac", "win64" };
    const char *dir = getenv("TYPELIB_REGISTRY_DIR"), *tmp = getenv("TMPDIR");
    char base[4096], *file = malloc(8192);
    if (dir && *dir) snprintf(base, sizeof base, "%s", dir);
    else snprintf(base, sizeof base, "%s/typelib-registry", tmp && *tmp ? tmp : "/tmp");
    mkdir(base, 0755);
    snprintf(file, 8192, "%s/%s", base, scope);
    mkdir(file, 0755);
    snprintf(file, 8192, "%s/%s/{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}_%x.%x_%x_%s", base, scope,
             g->d1, g->d2, g->d3, g->d4[0], g->d4[1], g->d4[2], g->d4[3], g->d4[4], g->d4[5], g->d4[6],
             g->d4[7], major, minor, (unsigned)lcid, syskind >= 0 && syskind < 4 ? kinds[syskind] : "unknown");
    return file;
}

static HRESULT do_register(TypeLib *tl, const WCHAR *fullPath, const WCHAR *helpDir, const char *scope)
{
    TLIBATTR *attr;
    if (!tl || !fullPath) return E_INVALIDARG;
    /* through the vtable, as for any ITypeLib */
    HRESULT hr = ((HRESULT (*)(TypeLib *, TLIBATTR **))tl->vtbl[7])(tl, &attr);
    if (hr < 0) return hr;
    char *file = registry_file(&attr->guid, attr->major, attr->minor, attr->lcid, attr->syskind, scope);
    ((void (*)(TypeLib *, TLIBATTR *))tl->vtbl[12])(tl, attr);
    char *path = to_utf8(fullPath), *help = helpDir ? to_utf8(helpDir) : strdup("");
    FILE *f = fopen(file, "w");
    int ok = f && fprintf(f, "%s\n%s\n", path, help) > 0;
    if (f) fclose(f);
    free(path);
    free(help);
    free(file);
    return ok ? S_OK : TYPE_E_REGISTRYACCESS;
}

static HRESULT do_unregister(const GUID *libId, uint16_t major, uint16_t minor, int32_t lcid, int32_t syskind,
                             const char *scope)
{
    if (!libId) return E_INVALIDARG;
    char *file = registry_file(libId, major, minor, lcid, syskind, scope);
    int rc = remove(file);
    free(file);
    return rc == 0 ? S_OK : TYPE_E_REGISTRYACCESS;
}

/* ---- exports ---- */
/* regkind: the registrar passes REGKIND_NONE only, so loading never registers here. */
HRESULT LoadTypeLibEx(const WCHAR *szFile, int32_t regkind, TypeLib **pptlib)
{
    if (!pptlib) return E_POINTER;
    *pptlib = NULL;
    if (!szFile) return E_INVALIDARG;
    char *path = to_utf8(szFile), *sep = strrchr(path, '\\');
    int index = 0;
    TLIBATTR attr;
    /* "path\N" selects the N-th type library of the module */
    if (sep && sep[1] && strspn(sep + 1, "0123456789") == strlen(sep + 1)) {
        index = atoi(sep + 1);
        *sep = 0;
    }
    int ok = read_typelib(path, index, &attr);
    free(path);
    if (!ok) return TYPE_E_CANTLOADLIBRARY;
    TypeLib *tl = calloc(1, sizeof(TypeLib));
    tl->vtbl = TypeLibVtbl;
    tl->refs = 1;
    tl->attr = attr;
    *pptlib = tl;
    return S_OK;
}

HRESULT RegisterTypeLib(TypeLib *ptlib, const WCHAR *szFullPath, const WCHAR *szHelpDir)
{
    return do_register(ptlib, szFullPath, szHelpDir, "machine");
}

HRESULT RegisterTypeLibForUser(TypeLib *ptlib, const WCHAR *szFullPath, const WCHAR *szHelpDir)
{
    return do_register(ptlib, szFullPath, szHelpDir, "user");
}

HRESULT UnRegisterTypeLib(const GUID *libID, uint16_t wVerMajor, uint16_t wVerMinor, int32_t lcid, int32_t syskind)
{
    return do_unregister(libID, wVerMajor, wVerMinor, lcid, syskind, "machine");
}

HRESULT UnRegisterTypeLibForUser(const GUID *libID, uint16_t wMajorVerNum, uint16_t wMinorVerNum, int32_t lcid,
                                 int32_t syskind)
{
    return do_unregister(libID, wMajorVerNum, wMinorVerNum, lcid, syskind, "user");
}
