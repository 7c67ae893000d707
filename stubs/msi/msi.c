/*
 * Stand-in for Windows Installer (msi.dll), which does not exist on Linux. It exports only the
 * functions that 002 (through the DTF Session) and 007 (GenericUninstaller) call, as libmsi.so
 * next to their assemblies. Session properties are kept per handle in memory. Installed products
 * are lines of the plain text file named by the environment variable MSI_PRODUCTS_FILE:
 * "<product code> <product name>". Removing a product (state Absent) deletes its line.
 * Strings are UTF-16LE, as Mono passes them for CharSet.Unicode.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar;

#define ERROR_SUCCESS 0
#define ERROR_MORE_DATA 234
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_PARAMETER 87
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_UNKNOWN_PROPERTY 1608
#define INSTALLSTATE_ABSENT 2

static void to_utf8(const wchar *s, char *out, size_t size) {
    size_t o = 0;
    for (; s && *s && o + 4 < size; s++) {
        unsigned c = *s;
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | (c >> 6); out[o++] = 0x80 | (c & 0x3F); }
        else { out[o++] = 0xE0 | (c >> 12); out[o++] = 0x80 | ((c >> 6) & 0x3F); out[o++] = 0x80 | (c & 0x3F); }
    }
    out[o] = 0;
}

/* Copies a UTF-8 text into a caller buffer of *pcch UTF-16 units, with the MSI length rules:
 * too small a buffer gives ERROR_MORE_DATA and the length needed. */
static unsigned copy_out(const char *text, wchar *buf, uint32_t *pcch) {
    const unsigned char *s = (const unsigned char *)text;
    uint32_t n = 0;
    if (!pcch) return ERROR_INVALID_PARAMETER;
    while (*s) {
        unsigned c = *s++;
        if (c >= 0xE0) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s += 1; }
        if (buf && n + 1 < *pcch) buf[n] = (wchar)c;
        n++;
    }
    if (!buf || *pcch <= n) { *pcch = n; return buf ? ERROR_MORE_DATA : ERROR_SUCCESS; }
    buf[n] = 0;
    *pcch = n;
    return ERROR_SUCCESS;
}

/* ---- installed products ---- */

static char *product_line(unsigned index, const char *code, char *line, size_t size) {
    const char *path = getenv("MSI_PRODUCTS_FILE");
    FILE *f = path ? fopen(path, "r") : NULL;
    unsigned i = 0;
    char *found = NULL;
    if (!f) return NULL;
    while (fgets(line, (int)size, f)) {
        line[strcspn(line, "\r\n")] = 0;
        if (!line[0]) continue;
        if (code ? strncasecmp(line, code, strlen(code)) == 0 && line[strlen(code)] == ' ' : i++ == index) {
            found = line;
            break;
        }
    }
    fclose(f);
    return found;
}

unsigned MsiEnumProductsW(uint32_t index, wchar *buf) {
    char line[1024];
    if (!product_line(index, NULL, line, sizeof line)) return ERROR_NO_MORE_ITEMS;
    line[strcspn(line, " ")] = 0;
    uint32_t cch = 39;
    return copy_out(line, buf, &cch);
}

unsigned MsiGetProductInfoW(const wchar *product, const wchar *property, wchar *buf, uint32_t *pcch) {
    char code[128], prop[128], line[1024];
    to_utf8(product, code, sizeof code);
    to_utf8(property, prop, sizeof prop);
    if (!product_line(0, code, line, sizeof line)) return ERROR_UNKNOWN_PRODUCT;
    if (strcmp(prop, "ProductName") != 0) return ERROR_UNKNOWN_PROPERTY;
    return copy_out(line + strlen(code) + 1, buf, pcch);
}

/* Removes the product's line from the products file. */
static int remove_product(const char *code) {
    const char *path = getenv("MSI_PRODUCTS_FILE");
    char line[1024], rest[65536] = "";
    int found = 0;
    FILE *f = path ? fopen(path, "r") : NULL;
    if (!f) return 0;
    while (fgets(line, sizeof line, f)) {
        size_t n = strlen(code);
        if (strncasecmp(line, code, n) == 0 && line[n] == ' ') found = 1;
        else if (strlen(rest) + strlen(line) < sizeof rest) strcat(rest, line);
    }
    fclose(f);
    if (found && (f = fopen(path, "w"))) { fputs(rest, f); fclose(f); }
    return found;
}

unsigned MsiConfigureProductW(const wchar *product, int level, int state) {
    char code[128], line[1024];
    (void)level;
    to_utf8(product, code, sizeof code);
    if (!product_line(0, code, line, sizeof line)) return ERROR_UNKNOWN_PRODUCT;
    if (state == INSTALLSTATE_ABSENT) remove_product(code);
    return ERROR_SUCCESS;
}

/* ---- session properties, per handle ---- */

struct property { int handle; char *name; char *value; struct property *next; };
static struct property *properties;

static struct property *find_property(int handle, const char *name) {
    struct property *p;
    for (p = properties; p; p = p->next)
        if (p->handle == handle && strcmp(p->name, name) == 0) return p;
    return NULL;
}

int MsiGetMode(int handle, unsigned mode) { (void)handle; (void)mode; return 0; }

unsigned MsiSetPropertyW(int handle, const wchar *name, const wchar *value) {
    char n[256], v[4096];
    struct property *p;
    if (!name) return ERROR_INVALID_PARAMETER;
    to_utf8(name, n, sizeof n);
    to_utf8(value, v, sizeof v);
    if (!(p = find_property(handle, n))) {
        p = calloc(1, sizeof *p);
        p->handle = handle;
        p->name = strdup(n);
        p->next = properties;
        properties = p;
    }
    free(p->value);
    p->value = strdup(v);
    return ERROR_SUCCESS;
}

unsigned MsiGetPropertyW(int handle, const wchar *name, wchar *buf, uint32_t *pcch) {
    char n[256];
    struct property *p;
    to_utf8(name, n, sizeof n);
    p = find_property(handle, n);
    return copy_out(p ? p->value : "", buf, pcch);
}

unsigned MsiCloseHandle(int handle) {
    struct property **pp = &properties, *p;
    while ((p = *pp)) {
        if (p->handle == handle) { *pp = p->next; free(p->name); free(p->value); free(p); }
        else pp = &p->next;
    }
    return ERROR_SUCCESS;
}

int MsiGetLastErrorRecord(void) { return 0; }
