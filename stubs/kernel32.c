/* Stand-in for Windows' kernel32: the two INI functions that IniHelp calls through
   [DllImport("kernel32")], built as libkernel32.so for Mono on Linux. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char Path[4096], Value[4096];

static char *Trim(char *s)
{
    char *e = s + strlen(s);
    while (isspace((unsigned char)*s))
        s++;
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* The INI file at path as a string, empty when it is missing; Path gets path with '\' read as a
   folder separator, as on Windows. */
static char *Load(const char *path)
{
    char *c, *text;
    long n = 0;
    FILE *f;
    snprintf(Path, sizeof Path, "%s", path);
    for (c = Path; (c = strchr(c, '\\'));)
        *c = '/';
    if ((f = fopen(Path, "rb")) && !fseek(f, 0, SEEK_END))
        n = ftell(f), rewind(f);
    text = calloc(n + 1, 1);
    if (f)
        fread(text, 1, n, f), fclose(f);
    return text;
}

/* Finds key under [section] (names match without regard to case): its line runs from *keyLine to
   *keyEnd, its value goes to Value; *sectionEnd is where the section's last entry ends, NULL when
   there is no such section. */
static void Find(const char *text, const char *section, const char *key, const char **keyLine,
                 const char **keyEnd, const char **sectionEnd)
{
    const char *line, *next;
    char copy[4096], *t, *eq;
    int inSection = 0;
    *keyLine = *keyEnd = *sectionEnd = NULL;
    for (line = text; *line; line = next)
    {
        next = strchr(line, '\n');
        next = next ? next + 1 : line + strlen(line);
        snprintf(copy, sizeof copy, "%.*s", (int)(next - line), line);
        t = Trim(copy);
        if (*t == '[')
        {
            t[strcspn(t, "]")] = 0;
            inSection = !*sectionEnd && !strcasecmp(Trim(t + 1), section);
        }
        if (!inSection || !*t)
            continue;
        *sectionEnd = next;
        if (*t == '[' || !(eq = strchr(t, '=')) || *keyLine)
            continue;
        *eq = 0;
        if (!strcasecmp(Trim(t), key))
            *keyLine = line, *keyEnd = next, strcpy(Value, Trim(eq + 1));
    }
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buffer, int size,
                            const char *path)
{
    char *text = Load(path);
    const char *keyLine, *keyEnd, *sectionEnd;
    Find(text, section, key, &keyLine, &keyEnd, &sectionEnd);
    snprintf(buffer, size, "%s", keyLine ? Value : def);
    free(text);
    return (int)strlen(buffer);
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char *text = Load(path);
    const char *keyLine, *keyEnd, *sectionEnd, *at;
    FILE *f = fopen(Path, "wb");
    Find(text, section, key, &keyLine, &keyEnd, &sectionEnd);
    at = keyLine ? keyLine : sectionEnd ? sectionEnd : text + strlen(text);
    if (!f)
    {
        free(text);
        return 0;
    }
    fwrite(text, 1, at - text, f);
    if (at > text && at[-1] != '\n')
        fputc('\n', f);
    if (!sectionEnd)
        fprintf(f, "[%s]\n", section);
    fprintf(f, "%s=%s\n", key, value);
    fputs(keyLine ? keyEnd : at, f);
    fclose(f);
    free(text);
    return 1;
}
