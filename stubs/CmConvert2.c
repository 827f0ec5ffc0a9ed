/*
 * Stand-in for the camera SDK's native converter CmConvert2.dll, written from its callers in src/.
 * It reads images with stb_image and writes TIFF pages with libtiff, PDF pages as stb's JPEG.
 * Returns 0 done, 1 empty list, 2 an input can't be read, 3 the output can't be written,
 * 4 cancelled; a conversion that does not return 0 leaves no output file.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stb/stb_image.h>
#include <stb/stb_image_write.h>
#include <tiffio.h>

enum { DONE, EMPTY_LIST, BAD_INPUT, BAD_OUTPUT, CANCELLED };

/* Index 1 is the PDF list and 2 the TIFF list, as ClearConvert's listType names them. */
static char **lists[3];
static int counts[3];
static void (*progress)(int page, int pageCount);
static volatile int cancelled;
static int tifCompression = COMPRESSION_NONE, tifJpegQuality = 75;

static int add_file(int listType, const char *path)
{
    lists[listType] = realloc(lists[listType], (counts[listType] + 1) * sizeof(char *));
    lists[listType][counts[listType]++] = strdup(path);
    return DONE;
}

int AddFileToTIFList(const char *srcPath) { return add_file(2, srcPath); }

int AddFileToPDFList(const char *srcPath) { return add_file(1, srcPath); }

int ClearConvert(int listType)
{
    if (listType == 1 || listType == 2) {
        while (counts[listType] > 0)
            free(lists[listType][--counts[listType]]);
    }
    return DONE;
}

void RegConvertProgressCB(void (*callBack)(int page, int pageCount)) { progress = callBack; }

int CancelConvert(void)
{
    cancelled = 1;
    return DONE;
}

int SetTifCodeOption(int nType, int nJpegQuality)
{
    tifCompression = nType;
    tifJpegQuality = nJpegQuality;
    return DONE;
}

/* Writes the listed images with page(out, i, ...) in order, then removes the output unless done. */
static int convert(int listType, const char *path, int (*page)(void *, int, unsigned char *, int, int),
                   void *out, int (*close)(void *))
{
    int result = DONE;
    for (int i = 0; i < counts[listType] && result == DONE; i++) {
        int width, height, channels;
        unsigned char *rgb;
        if (cancelled)
            result = CANCELLED;
        else if (!(rgb = stbi_load(lists[listType][i], &width, &height, &channels, 3)))
            result = BAD_INPUT;
        else {
            result = page(out, i, rgb, width, height);
            stbi_image_free(rgb);
            if (result == DONE && progress)
                progress(i + 1, counts[listType]);
        }
    }
    if (close(out) && result == DONE)
        result = BAD_OUTPUT;
    if (result != DONE)
        remove(path);
    return result;
}

static int tif_page(void *tif, int i, unsigned char *rgb, int width, int height)
{
    TIFFSetField(tif, TIFFTAG_IMAGEWIDTH, width);
    TIFFSetField(tif, TIFFTAG_IMAGELENGTH, height);
    TIFFSetField(tif, TIFFTAG_BITSPERSAMPLE, 8);
    TIFFSetField(tif, TIFFTAG_SAMPLESPERPIXEL, 3);
    TIFFSetField(tif, TIFFTAG_PHOTOMETRIC, PHOTOMETRIC_RGB);
    TIFFSetField(tif, TIFFTAG_ROWSPERSTRIP, height);
    TIFFSetField(tif, TIFFTAG_COMPRESSION, tifCompression);
    if (tifCompression == COMPRESSION_JPEG)
        TIFFSetField(tif, TIFFTAG_JPEGQUALITY, tifJpegQuality);
    if (TIFFWriteEncodedStrip(tif, 0, rgb, (tmsize_t)width * height * 3) < 0 || !TIFFWriteDirectory(tif))
        return BAD_OUTPUT;
    return DONE;
}

static int tif_close(void *tif)
{
    TIFFClose(tif);
    return 0;
}

int ConvertToTif(const char *OutputPath)
{
    cancelled = 0;
    if (!counts[2])
        return EMPTY_LIST;
    TIFF *tif = TIFFOpen(OutputPath, "w");
    return tif ? convert(2, OutputPath, tif_page, tif, tif_close) : BAD_OUTPUT;
}

/* Objects: 1 the catalog, 2 the page tree; for page i, 3+4i the page, then its contents, its image
 * and the image's length. offsets[n] is where object n starts. */
static long *offsets;
static int quality;

static void write_jpeg(void *file, void *data, int size) { fwrite(data, 1, size, file); }

static int pdf_page(void *file, int i, unsigned char *rgb, int width, int height)
{
    int n = 3 + 4 * i;
    char contents[64];
    int length = snprintf(contents, sizeof contents, "q %d 0 0 %d 0 0 cm /I Do Q", width, height);
    offsets[n] = ftell(file);
    fprintf(file, "%d 0 obj\n<< /Type /Page /Parent 2 0 R /MediaBox [0 0 %d %d] /Contents %d 0 R"
            " /Resources << /XObject << /I %d 0 R >> >> >>\nendobj\n", n, width, height, n + 1, n + 2);
    offsets[n + 1] = ftell(file);
    fprintf(file, "%d 0 obj\n<< /Length %d >>\nstream\n%s\nendstream\nendobj\n", n + 1, length, contents);
    offsets[n + 2] = ftell(file);
    fprintf(file, "%d 0 obj\n<< /Type /XObject /Subtype /Image /Width %d /Height %d /ColorSpace /DeviceRGB"
            " /BitsPerComponent 8 /Filter /DCTDecode /Length %d 0 R >>\nstream\n", n + 2, width, height, n + 3);
    long start = ftell(file);
    if (!stbi_write_jpg_to_func(write_jpeg, file, width, height, 3, rgb, quality))
        return BAD_OUTPUT;
    long end = ftell(file);
    fprintf(file, "\nendstream\nendobj\n");
    offsets[n + 3] = ftell(file);
    fprintf(file, "%d 0 obj\n%ld\nendobj\n", n + 3, end - start);
    return ferror(file) ? BAD_OUTPUT : DONE;
}

static int pdf_close(void *file)
{
    int objects = 3 + 4 * counts[1];
    offsets[2] = ftell(file);
    fprintf(file, "2 0 obj\n<< /Type /Pages /Count %d /Kids [", counts[1]);
    for (int i = 0; i < counts[1]; i++)
        fprintf(file, " %d 0 R", 3 + 4 * i);
    fprintf(file, " ] >>\nendobj\n");
    long xref = ftell(file);
    fprintf(file, "xref\n0 %d\n0000000000 65535 f \n", objects);
    for (int n = 1; n < objects; n++)
        fprintf(file, "%010ld 00000 n \n", offsets[n]);
    fprintf(file, "trailer\n<< /Size %d /Root 1 0 R >>\nstartxref\n%ld\n%%%%EOF\n", objects, xref);
    free(offsets);
    return fclose(file);
}

int ConvertToPDF(const char *OutputPath, int compression)
{
    cancelled = 0;
    if (!counts[1])
        return EMPTY_LIST;
    FILE *file = fopen(OutputPath, "wb");
    if (!file)
        return BAD_OUTPUT;
    quality = compression;
    offsets = calloc(3 + 4 * counts[1], sizeof(long));
    offsets[1] = fprintf(file, "%%PDF-1.4\n");
    fprintf(file, "1 0 obj\n<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
    return convert(1, OutputPath, pdf_page, file, pdf_close);
}
