/*
 * Stand-in for the Windows shell's FindExecutable (shell32.dll), built into libshell32.so.
 * The file's extension gives a MIME type (/etc/mime.types), the MIME type its default desktop
 * entry (xdg-mime query default), and the entry's Exec program, found on PATH, is the result.
 * Returns 2 for a missing file, 31 when nothing is associated, 42 on success.
 */
#include <ctype.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

static int mime_for_extension(const char *ext, char *mime, size_t size)
{
    FILE *f = fopen("/etc/mime.types", "r");
    char line[1024];
    int found = 0;
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        char *save = NULL, *type, *tok;
        if (line[0] == '#')
            continue;
        type = strtok_r(line, " \t\r\n", &save);
        if (!type)
            continue;
        while ((tok = strtok_r(NULL, " \t\r\n", &save)) != NULL) {
            if (strcasecmp(tok, ext) == 0) {
                snprintf(mime, size, "%s", type);
                found = 1;
                break;
            }
        }
    }
    fclose(f);
    return found;
}

static int default_desktop_entry(const char *mime, char *entry, size_t size)
{
    char cmd[512];
    FILE *p;
    size_t n;
    snprintf(cmd, sizeof cmd, "xdg-mime query default '%s' 2>/dev/null", mime);
    p = popen(cmd, "r");
    if (!p)
        return 0;
    if (!fgets(entry, (int)size, p))
        entry[0] = 0;
    pclose(p);
    n = strlen(entry);
    while (n > 0 && isspace((unsigned char)entry[n - 1]))
        entry[--n] = 0;
    return n > 0;
}

/* Looks for the desktop file in the XDG data folders and copies its Exec program. */
static int exec_of_entry(const char *entry, char *program, size_t size)
{
    const char *home = getenv("HOME");
    const char *data_home = getenv("XDG_DATA_HOME");
    const char *data_dirs = getenv("XDG_DATA_DIRS");
    char dirs[4096], path[PATH_MAX], line[2048];
    char *save = NULL, *dir;
    if (data_home && *data_home)
        snprintf(dirs, sizeof dirs, "%s:%s", data_home, data_dirs && *data_dirs ? data_dirs : "/usr/local/share:/usr/share");
    else
        snprintf(dirs, sizeof dirs, "%s/.local/share:%s", home ? home : "", data_dirs && *data_dirs ? data_dirs : "/usr/local/share:/usr/share");
    for (dir = strtok_r(dirs, ":", &save); dir; dir = strtok_r(NULL, ":", &save)) {
        FILE *f;
        snprintf(path, sizeof path, "%s/applications/%s", dir, entry);
        f = fopen(path, "r");
        if (!f)
            continue;
        while (fgets(line, sizeof line, f)) {
            if (strncmp(line, "Exec=", 5) == 0) {
                char *save2 = NULL, *prog = strtok_r(line + 5, " \t\r\n", &save2);
                fclose(f);
                if (!prog)
                    return 0;
                snprintf(program, size, "%s", prog);
                return 1;
            }
        }
        fclose(f);
    }
    return 0;
}

static int find_on_path(const char *program, char *result, size_t size)
{
    const char *env = getenv("PATH");
    char paths[4096], candidate[PATH_MAX];
    char *save = NULL, *dir;
    if (strchr(program, '/'))
        return access(program, X_OK) == 0 && realpath(program, result) != NULL;
    snprintf(paths, sizeof paths, "%s", env ? env : "/usr/bin:/bin");
    for (dir = strtok_r(paths, ":", &save); dir; dir = strtok_r(NULL, ":", &save)) {
        snprintf(candidate, sizeof candidate, "%s/%s", dir, program);
        if (access(candidate, X_OK) == 0) {
            snprintf(result, size, "%s", candidate);
            return 1;
        }
    }
    return 0;
}

long FindExecutable(const char *lpFile, const char *directory, char *result)
{
    char file[PATH_MAX], mime[256], entry[512], program[1024], found[PATH_MAX];
    const char *dot, *slash;
    char *c;
    (void)directory;
    result[0] = 0;
    if (!lpFile)
        return 2;
    /* Windows callers join paths with backslashes. */
    snprintf(file, sizeof file, "%s", lpFile);
    for (c = file; *c; c++)
        if (*c == '\\')
            *c = '/';
    if (access(file, F_OK) != 0)
        return 2;
    dot = strrchr(file, '.');
    slash = strrchr(file, '/');
    if (!dot || (slash && dot < slash))
        return 31;
    if (!mime_for_extension(dot + 1, mime, sizeof mime)
        || !default_desktop_entry(mime, entry, sizeof entry)
        || !exec_of_entry(entry, program, sizeof program)
        || !find_on_path(program, found, sizeof found))
        return 31;
    snprintf(result, 1024, "%s", found);
    return 42;
}
