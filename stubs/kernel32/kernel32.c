/*
 * Stands in for the Windows kernel32 functions that src/ imports (IniFile.cs, Program.cs), for
 * Mono on Linux: GetPrivateProfileString, WritePrivateProfileString and AllocConsole. Mono passes
 * strings as UTF-8 char* and a StringBuilder as a char buffer of `size`. As on Windows: section
 * and key names are matched case-insensitively, blanks around names and values are dropped (and
 * one pair of matching quotes around a value), a missing value gives the default, the value is cut
 * to size-1 characters plus NUL, a write creates the file, the section and the key, and
 * backslashes in the path stand for slashes.
 * Built by src/MercatorUpdater.csproj into libkernel32.so; found by Mono through <dllmap>.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct { char *data; size_t len; } Buf;

static char *unix_path(const char *p)
{
    char *s = strdup(p ? p : ""), *c;
    for (c = s; c && *c; c++)
        if (*c == '\\') *c = '/';
    return s;
}

static int read_file(const char *path, Buf *b)
{
    FILE *f = fopen(path, "rb");
    long n;
    b->data = NULL; b->len = 0;
    if (!f) return 0;
    fseek(f, 0, SEEK_END); n = ftell(f); fseek(f, 0, SEEK_SET);
    if (n < 0) n = 0;
    b->data = malloc(n + 1);
    b->len = n > 0 ? fread(b->data, 1, n, f) : 0;
    b->data[b->len] = 0;
    fclose(f);
    return 1;
}

/* [s, e) without surrounding blanks */
static void trim(const char **s, const char **e)
{
    while (*s < *e && isspace((unsigned char)**s)) (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1])) (*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* One line [ls, le) without its line break: a section header sets *sec, else a key=value sets
 * *ks..*ve (returns 2); returns 1 for a header, 0 otherwise. */
static int parse_line(const char *ls, const char *le, const char **ks, const char **ke,
                      const char **vs, const char **ve)
{
    const char *s = ls, *e = le, *eq;
    trim(&s, &e);
    if (s < e && *s == '[') {
        const char *close = memchr(s, ']', e - s);
        *ks = s + 1; *ke = close ? close : e;
        trim(ks, ke);
        return 1;
    }
    eq = memchr(s, '=', e - s);
    if (!eq) return 0;
    *ks = s; *ke = eq; trim(ks, ke);
    *vs = eq + 1; *ve = e; trim(vs, ve);
    return 2;
}

static const char *line_end(const char *p, const char *end)
{
    const char *nl = memchr(p, '\n', end - p);
    return nl ? nl : end;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *file)
{
    const char *vs = NULL, *ve = NULL, *p, *end;
    char *path = unix_path(file);
    Buf b;
    int in = 0, found = 0, n;
    if (size <= 0 || !ret) { free(path); return 0; }
    if (section && key && read_file(path, &b)) {
        for (p = b.data, end = b.data + b.len; p < end && !found; ) {
            const char *le = line_end(p, end), *ks, *ke, *s, *e;
            int kind = parse_line(p, le, &ks, &ke, &s, &e);
            if (kind == 1) in = same(ks, ke, section);
            else if (kind == 2 && in && same(ks, ke, key)) { vs = s; ve = e; found = 1; }
            p = le + 1;
        }
        if (found && ve - vs >= 2 && (*vs == '"' || *vs == '\'') && ve[-1] == *vs) { vs++; ve--; }
    } else b.data = NULL;
    if (!found) {
        vs = def ? def : ""; ve = vs + strlen(vs);
        while (ve > vs && ve[-1] == ' ') ve--;
    }
    n = (int)(ve - vs);
    if (n > size - 1) {
        n = size - 1;
        while (n > 0 && ((unsigned char)vs[n] & 0xC0) == 0x80) n--; /* whole UTF-8 characters */
    }
    memcpy(ret, vs, n);
    ret[n] = 0;
    free(b.data); free(path);
    return n;
}

long WritePrivateProfileString(const char *section, const char *key, const char *val,
                               const char *file)
{
    char *path = unix_path(file);
    Buf b;
    FILE *f;
    const char *p, *end, *nl = "\r\n";
    const char *sec_start = NULL, *key_ls = NULL, *key_le = NULL, *last = NULL;
    int in = 0;
    if (!section || !key || !val) { free(path); return 0; }
    read_file(path, &b);
    if (!b.data) { b.data = calloc(1, 1); }
    p = memchr(b.data, '\n', b.len);
    if (p) nl = (p > b.data && p[-1] == '\r') ? "\r\n" : "\n";
    for (p = b.data, end = b.data + b.len; p < end; ) {
        const char *le = line_end(p, end), *next = le < end ? le + 1 : end, *ks, *ke, *s, *e;
        int kind = parse_line(p, le, &ks, &ke, &s, &e);
        if (kind == 1) {
            if (in) break;                    /* end of the (first) matching section */
            if ((in = same(ks, ke, section))) { sec_start = p; last = next; }
        } else if (in) {
            if (kind == 2 && !key_ls && same(ks, ke, key)) { key_ls = p; key_le = next; }
            s = p; e = le; trim(&s, &e);
            if (s < e) last = next;           /* after the section's last non-blank line */
        }
        p = next;
    }
    f = fopen(path, "wb");
    if (!f) { free(b.data); free(path); return 0; }
    if (!sec_start) {                         /* new section at the end of the file */
        fwrite(b.data, 1, b.len, f);
        if (b.len && b.data[b.len - 1] != '\n') fputs(nl, f);
        fprintf(f, "[%s]%s%s=%s%s", section, nl, key, val, nl);
    } else if (key_ls) {                      /* replace the key's line */
        const char *ks = key_ls, *ke, *s, *e;
        fwrite(b.data, 1, key_ls - b.data, f);
        parse_line(key_ls, line_end(key_ls, b.data + b.len), &ks, &ke, &s, &e);
        fwrite(ks, 1, ke - ks, f);
        fprintf(f, "=%s%s", val, nl);
        fwrite(key_le, 1, b.data + b.len - key_le, f);
    } else {                                  /* new key after the section's last line */
        fwrite(b.data, 1, last - b.data, f);
        if (last[-1] != '\n') fputs(nl, f);
        fprintf(f, "%s=%s%s", key, val, nl);
        fwrite(last, 1, b.data + b.len - last, f);
    }
    fclose(f);
    free(b.data); free(path);
    return 1;
}

int AllocConsole(void)
{
    return 1; /* the process already has its terminal */
}
