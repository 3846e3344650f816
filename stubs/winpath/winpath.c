/* Stand-in for Windows path handling (not part of the product).
 * Loaded with LD_PRELOAD under Mono, it lets the programs' hard-coded Windows paths
 * (D:\MLData\..., D:\obvoTix\Logs\...) reach this machine's files: every path handed to
 * the C library has its backslashes turned into slashes, and a drive letter "D:" is looked
 * up as the folder "D:" under $WINDRIVES (any case) (default: the working folder); "x\\.." is resolved by name.
 * Mono 6.8's MONO_IOMAP maps only some calls, so this takes its place. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <dirent.h>
#include <unistd.h>

static __thread char buf[2][4096];

static int is_drive(const char *p)
{
    return (p[0] | 32) >= 'a' && (p[0] | 32) <= 'z' && p[1] == ':' && (p[2] == '\\' || p[2] == '/');
}

static const char *map(const char *p, int slot)
{
    if (!p) return p;
    const char *root = getenv("WINDRIVES");
    const char *drive = is_drive(p) ? p : NULL;
    /* Mono makes "D:\x" absolute by putting the working folder before it. */
    char cwd[4096];
    size_t len;
    if (!drive && getcwd(cwd, sizeof cwd) && strncmp(p, cwd, len = strlen(cwd)) == 0 && p[len] == '/' && is_drive(p + len + 1))
        drive = p + len + 1;
    if (!drive && !strchr(p, '\\')) return p;
    char *out = buf[slot];
    size_t n = 0;
    if (drive && root && *root) n = (size_t)snprintf(out, sizeof buf[0], "%s/", root), p = drive;
    for (; *p && n < sizeof buf[0] - 1; p++) out[n++] = (*p == '\\') ? '/' : *p;
    out[n] = 0;
    /* Drive letters are case-insensitive on Windows: "d:\x" is the folder "D:". */
    if (drive && root && *root) out[strlen(root) + 1] &= ~32;
    /* Windows resolves "folder\.." by name, even when folder is a file or missing. */
    for (char *dots; (dots = strstr(out, "/..")) && (dots[3] == '/' || dots[3] == 0);) {
        char *start = dots;
        while (start > out && start[-1] != '/') start--;
        if (start == out || start == dots) break;
        memmove(start - 1, dots + 3, strlen(dots + 3) + 1);
    }
    return out;
}

#define REAL(name) static __typeof__(name) *real; if (!real) real = dlsym(RTLD_NEXT, #name)
#define WRAP1(ret, name, T1)                     ret name(const char *a, T1 b) { REAL(name); return real(map(a, 0), b); }
#define WRAP0(ret, name)                         ret name(const char *a) { REAL(name); return real(map(a, 0)); }
#define WRAPPATH2(ret, name)                     ret name(const char *a, const char *b) { REAL(name); return real(map(a, 0), map(b, 1)); }

WRAP0(int, unlink)
WRAP0(int, rmdir)
WRAP0(int, chdir)
WRAP0(DIR *, opendir)
WRAP1(int, access, int)
WRAP1(int, chmod, mode_t)
WRAP1(int, stat, struct stat *)
WRAP1(int, lstat, struct stat *)
WRAP1(int, stat64, struct stat64 *)
WRAP1(int, lstat64, struct stat64 *)
WRAP1(int, creat, mode_t)
WRAP1(int, truncate, off_t)
WRAP1(FILE *, fopen, const char *)
WRAP1(FILE *, fopen64, const char *)
WRAP1(char *, realpath, char *)
WRAPPATH2(int, rename)
WRAPPATH2(int, link)
WRAPPATH2(int, symlink)

/* Windows creates a mapped folder in one step (Directory.CreateDirectory walks the path by '/'),
 * so the missing leading folders are made too. */
int mkdir(const char *a, mode_t m)
{
    REAL(mkdir);
    const char *p = map(a, 0);
    if (p != a)
        for (char *s = strchr((char *)p + 1, '/'); s; s = strchr(s + 1, '/')) { *s = 0; real(p, m); *s = '/'; }
    return real(p, m);
}
ssize_t readlink(const char *a, char *b, size_t c) { REAL(readlink); return real(map(a, 0), b, c); }
int utimensat(int d, const char *a, const struct timespec t[2], int f) { REAL(utimensat); return real(d, map(a, 0), t, f); }
int fstatat(int d, const char *a, struct stat *s, int f) { REAL(fstatat); return real(d, map(a, 0), s, f); }
int fstatat64(int d, const char *a, struct stat64 *s, int f) { REAL(fstatat64); return real(d, map(a, 0), s, f); }
int unlinkat(int d, const char *a, int f) { REAL(unlinkat); return real(d, map(a, 0), f); }
int mkdirat(int d, const char *a, mode_t m) { REAL(mkdirat); return real(d, map(a, 0), m); }
int renameat(int d1, const char *a, int d2, const char *b) { REAL(renameat); return real(d1, map(a, 0), d2, map(b, 1)); }
int faccessat(int d, const char *a, int m, int f) { REAL(faccessat); return real(d, map(a, 0), m, f); }
int execve(const char *a, char *const v[], char *const e[]) { REAL(execve); return real(map(a, 0), v, e); }
int execv(const char *a, char *const v[]) { REAL(execv); return real(map(a, 0), v); }

#define WRAPOPEN(name) int name(const char *a, int f, ...) { REAL(name); mode_t m = 0; \
    if (f & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, f); m = va_arg(ap, mode_t); va_end(ap); } \
    return real(map(a, 0), f, m); }
#define WRAPOPENAT(name) int name(int d, const char *a, int f, ...) { REAL(name); mode_t m = 0; \
    if (f & (O_CREAT | O_TMPFILE)) { va_list ap; va_start(ap, f); m = va_arg(ap, mode_t); va_end(ap); } \
    return real(d, map(a, 0), f, m); }
WRAPOPEN(open)
WRAPOPEN(open64)
WRAPOPENAT(openat)
WRAPOPENAT(openat64)
