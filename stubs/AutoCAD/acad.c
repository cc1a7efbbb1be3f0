/* Stand-in for AutoCAD's acad.exe exports that the plug-ins call through P/Invoke
 * (mapped to libacad.exe.so by <plug-in>.dll.config): acedMenuCmd, acedGetEnv, acedSetEnv.
 * Environment variables live in the process environment. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define RTNORM 5100
#define RTERROR (-5001)

/* Called with a UTF-16 string (CharSet.Unicode, releases 17 and 18): prints the menu command. */
int acedMenuCmd(const uint16_t *cmd)
{
    if (cmd == NULL || cmd[0] == 0)
        return RTERROR;
    printf("Menu command: ");
    for (; *cmd; cmd++)
        putchar(*cmd < 128 ? (int)*cmd : '?');
    printf("\n");
    fflush(stdout);
    return RTNORM;
}

/* Copies the variable's value into value, the caller's buffer, which has room for it. */
int acedGetEnv(const char *name, char *value)
{
    const char *v = name ? getenv(name) : NULL;
    if (v == NULL)
        return RTERROR;
    strcpy(value, v);
    return RTNORM;
}

int acedSetEnv(const char *name, const char *value)
{
    if (name == NULL || value == NULL || setenv(name, value, 1) != 0)
        return RTERROR;
    return RTNORM;
}
