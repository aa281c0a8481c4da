/*
 * Stand-in for ModiOcr.dll, the vendor's OCR engine that src/ModiOcr.cs wraps. It hands recognition
 * to Tesseract: x64\tesseract50.dll and x64\leptonica-1.82.0.dll (NuGet's Tesseract package) are
 * loaded at run time from beside this DLL, with the language data in tessdata\ beside it (Debian's
 * tesseract-ocr-* packages). Where they, or a language's data, can't be loaded, or the image can't be
 * read, the page is empty, as on a machine without the engine. The ID-form calls don't locate the
 * template on the image: each field's Rect (fractions of the image's size) is read where it stands.
 */
#include <windows.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define RIL_WORD 3

typedef struct { wchar_t *text; int left, top, right, bottom; } Word;
typedef struct { void *api; char lang[32]; wchar_t *text; Word *words; int count; } Modi;

static HINSTANCE self;
static BOOL loaded;
static wchar_t formImage[MAX_PATH];

static void *(*TessBaseAPICreate)(void);
static int (*TessBaseAPIInit3)(void *, const char *, const char *);
static void (*TessBaseAPISetImage2)(void *, void *);
static void (*TessBaseAPISetRectangle)(void *, int, int, int, int);
static char *(*TessBaseAPIGetUTF8Text)(void *);
static void *(*TessBaseAPIGetIterator)(void *);
static char *(*TessResultIteratorGetUTF8Text)(void *, int);
static void *(*TessResultIteratorGetPageIterator)(void *);
static BOOL (*TessPageIteratorBoundingBox)(void *, int, int *, int *, int *, int *);
static BOOL (*TessResultIteratorNext)(void *, int);
static void (*TessResultIteratorDelete)(void *);
static void (*TessDeleteText)(char *);
static void (*TessBaseAPIDelete)(void *);
static void *(*pixReadMem)(const unsigned char *, size_t);
static int (*pixGetWidth)(void *);
static int (*pixGetHeight)(void *);
static void (*pixDestroy)(void **);

static const struct { const wchar_t *name; const char *code; } languages[] = {
    { L"english", "eng" }, { L"chinese_t", "chi_tra" }, { L"chinese_s", "chi_sim" }, { L"czech", "ces" },
    { L"danish", "dan" }, { L"dutch", "nld" }, { L"finnish", "fin" }, { L"french", "fra" },
    { L"german", "deu" }, { L"greek", "ell" }, { L"hungarian", "hun" }, { L"italian", "ita" },
    { L"japanese", "jpn" }, { L"korean", "kor" }, { L"norwegian", "nor" }, { L"polish", "pol" },
    { L"portuguese", "por" }, { L"russian", "rus" }, { L"spanish", "spa" }, { L"swedish", "swe" },
    { L"turkish", "tur" },
};

BOOL WINAPI DllMain(HINSTANCE instance, DWORD reason, LPVOID reserved)
{
    if (reason == DLL_PROCESS_ATTACH)
        self = instance;
    return TRUE;
}

static wchar_t *besideSelf(const wchar_t *name, wchar_t *path, DWORD size)
{
    DWORD n = GetModuleFileNameW(self, path, size);
    while (n > 0 && path[n - 1] != L'\\')
        n--;
    lstrcpynW(path + n, name, size - n);
    return path;
}

#define LOAD(module, f) ((f = (__typeof__(f))GetProcAddress(module, #f)) != NULL)

static BOOL loadTesseract(void)
{
    wchar_t path[MAX_PATH];
    HMODULE tess = LoadLibraryExW(besideSelf(L"x64\\tesseract50.dll", path, MAX_PATH), NULL, LOAD_WITH_ALTERED_SEARCH_PATH);
    HMODULE lept = LoadLibraryExW(besideSelf(L"x64\\leptonica-1.82.0.dll", path, MAX_PATH), NULL, LOAD_WITH_ALTERED_SEARCH_PATH);
    return tess && lept && LOAD(tess, TessBaseAPICreate) && LOAD(tess, TessBaseAPIInit3) && LOAD(tess, TessBaseAPISetImage2)
        && LOAD(tess, TessBaseAPISetRectangle) && LOAD(tess, TessBaseAPIGetUTF8Text) && LOAD(tess, TessBaseAPIGetIterator)
        && LOAD(tess, TessResultIteratorGetUTF8Text) && LOAD(tess, TessResultIteratorGetPageIterator)
        && LOAD(tess, TessPageIteratorBoundingBox) && LOAD(tess, TessResultIteratorNext) && LOAD(tess, TessResultIteratorDelete)
        && LOAD(tess, TessDeleteText) && LOAD(tess, TessBaseAPIDelete) && LOAD(lept, pixReadMem) && LOAD(lept, pixGetWidth)
        && LOAD(lept, pixGetHeight) && LOAD(lept, pixDestroy);
}

/* The engine of m, started with the language (Tesseract's codes) unless it already has it; NULL where it can't be. */
static void *engine(Modi *m, const char *lang)
{
    wchar_t path[MAX_PATH];
    char tessdata[MAX_PATH * 2];
    if (!loaded && !(loaded = loadTesseract()))
        return NULL;
    if (m->api && strcmp(m->lang, lang) == 0)
        return m->api;
    if (!m->api)
        m->api = TessBaseAPICreate();
    WideCharToMultiByte(CP_ACP, 0, besideSelf(L"tessdata", path, MAX_PATH), -1, tessdata, sizeof tessdata, NULL, NULL);
    m->lang[0] = '\0';
    if (TessBaseAPIInit3(m->api, tessdata, lang) != 0)
        return NULL;
    lstrcpynA(m->lang, lang, sizeof m->lang);
    return m->api;
}

typedef struct { char *data; size_t length; } Buffer;

static void append(Buffer *b, const char *data, size_t length)
{
    b->data = realloc(b->data, b->length + length);
    memcpy(b->data + b->length, data, length);
    b->length += length;
}

/* The whole file, read with _wfopen so that a path may hold any character. */
static BOOL readFile(const wchar_t *file, Buffer *b)
{
    char chunk[4096];
    size_t n;
    FILE *f = _wfopen(file, L"rb");
    if (!f)
        return FALSE;
    while ((n = fread(chunk, 1, sizeof chunk, f)) > 0)
        append(b, chunk, n);
    fclose(f);
    return TRUE;
}

/* The image's bytes are decoded by leptonica; NULL where they can't be read or decoded. */
static void *readImage(const wchar_t *file)
{
    Buffer b = { 0 };
    void *pix = readFile(file, &b) && b.length > 0 ? pixReadMem((unsigned char *)b.data, b.length) : NULL;
    free(b.data);
    return pix;
}

static wchar_t *widen(const char *utf8)
{
    int n = MultiByteToWideChar(CP_UTF8, 0, utf8, -1, NULL, 0);
    wchar_t *text = malloc(n * sizeof(wchar_t));
    MultiByteToWideChar(CP_UTF8, 0, utf8, -1, text, n);
    return text;
}

static void clear(Modi *m)
{
    int i;
    for (i = 0; i < m->count; i++)
        free(m->words[i].text);
    free(m->words);
    free(m->text);
    m->words = NULL;
    m->text = NULL;
    m->count = 0;
}

__declspec(dllexport) void *createModi(void) { return calloc(1, sizeof(Modi)); }

__declspec(dllexport) void releaseModi(Modi *m)
{
    clear(m);
    if (m->api)
        TessBaseAPIDelete(m->api);
    free(m);
}

__declspec(dllexport) void modiOcrEx(Modi *m, const wchar_t *file, const wchar_t *lang)
{
    const char *code = "eng";
    void *api, *pix, *it;
    char *utf8;
    size_t i, n;
    clear(m);
    for (i = 0; i < sizeof languages / sizeof languages[0]; i++)
        if (wcscmp(languages[i].name, lang) == 0)
            code = languages[i].code;
    if (!(api = engine(m, code)) || !(pix = readImage(file)))
        return;
    TessBaseAPISetImage2(api, pix);
    if ((utf8 = TessBaseAPIGetUTF8Text(api)) != NULL) {
        m->text = widen(utf8);
        for (n = wcslen(m->text); n > 0 && wcschr(L" \t\r\n\f", m->text[n - 1]); n--)
            m->text[n - 1] = L'\0';
        TessDeleteText(utf8);
    }
    if ((it = TessBaseAPIGetIterator(api)) != NULL) {
        do {
            Word w;
            if (!(utf8 = TessResultIteratorGetUTF8Text(it, RIL_WORD)))
                continue;
            if (TessPageIteratorBoundingBox(TessResultIteratorGetPageIterator(it), RIL_WORD, &w.left, &w.top, &w.right, &w.bottom)) {
                w.text = widen(utf8);
                m->words = realloc(m->words, (m->count + 1) * sizeof(Word));
                m->words[m->count++] = w;
            }
            TessDeleteText(utf8);
        } while (TessResultIteratorNext(it, RIL_WORD));
        TessResultIteratorDelete(it);
    }
    pixDestroy(&pix);
}

__declspec(dllexport) int modiFullLength(Modi *m) { return m->text ? (int)wcslen(m->text) : 0; }

__declspec(dllexport) BOOL modiFullText(Modi *m, wchar_t *buffer, int bufsize)
{
    if (bufsize > 0)
        lstrcpynW(buffer, m->text ? m->text : L"", bufsize);
    return TRUE;
}

__declspec(dllexport) int modiWordCount(Modi *m) { return m->count; }

__declspec(dllexport) int modiWordLength(Modi *m, int index)
{
    return index >= 0 && index < m->count ? (int)wcslen(m->words[index].text) : 0;
}

__declspec(dllexport) BOOL modiWordText(Modi *m, int index, wchar_t *buffer, int bufsize)
{
    if (index < 0 || index >= m->count || bufsize <= 0)
        return FALSE;
    lstrcpynW(buffer, m->words[index].text, bufsize);
    return TRUE;
}

__declspec(dllexport) BOOL modiWordRect(Modi *m, int index, int *left, int *top, int *right, int *bottom)
{
    if (index < 0 || index >= m->count)
        return FALSE;
    *left = m->words[index].left;
    *top = m->words[index].top;
    *right = m->words[index].right;
    *bottom = m->words[index].bottom;
    return TRUE;
}

/* No locating: the template is copied as it is, and the image kept for modiOcrXml. */
__declspec(dllexport) BOOL modiLocateXml(const wchar_t *xmlIn, const wchar_t *xmlOut, const wchar_t *imageIn)
{
    lstrcpynW(formImage, imageIn, MAX_PATH);
    return CopyFileW(xmlIn, xmlOut, FALSE);
}

/* Where the tag [from, to) has the attribute name="...", its value; NULL otherwise. */
static const char *attribute(const char *from, const char *to, const char *name)
{
    size_t n = strlen(name);
    const char *p;
    for (p = from + 1; p + n + 2 < to; p++)
        if (strchr(" \t\r\n", p[-1]) && strncmp(p, name, n) == 0 && p[n] == '=' && p[n + 1] == '"')
            return p + n + 2;
    return NULL;
}

/* Each field under Template/Fields with Rect="left,top,right,bottom" gets the text found there as its OCR attribute. */
__declspec(dllexport) BOOL modiOcrXml(const wchar_t *xmlIn, const wchar_t *xmlOut)
{
    Modi m = { 0 };
    Buffer in = { 0 }, out = { 0 };
    void *api, *pix;
    const char *p, *end, *rect, *copied;
    double left, top, right, bottom;
    int depth = 0, width = 0, height = 0;
    char *text, *c;
    size_t n;
    FILE *f;
    if (!readFile(xmlIn, &in))
        return FALSE;
    append(&in, "", 1);
    if ((api = engine(&m, "chi_sim+eng")) != NULL && (pix = readImage(formImage)) != NULL) {
        width = pixGetWidth(pix);
        height = pixGetHeight(pix);
        TessBaseAPISetImage2(api, pix);
    }
    else
        pix = NULL;
    copied = in.data;
    for (p = strstr(in.data, "<Fields"); p && (p = strchr(p + 1, '<')) != NULL && (end = strchr(p, '>')) != NULL; p = end) {
        if (p[1] == '/' && depth-- == 0)
            break;
        if (p[1] == '!' || p[1] == '/' || p[1] == '?')
            continue;
        if (depth == 0 && (rect = attribute(p, end, "Rect")) != NULL
            && sscanf(rect, "%lf,%lf,%lf,%lf", &left, &top, &right, &bottom) == 4) {
            const char *at = end[-1] == '/' ? end - 1 : end;
            while (at[-1] == ' ')
                at--;
            text = NULL;
            if (pix) {
                TessBaseAPISetRectangle(api, (int)(left * width), (int)(top * height), (int)((right - left) * width), (int)((bottom - top) * height));
                text = TessBaseAPIGetUTF8Text(api);
            }
            append(&out, copied, at - copied);
            append(&out, " OCR=\"", 6);
            for (c = text; c && *c && strchr(" \t\r\n\f", *c); c++)
                ;
            for (n = c ? strlen(c) : 0; n > 0 && strchr(" \t\r\n\f", c[n - 1]); n--)
                ;
            for (; n > 0; c++, n--) {
                const char *escaped = *c == '&' ? "&amp;" : *c == '<' ? "&lt;" : *c == '>' ? "&gt;" : *c == '"' ? "&quot;" : NULL;
                append(&out, escaped ? escaped : c, escaped ? strlen(escaped) : 1);
            }
            append(&out, "\"", 1);
            if (text)
                TessDeleteText(text);
            copied = at;
        }
        if (end[-1] != '/')
            depth++;
    }
    append(&out, copied, strlen(copied));
    if (pix)
        pixDestroy(&pix);
    if (m.api)
        TessBaseAPIDelete(m.api);
    free(in.data);
    f = _wfopen(xmlOut, L"wb");
    if (f) {
        fwrite(out.data, 1, out.length, f);
        fclose(f);
    }
    free(out.data);
    return f != NULL;
}
