/*
 * Plain stand-in for kernel32's MoveFileEx, which Linux does not have. Mono reaches it through the
 * dllmap in Installer.Core.dll.config (kernel32.dll -> libkernel32.so). Strings arrive as UTF-16,
 * as the DllImport's CharSet.Unicode asks.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define MOVEFILE_DELAY_UNTIL_REBOOT 0x4

/* UTF-16 to UTF-8, for the characters of the Basic Multilingual Plane. */
static char *narrow(const uint16_t *text)
{
    size_t length = 0, i = 0, j = 0;
    while (text[length]) length++;
    char *result = malloc(length * 3 + 1);
    for (; i < length; i++) {
        uint16_t c = text[i];
        if (c < 0x80) {
            result[j++] = (char)c;
        } else if (c < 0x800) {
            result[j++] = (char)(0xC0 | (c >> 6));
            result[j++] = (char)(0x80 | (c & 0x3F));
        } else {
            result[j++] = (char)(0xE0 | (c >> 12));
            result[j++] = (char)(0x80 | ((c >> 6) & 0x3F));
            result[j++] = (char)(0x80 | (c & 0x3F));
        }
    }
    result[j] = 0;
    return result;
}

/*
 * With MOVEFILE_DELAY_UNTIL_REBOOT Windows only records the request for the next start; there is
 * no such start here, so the request is accepted and nothing moves. Otherwise the file is renamed,
 * or removed when no new name is given.
 */
int MoveFileEx(const uint16_t *existing_name, const uint16_t *new_name, int flags)
{
    if (existing_name == NULL) return 0;
    if (flags & MOVEFILE_DELAY_UNTIL_REBOOT) return 1;

    char *from = narrow(existing_name);
    int ok;
    if (new_name == NULL) {
        ok = remove(from) == 0;
    } else {
        char *to = narrow(new_name);
        ok = rename(from, to) == 0;
        free(to);
    }
    free(from);
    return ok;
}
