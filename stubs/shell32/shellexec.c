/*
 * Stand-in for the Windows shell's ShellExecute, the path Process.Start(file or URL) takes.
 * Debian's Mono 6.8 finds xdg-open but never runs it (its fallback returns early), so this
 * library, preloaded (LD_PRELOAD) into Mono, lets Mono's first attempt "find" a URL or a
 * document and turns that attempt's exec into `xdg-open <URL or file>`. Other programs that
 * inherit LD_PRELOAD are left alone.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static int in_mono(void)
{
    return strncmp(program_invocation_short_name, "mono", 4) == 0;
}

/* "<dir>/http://host/x" gives "http://host/x". */
static const char *url_in(const char *p)
{
    const char *s = strstr(p, "://");
    if (!s || !in_mono())
        return NULL;
    while (s > p && s[-1] != '/')
        s--;
    return s;
}

/* An existing regular file with no execute bit, i.e. a document. */
static int is_document(const char *p)
{
    static int (*real_stat)(const char *, struct stat *);
    struct stat b;
    if (!real_stat)
        real_stat = dlsym(RTLD_NEXT, "stat");
    return in_mono() && p[0] == '/' && real_stat(p, &b) == 0 && S_ISREG(b.st_mode) && !(b.st_mode & 0111);
}

int access(const char *p, int mode)
{
    static int (*real_access)(const char *, int);
    int r;
    if (!real_access)
        real_access = dlsym(RTLD_NEXT, "access");
    r = real_access(p, mode);
    if (r != 0 && (url_in(p) || (mode == X_OK && is_document(p)))) {
        errno = 0;
        return 0;
    }
    return r;
}

int stat(const char *p, struct stat *b)
{
    static int (*real_stat)(const char *, struct stat *);
    int r;
    if (!real_stat)
        real_stat = dlsym(RTLD_NEXT, "stat");
    r = real_stat(p, b);
    if (r != 0 && url_in(p)) {
        memset(b, 0, sizeof *b);
        b->st_mode = S_IFREG | 0755;
        errno = 0;
        return 0;
    }
    return r;
}

int execve(const char *p, char *const argv[], char *const envp[])
{
    static int (*real_execve)(const char *, char *const[], char *const[]);
    const char *target = url_in(p);
    if (!real_execve)
        real_execve = dlsym(RTLD_NEXT, "execve");
    if (!target && is_document(p))
        target = p;
    if (target) {
        int n = 0, k = 0, i;
        char **env;
        char *args[3];
        while (envp[n])
            n++;
        env = calloc(n + 1, sizeof *env);
        for (i = 0; i < n; i++)
            if (strncmp(envp[i], "LD_PRELOAD=", 11) != 0)
                env[k++] = envp[i];
        args[0] = "xdg-open";
        args[1] = (char *)target;
        args[2] = NULL;
        return real_execve("/usr/bin/xdg-open", args, env);
    }
    return real_execve(p, argv, envp);
}
