/*
 * Stand-in for NewDoc.dll, the vendor's PDF writer that src/NewDoc.cs wraps: it writes real PDF
 * files of text pages. All text is set in the standard CJK font STSong-Light through the
 * UniGB-UTF16-H CMap, so that English and Chinese text both show; the font name asked for is not
 * used. Sizes and positions come in cm, from the page's bottom-left corner.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <wchar.h>

#define POINTS_PER_CM (72 / 2.54)

typedef struct { float width, height; char *content; size_t length; } Page;
typedef struct { wchar_t *fileName; Page *pages; int count; } Document;

/* Appends printf-style text to a page's content stream. */
static void append(Page *page, const char *format, ...)
{
    va_list args;
    va_start(args, format);
    int size = vsnprintf(NULL, 0, format, args);
    va_end(args);
    page->content = realloc(page->content, page->length + size + 1);
    va_start(args, format);
    vsnprintf(page->content + page->length, size + 1, format, args);
    va_end(args);
    page->length += size;
}

__declspec(dllexport) Document *pdfCreateDocument(const wchar_t *fileName)
{
    Document *doc = calloc(1, sizeof(Document));
    doc->fileName = _wcsdup(fileName);
    return doc;
}

__declspec(dllexport) int pdfAddPage(Document *doc, float width_cm, float height_cm)
{
    doc->pages = realloc(doc->pages, (doc->count + 1) * sizeof(Page));
    Page *page = &doc->pages[doc->count];
    memset(page, 0, sizeof(Page));
    page->width = width_cm * POINTS_PER_CM;
    page->height = height_cm * POINTS_PER_CM;
    return doc->count++;
}

/* Sets the text with its baseline at x, y cm; the colour is 0x00BBGGRR. */
__declspec(dllexport) int pdfAddText(Document *doc, int page_i, const wchar_t *text, const wchar_t *fontName,
    int fontSize, float x_cm, float y_cm, int color_bgr)
{
    if (page_i < 0 || page_i >= doc->count)
        return -1;
    Page *page = &doc->pages[page_i];
    append(page, "BT /F1 %d Tf %.3f %.3f %.3f rg %.2f %.2f Td <", fontSize, (color_bgr & 0xFF) / 255.0,
        (color_bgr >> 8 & 0xFF) / 255.0, (color_bgr >> 16 & 0xFF) / 255.0, x_cm * POINTS_PER_CM, y_cm * POINTS_PER_CM);
    for (; *text; text++)
        append(page, "%04X", (unsigned)*text);
    append(page, "> Tj ET\n");
    return 0;
}

/* Writes the PDF: catalog, page tree, the font (3 objects), then each page and its content. */
__declspec(dllexport) void pdfCloseDocument(Document *doc)
{
    FILE *file = _wfopen(doc->fileName, L"wb");
    if (file)
    {
        int objects = 6 + 2 * doc->count;
        long *offsets = calloc(objects, sizeof(long));
        fprintf(file, "%%PDF-1.4\n");
        offsets[1] = ftell(file);
        fprintf(file, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
        offsets[2] = ftell(file);
        fprintf(file, "2 0 obj\n<< /Type /Pages /Count %d /Kids [", doc->count);
        for (int i = 0; i < doc->count; i++)
            fprintf(file, " %d 0 R", 6 + 2 * i);
        fprintf(file, " ] >>\nendobj\n");
        offsets[3] = ftell(file);
        fprintf(file, "3 0 obj\n<< /Type /Font /Subtype /Type0 /BaseFont /STSong-Light /Encoding /UniGB-UTF16-H"
            " /DescendantFonts [4 0 R] >>\nendobj\n");
        offsets[4] = ftell(file);
        fprintf(file, "4 0 obj\n<< /Type /Font /Subtype /CIDFontType0 /BaseFont /STSong-Light"
            " /CIDSystemInfo << /Registry (Adobe) /Ordering (GB1) /Supplement 2 >> /FontDescriptor 5 0 R"
            " /DW 1000 /W [1 95 500] >>\nendobj\n");
        offsets[5] = ftell(file);
        fprintf(file, "5 0 obj\n<< /Type /FontDescriptor /FontName /STSong-Light /Flags 6 /FontBBox [-25 -254 1000 880]"
            " /ItalicAngle 0 /Ascent 880 /Descent -120 /CapHeight 880 /StemV 93 >>\nendobj\n");
        for (int i = 0; i < doc->count; i++)
        {
            Page *page = &doc->pages[i];
            offsets[6 + 2 * i] = ftell(file);
            fprintf(file, "%d 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 %.2f %.2f]"
                " /Resources << /Font << /F1 3 0 R >> >> /Contents %d 0 R >>\nendobj\n",
                6 + 2 * i, page->width, page->height, 7 + 2 * i);
            offsets[7 + 2 * i] = ftell(file);
            fprintf(file, "%d 0 obj\n<< /Length %u >>\nstream\n", 7 + 2 * i, (unsigned)page->length);
            if (page->length)
                fwrite(page->content, 1, page->length, file);
            fprintf(file, "\nendstream\nendobj\n");
        }
        long xref = ftell(file);
        fprintf(file, "xref\n0 %d\n0000000000 65535 f \n", objects);
        for (int i = 1; i < objects; i++)
            fprintf(file, "%010ld 00000 n \n", offsets[i]);
        fprintf(file, "trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", objects, xref);
        fclose(file);
        free(offsets);
    }
    for (int i = 0; i < doc->count; i++)
        free(doc->pages[i].content);
    free(doc->pages);
    free(doc->fileName);
    free(doc);
}
