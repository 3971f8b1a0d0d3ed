/* Stand-in for the few user32.dll functions 001 calls (MauiProgram, TillScreen): FindWindow,
 * ShowWindow, SetForegroundWindow and MessageBoxW. This desktop has no Windows windows, so a
 * window is never found (the second copy of a role then just gives way), and a message box is
 * printed to standard error with its title, where whoever started the copy reads it. Strings
 * come as UTF-16, as the app declares them (CharSet.Unicode). The host's build compiles this into
 * libuser32.so beside the host and points the app's user32.dll imports at it. */
#include <stdint.h>
#include <stdio.h>

/* Writes a UTF-16 string as UTF-8; a lone surrogate is written as U+FFFD. */
static void put_utf16(FILE *out, const uint16_t *s)
{
    if (s == NULL) {
        fputs("(null)", out);
        return;
    }
    while (*s != 0) {
        uint32_t c = *s++;
        if (c >= 0xD800 && c <= 0xDBFF && *s >= 0xDC00 && *s <= 0xDFFF) {
            c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
        } else if (c >= 0xD800 && c <= 0xDFFF) {
            c = 0xFFFD;
        }
        if (c < 0x80) {
            fputc((int)c, out);
        } else if (c < 0x800) {
            fputc(0xC0 | (c >> 6), out);
            fputc(0x80 | (c & 0x3F), out);
        } else if (c < 0x10000) {
            fputc(0xE0 | (c >> 12), out);
            fputc(0x80 | ((c >> 6) & 0x3F), out);
            fputc(0x80 | (c & 0x3F), out);
        } else {
            fputc(0xF0 | (c >> 18), out);
            fputc(0x80 | ((c >> 12) & 0x3F), out);
            fputc(0x80 | ((c >> 6) & 0x3F), out);
            fputc(0x80 | (c & 0x3F), out);
        }
    }
}

void *FindWindowW(const uint16_t *class_name, const uint16_t *window_name)
{
    (void)class_name;
    fputs("user32 stand-in: FindWindow \"", stderr);
    put_utf16(stderr, window_name);
    fputs("\": there are no windows to find here\n", stderr);
    fflush(stderr);
    return NULL;
}

/* The app's import names the function without its W (the runtime adds it only on Windows). */
void *FindWindow(const uint16_t *class_name, const uint16_t *window_name)
{
    return FindWindowW(class_name, window_name);
}

int ShowWindow(void *window, int command)
{
    (void)window;
    (void)command;
    return 0;
}

int SetForegroundWindow(void *window)
{
    (void)window;
    return 0;
}

/* Prints "[caption] text" and answers as if OK was pressed (IDOK). */
int MessageBoxW(void *owner, const uint16_t *text, const uint16_t *caption, unsigned int type)
{
    (void)owner;
    (void)type;
    fputc('[', stderr);
    put_utf16(stderr, caption);
    fputs("] ", stderr);
    put_utf16(stderr, text);
    fputc('\n', stderr);
    fflush(stderr);
    return 1;
}
