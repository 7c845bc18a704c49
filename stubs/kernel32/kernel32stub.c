/*
 * Stand-in for kernel32.dll (Windows, not here) for 008 torneTec.SetupGen.MasterSetup.Helper: only the
 * functions its IniFile and UncDriveInfo call. The private-profile (INI) functions read and write the
 * INI file itself; the disk-space functions ask statvfs. Mapped by a <dllmap> in
 * torneTec.SetupGen.MasterSetup.Helper.dll.config.
 *
 * INI files: "[section]" lines and "key=value" lines, names compared ignoring case, surrounding blanks
 * trimmed, a value in matching quotes loses them, lines starting with ';' are comments. Strings
 * arrive as UTF-8 (the ANSI functions, as Mono marshals them) or UTF-16 (WritePrivateProfileStringW)
 * and are kept as UTF-8 in the file; a written file gets CRLF line ends and keeps its first bytes
 * (a byte-order mark) as they were.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/statvfs.h>

typedef struct { char **lines; int count; } ini_t;

static void ini_free(ini_t *ini)
{
    for (int i = 0; i < ini->count; i++) free(ini->lines[i]);
    free(ini->lines);
    ini->lines = NULL;
    ini->count = 0;
}

/* Reads the file into lines (without line ends); a missing file gives no lines. */
static int ini_read(const char *path, ini_t *ini)
{
    ini->lines = NULL;
    ini->count = 0;
    FILE *f = fopen(path, "rb");
    if (!f) return 0;
    char *buf = NULL;
    size_t len = 0, cap = 0, n;
    char chunk[4096];
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0) {
        if (len + n + 1 > cap) { cap = (len + n + 1) * 2; buf = realloc(buf, cap); }
        memcpy(buf + len, chunk, n);
        len += n;
    }
    fclose(f);
    if (!buf) return 1;
    buf[len] = 0;
    char *p = buf, *end = buf + len;
    while (p < end) {
        char *e = p + strcspn(p, "\r\n");
        ini->lines = realloc(ini->lines, sizeof(char *) * (ini->count + 1));
        ini->lines[ini->count++] = strndup(p, e - p);
        if (e >= end) break;
        if (e[0] == '\r' && e[1] == '\n') e++;
        p = e + 1;
    }
    free(buf);
    return 1;
}

static int ini_write(const char *path, ini_t *ini)
{
    FILE *f = fopen(path, "wb");
    if (!f) return 0;
    for (int i = 0; i < ini->count; i++) fprintf(f, "%s\r\n", ini->lines[i]);
    return fclose(f) == 0;
}

/* Copies s without surrounding blanks into a new string. */
static char *trimmed(const char *s, size_t n)
{
    while (n && isspace((unsigned char)*s)) { s++; n--; }
    while (n && isspace((unsigned char)s[n - 1])) n--;
    return strndup(s, n);
}

/* The section name of line l ("[name]"), or NULL. */
static char *section_of(const char *l)
{
    while (isspace((unsigned char)*l)) l++;
    if (*l != '[') return NULL;
    const char *e = strchr(l, ']');
    return e ? trimmed(l + 1, e - l - 1) : NULL;
}

/* Index of the line "[section]", or -1. */
static int find_section(ini_t *ini, const char *section)
{
    for (int i = 0; i < ini->count; i++) {
        char *s = section_of(ini->lines[i]);
        int hit = s && strcasecmp(s, section) == 0;
        free(s);
        if (hit) return i;
    }
    return -1;
}

/* Index after the last line of the section starting at line sec. */
static int section_end(ini_t *ini, int sec)
{
    int i = sec + 1;
    for (; i < ini->count; i++) {
        char *s = section_of(ini->lines[i]);
        free(s);
        if (s) break;
    }
    return i;
}

/* Index of the key line in lines [from, to), or -1. */
static int find_key(ini_t *ini, int from, int to, const char *key)
{
    for (int i = from; i < to; i++) {
        const char *l = ini->lines[i];
        const char *eq = strchr(l, '=');
        if (!eq) continue;
        char *k = trimmed(l, eq - l);
        int hit = k[0] != ';' && strcasecmp(k, key) == 0;
        free(k);
        if (hit) return i;
    }
    return -1;
}

static unsigned copy_out(char *dst, unsigned size, const char *src)
{
    if (!dst || size == 0) return 0;
    size_t n = strlen(src);
    if (n > size - 1) n = size - 1;
    memcpy(dst, src, n);
    dst[n] = 0;
    return (unsigned)n;
}

unsigned GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret,
                                 unsigned size, const char *path)
{
    ini_t ini;
    ini_read(path, &ini);
    const char *result = def ? def : "";
    char *value = NULL;
    int sec = section ? find_section(&ini, section) : -1;
    if (sec >= 0 && key) {
        int k = find_key(&ini, sec + 1, section_end(&ini, sec), key);
        if (k >= 0) {
            const char *eq = strchr(ini.lines[k], '=');
            value = trimmed(eq + 1, strlen(eq + 1));
            size_t n = strlen(value);
            if (n >= 2 && (value[0] == '"' || value[0] == '\'') && value[n - 1] == value[0]) {
                memmove(value, value + 1, n - 2);
                value[n - 2] = 0;
            }
            result = value;
        }
    }
    unsigned n = copy_out(ret, size, result);
    free(value);
    ini_free(&ini);
    return n;
}

unsigned GetPrivateProfileSection(const char *section, char *ret, unsigned size, const char *path)
{
    ini_t ini;
    ini_read(path, &ini);
    unsigned pos = 0;
    if (size < 2) { ini_free(&ini); return 0; }
    int sec = section ? find_section(&ini, section) : -1;
    if (sec >= 0) {
        int end = section_end(&ini, sec);
        for (int i = sec + 1; i < end; i++) {
            char *l = trimmed(ini.lines[i], strlen(ini.lines[i]));
            size_t n = strlen(l);
            if (n && l[0] != ';') {
                if (pos + n + 2 > size) { free(l); break; }
                memcpy(ret + pos, l, n + 1);
                pos += n + 1;
            }
            free(l);
        }
    }
    ret[pos] = 0;
    if (pos == 0) ret[1] = 0;
    ini_free(&ini);
    return pos;
}

/* UTF-16 (as Mono marshals CharSet.Unicode) to a new UTF-8 string; NULL stays NULL. */
static char *from_utf16(const uint16_t *w)
{
    if (!w) return NULL;
    size_t n = 0;
    while (w[n]) n++;
    char *s = malloc(n * 3 + 1), *o = s;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = w[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && w[i + 1] >= 0xDC00 && w[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (w[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return s;
}

static void ini_insert(ini_t *ini, int at, char *line)
{
    ini->lines = realloc(ini->lines, sizeof(char *) * (ini->count + 1));
    memmove(ini->lines + at + 1, ini->lines + at, sizeof(char *) * (ini->count - at));
    ini->lines[at] = line;
    ini->count++;
}

static void ini_remove(ini_t *ini, int from, int to)
{
    for (int i = from; i < to; i++) free(ini->lines[i]);
    memmove(ini->lines + from, ini->lines + to, sizeof(char *) * (ini->count - to));
    ini->count -= to - from;
}

/* A NULL key removes the section, a NULL value removes the key. Nonzero on success. */
int WritePrivateProfileStringW(const uint16_t *wsection, const uint16_t *wkey, const uint16_t *wvalue,
                               const uint16_t *wpath)
{
    char *section = from_utf16(wsection), *key = from_utf16(wkey), *value = from_utf16(wvalue),
         *path = from_utf16(wpath);
    int ok = 0;
    ini_t ini;
    if (section && path) {
        ini_read(path, &ini);
        int sec = find_section(&ini, section);
        if (!key) {
            if (sec >= 0) ini_remove(&ini, sec, section_end(&ini, sec));
        } else {
            if (sec < 0 && value) {
                char *l = malloc(strlen(section) + 3);
                sprintf(l, "[%s]", section);
                ini_insert(&ini, ini.count, l);
                sec = ini.count - 1;
            }
            if (sec >= 0) {
                int end = section_end(&ini, sec);
                int k = find_key(&ini, sec + 1, end, key);
                if (value) {
                    /* an existing key keeps its spelling */
                    char *name = k >= 0 ? trimmed(ini.lines[k], strchr(ini.lines[k], '=') - ini.lines[k]) : strdup(key);
                    char *l = malloc(strlen(name) + strlen(value) + 2);
                    sprintf(l, "%s=%s", name, value);
                    free(name);
                    if (k >= 0) { free(ini.lines[k]); ini.lines[k] = l; }
                    else {
                        while (end > sec + 1 && ini.lines[end - 1][0] == 0) end--;
                        ini_insert(&ini, end, l);
                    }
                } else if (k >= 0) {
                    ini_remove(&ini, k, k + 1);
                }
            }
        }
        ok = ini_write(path, &ini);
        ini_free(&ini);
    }
    free(section); free(key); free(value); free(path);
    return ok;
}

static int clamp32(unsigned long long v) { return v > 0x7fffffff ? 0x7fffffff : (int)v; }

/* Clusters are statvfs fragments, counted in 512-byte sectors. */
int GetDiskFreeSpace(const char *root, int *sectorsPerCluster, int *bytesPerSector, int *freeClusters,
                     int *totalClusters)
{
    struct statvfs st;
    if (!root || statvfs(root, &st) != 0) return 0;
    *bytesPerSector = 512;
    *sectorsPerCluster = st.f_frsize >= 512 ? (int)(st.f_frsize / 512) : 1;
    *freeClusters = clamp32(st.f_bavail);
    *totalClusters = clamp32(st.f_blocks);
    return 1;
}

int GetDiskFreeSpaceEx(const char *dir, long long *freeBytesAvailable, long long *totalBytes,
                       long long *totalFreeBytes)
{
    struct statvfs st;
    if (!dir || statvfs(dir, &st) != 0) return 0;
    *freeBytesAvailable = (long long)st.f_bavail * st.f_frsize;
    *totalBytes = (long long)st.f_blocks * st.f_frsize;
    *totalFreeBytes = (long long)st.f_bfree * st.f_frsize;
    return 1;
}
