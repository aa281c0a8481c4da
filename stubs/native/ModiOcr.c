/*
 * Stand-in for ModiOcr.dll, the vendor's OCR engine that src/ModiOcr.cs wraps. No OCR engine can be
 * had here, so this one recognises no text: every page comes out empty, and the MODI check then
 * says that MODI is missing, as on a machine without the engine. The ID-form calls keep the
 * template's fields as they are.
 */
#include <windows.h>
#include <stdlib.h>

__declspec(dllexport) void *createModi(void) { return calloc(1, 1); }

__declspec(dllexport) void releaseModi(void *modi) { free(modi); }

__declspec(dllexport) void modiOcrEx(void *modi, const wchar_t *file, const wchar_t *lang) {}

__declspec(dllexport) int modiFullLength(void *modi) { return 0; }

__declspec(dllexport) BOOL modiFullText(void *modi, wchar_t *buffer, int bufsize)
{
    if (bufsize > 0)
        buffer[0] = L'\0';
    return TRUE;
}

__declspec(dllexport) int modiWordCount(void *modi) { return 0; }

/* Locating the template on the image keeps the template's fields where they are. */
__declspec(dllexport) BOOL modiLocateXml(const wchar_t *xmlIn, const wchar_t *xmlOut, const wchar_t *imageIn)
{
    return CopyFileW(xmlIn, xmlOut, FALSE);
}

/* Reading the fields finds no text, so the located file stays as it is. */
__declspec(dllexport) BOOL modiOcrXml(const wchar_t *xmlIn, const wchar_t *xmlOut)
{
    return wcscmp(xmlIn, xmlOut) == 0 || CopyFileW(xmlIn, xmlOut, FALSE);
}
