/*
 * Stand-in for Windows' kernel32 profile functions (INI files), for Mono off Windows.
 * IniFiles.IniFile calls these four through DllImport("kernel32"); the build turns this file into
 * libkernel32.so beside IniFiles.dll. Each call opens the file by its path, as Windows does.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

typedef struct {
    char *buf;      /* whole file, NUL-terminated; NULL when the file is missing */
    long len;
    int found_section;
    long section_start; /* first line after the section's header */
    long insert_at; /* end of the section's last non-blank line */
    long key_start, key_end, value_start, value_end; /* key_start < 0: key not found */
} Scan;

/* '\' in a path works as '/' does, as on Windows. */
static char *fix_path(const char *path)
{
    char *p = strdup(path), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static void trim(const char *buf, long *start, long *end)
{
    while (*start < *end && isspace((unsigned char)buf[*start]))
        (*start)++;
    while (*end > *start && isspace((unsigned char)buf[*end - 1]))
        (*end)--;
}

static int same_name(const char *buf, long start, long end, const char *name)
{
    return (long)strlen(name) == end - start && strncasecmp(buf + start, name, end - start) == 0;
}

/* Gives the trimmed bounds of the line at *pos, and moves *pos to the next line. */
static void next_line(const Scan *s, long *pos, long *start, long *end)
{
    char *nl = memchr(s->buf + *pos, '\n', s->len - *pos);
    *start = *pos;
    *end = nl ? nl - s->buf : s->len;
    *pos = nl ? *end + 1 : s->len;
    trim(s->buf, start, end);
}

/* Splits a trimmed "key=value" line (not a comment) at its '=', trimming the key's end and the
   value's start; 0 for any other line. */
static int split(const char *buf, long start, long end, long *key_end, long *value_start)
{
    const char *eq = start < end && buf[start] != ';' ? memchr(buf + start, '=', end - start) : NULL;
    long key_start = start, value_end = end;
    if (!eq)
        return 0;
    *key_end = eq - buf;
    *value_start = *key_end + 1;
    trim(buf, &key_start, key_end);
    trim(buf, value_start, &value_end);
    return 1;
}

/* Reads the file and finds the first section named 'section' and, if 'key' is given, its key. */
static void scan(const char *path, const char *section, const char *key, Scan *s)
{
    char *fixed = fix_path(path);
    FILE *f = fopen(fixed, "rb");
    long pos = 0;
    int in_section = 0;

    free(fixed);
    memset(s, 0, sizeof(*s));
    s->key_start = -1;
    if (!f)
        return;
    fseek(f, 0, SEEK_END);
    s->len = ftell(f);
    fseek(f, 0, SEEK_SET);
    s->buf = malloc(s->len + 1);
    s->len = (long)fread(s->buf, 1, s->len, f);
    s->buf[s->len] = 0;
    fclose(f);

    while (pos < s->len) {
        long start, end, next, key_end, value_start;
        next_line(s, &pos, &start, &end);
        next = pos;
        if (start < end && s->buf[start] == '[') {
            long name_start = start + 1, name_end = end;
            if (in_section)
                break;
            if (s->buf[name_end - 1] == ']')
                name_end--;
            trim(s->buf, &name_start, &name_end);
            in_section = same_name(s->buf, name_start, name_end, section);
            if (in_section) {
                s->found_section = 1;
                s->section_start = s->insert_at = next;
            }
            continue;
        }
        if (!in_section || start == end)
            continue;
        s->insert_at = next;
        if (key && s->key_start < 0 && split(s->buf, start, end, &key_end, &value_start)
            && same_name(s->buf, start, key_end, key)) {
            s->key_start = start;
            s->key_end = s->value_end = end;
            s->value_start = value_start;
        }
    }
}

static long copy_out(char *out, long size, const char *text, long len)
{
    if (size <= 0)
        return 0;
    if (len > size - 1)
        len = size - 1;
    memcpy(out, text, len);
    out[len] = 0;
    return len;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *ret, int size, const char *path)
{
    Scan s;
    long len;
    scan(path, section, key, &s);
    if (s.key_start >= 0) {
        len = copy_out(ret, size, s.buf + s.value_start, s.value_end - s.value_start);
    } else {
        long start = 0, end = def ? (long)strlen(def) : 0;
        if (def)
            trim(def, &start, &end);
        len = copy_out(ret, size, def ? def + start : "", end - start);
    }
    free(s.buf);
    return (int)len;
}

int GetPrivateProfileInt(const char *section, const char *key, int def, const char *path)
{
    Scan s;
    int result = def;
    scan(path, section, key, &s);
    if (s.key_start >= 0) {
        char *value = strndup(s.buf + s.value_start, s.value_end - s.value_start), *end;
        long n = strtol(value, &end, 10);
        if (end != value)
            result = (int)n;
        free(value);
    }
    free(s.buf);
    return result;
}

/* Fills "key=value\0key=value\0\0" and returns the count without the final null. */
long GetPrivateProfileSection(const char *section, char *ret, unsigned int size, const char *path)
{
    Scan s;
    long pos, used = 0;
    if (size < 2)
        return 0;
    scan(path, section, NULL, &s);
    for (pos = s.section_start; s.found_section && pos < s.insert_at;) {
        long start, end, key_end, value_start, need;
        next_line(&s, &pos, &start, &end);
        if (!split(s.buf, start, end, &key_end, &value_start))
            continue;
        need = (key_end - start) + 1 + (end - value_start) + 1;
        if (used + need + 1 > (long)size) {
            /* too small: cut, as Windows does */
            ret[size - 2] = ret[size - 1] = 0;
            free(s.buf);
            return size - 2;
        }
        memcpy(ret + used, s.buf + start, key_end - start);
        used += key_end - start;
        ret[used++] = '=';
        memcpy(ret + used, s.buf + value_start, end - value_start);
        used += end - value_start;
        ret[used++] = 0;
    }
    ret[used] = 0;
    if (used == 0)
        ret[1] = 0;
    free(s.buf);
    return used;
}

/* Replaces the key's value in place, or appends the key at the end of its section, or the section at
   the end of the file; every other line stays as it was. */
long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    Scan s;
    const char *eol;
    char *fixed;
    FILE *f;
    long keep_from, cut_at;
    int need_eol;

    if (!section || !key || !value)
        return 0;
    scan(path, section, key, &s);
    eol = s.buf && strstr(s.buf, "\r\n") == NULL && strchr(s.buf, '\n') ? "\n" : "\r\n";
    if (s.key_start >= 0) {
        cut_at = s.key_start;
        keep_from = s.key_end;
    } else {
        cut_at = keep_from = s.found_section ? s.insert_at : s.len;
    }
    need_eol = s.key_start < 0 && cut_at > 0 && s.buf[cut_at - 1] != '\n';

    fixed = fix_path(path);
    f = fopen(fixed, "wb");
    free(fixed);
    if (!f) {
        free(s.buf);
        return 0;
    }
    fwrite(s.buf ? s.buf : "", 1, cut_at, f);
    if (need_eol)
        fputs(eol, f);
    if (s.key_start < 0 && !s.found_section)
        fprintf(f, "[%s]%s", section, eol);
    fprintf(f, "%s=%s", key, value);
    if (s.key_start < 0)
        fputs(eol, f);
    fwrite(s.buf ? s.buf + keep_from : "", 1, s.len - keep_from, f);
    fclose(f);
    free(s.buf);
    return 1;
}
