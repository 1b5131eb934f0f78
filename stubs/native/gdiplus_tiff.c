/* Stand-in for the part of GDI+ (gdiplus.dll on Windows) that Mono's libgdiplus leaves
 * unimplemented and FaxHelperXps's multi-page fax TIFF needs: saving to the TIFF encoder with
 * encoder parameters (1-bit pages included) and adding pages with SaveAdd (GdipSaveImageToFile,
 * GdipSaveAddImage, GdipSaveAdd). Pages are written with libtiff; every other GDI+ call, and saving
 * to any other encoder, is libgdiplus's own (this library depends on it, so the rest of the flat API
 * is found there). Mono's System.Drawing reaches it through a dllmap for gdiplus (see
 * build/FaxHelperXps/System.Drawing.config). Built as bin/libgdiplus-tiff.so. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int GpStatus;
typedef void GpImage;
typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } CLSID;
typedef struct { CLSID Guid; uint32_t NumberOfValues; uint32_t Type; void *Value; } EncoderParameter;
typedef struct { uint32_t Count; EncoderParameter Parameter[1]; } EncoderParameters;
/* libgdiplus keeps more of its own after Reserved, so room is left for it. */
typedef struct { uint32_t Width, Height; int32_t Stride; int32_t PixelFormat; void *Scan0; uintptr_t Reserved; uint8_t Private[256]; } BitmapData;
typedef struct { int32_t X, Y, Width, Height; } GpRect;
typedef struct { uint32_t Flags, Count; uint32_t Entries[256]; } ColorPalette;

GpStatus GdipGetImageWidth(GpImage *, uint32_t *);
GpStatus GdipGetImageHeight(GpImage *, uint32_t *);
GpStatus GdipGetImagePixelFormat(GpImage *, int32_t *);
GpStatus GdipGetImageHorizontalResolution(GpImage *, float *);
GpStatus GdipGetImageVerticalResolution(GpImage *, float *);
GpStatus GdipGetImagePaletteSize(GpImage *, int *);
GpStatus GdipGetImagePalette(GpImage *, ColorPalette *, int);
GpStatus GdipBitmapLockBits(GpImage *, const GpRect *, uint32_t, int32_t, BitmapData *);
GpStatus GdipBitmapUnlockBits(GpImage *, BitmapData *);

typedef struct tiff TIFF;
TIFF *TIFFOpen(const char *, const char *);
int TIFFSetField(TIFF *, uint32_t, ...);
int TIFFWriteScanline(TIFF *, void *, uint32_t, uint16_t);
int TIFFWriteDirectory(TIFF *);
void TIFFClose(TIFF *);

enum { Ok = 0, GenericError = 1, InvalidParameter = 2, Win32Error = 7 };
enum { Format1bppIndexed = 0x00030101, Format32bppArgb = 0x0026200A, ImageLockModeRead = 1 };
enum { MultiFrame = 18, LastFrame = 19, Flush = 20 };

static const CLSID TIFF_ENCODER = { 0x557cf405, 0x1a04, 0x11d3, { 0x9a, 0x73, 0x00, 0x00, 0xf8, 0x1e, 0xf3, 0x2e } };
static const CLSID COMPRESSION = { 0xe09d739d, 0xccd4, 0x44ee, { 0x8e, 0xba, 0x3f, 0xbf, 0x8b, 0xe4, 0xfc, 0x58 } };
static const CLSID SAVE_FLAG = { 0x292266fc, 0xac40, 0x47bf, { 0x8c, 0xfc, 0xa8, 0x5b, 0x89, 0xa6, 0x55, 0xde } };

/* One multi-page file being written, owned by the image it was first saved from. */
static struct { GpImage *image; TIFF *tif; int compression; } open_files[8];

static long parameter(const EncoderParameters *params, const CLSID *guid, long fallback)
{
    for (uint32_t i = 0; params && i < params->Count; i++)
        if (memcmp(&params->Parameter[i].Guid, guid, sizeof(CLSID)) == 0 && params->Parameter[i].NumberOfValues > 0)
            return *(int32_t *)params->Parameter[i].Value;
    return fallback;
}

/* EncoderValue (CompressionLZW 2, CCITT3 3, CCITT4 4, Rle 5, None 6) to the TIFF tag value. */
static int tiff_compression(long value)
{
    switch (value) {
    case 3: return 3;
    case 4: return 4;
    case 5: return 32773;
    case 6: return 1;
    default: return 5;
    }
}

static int write_page(TIFF *tif, GpImage *image, int compression)
{
    uint32_t w, h;
    int32_t format;
    float dpix, dpiy;
    BitmapData data;
    GpRect rect;
    GdipGetImageWidth(image, &w);
    GdipGetImageHeight(image, &h);
    GdipGetImagePixelFormat(image, &format);
    GdipGetImageHorizontalResolution(image, &dpix);
    GdipGetImageVerticalResolution(image, &dpiy);
    memset(&data, 0, sizeof(data));
    rect.X = rect.Y = 0;
    rect.Width = (int32_t)w;
    rect.Height = (int32_t)h;
    int bilevel = format == Format1bppIndexed;
    if (GdipBitmapLockBits(image, &rect, ImageLockModeRead, bilevel ? Format1bppIndexed : Format32bppArgb, &data) != Ok)
        return 0;

    int photometric = 2; /* RGB */
    if (bilevel) {
        ColorPalette palette;
        int size = 0;
        GdipGetImagePaletteSize(image, &size);
        photometric = 1; /* 0 is black */
        if (size > 0 && size <= (int)sizeof(palette) && GdipGetImagePalette(image, &palette, size) == Ok && palette.Count >= 2
            && (palette.Entries[0] & 0xffffff) > (palette.Entries[1] & 0xffffff))
            photometric = 0; /* 0 is white */
    } else if (compression == 3 || compression == 4) {
        compression = 5; /* CCITT is for 1-bit pages only */
    }

    TIFFSetField(tif, 254, 2);              /* SubfileType: page of a multi-page image */
    TIFFSetField(tif, 256, w);              /* ImageWidth */
    TIFFSetField(tif, 257, h);              /* ImageLength */
    TIFFSetField(tif, 258, bilevel ? 1 : 8); /* BitsPerSample */
    TIFFSetField(tif, 277, bilevel ? 1 : 3); /* SamplesPerPixel */
    TIFFSetField(tif, 259, compression);    /* Compression */
    TIFFSetField(tif, 262, photometric);    /* Photometric */
    TIFFSetField(tif, 284, 1);              /* PlanarConfig: contiguous */
    TIFFSetField(tif, 278, h);              /* RowsPerStrip */
    TIFFSetField(tif, 282, (double)dpix);   /* XResolution */
    TIFFSetField(tif, 283, (double)dpiy);   /* YResolution */
    TIFFSetField(tif, 296, 2);              /* ResolutionUnit: inch */

    size_t row_bytes = bilevel ? (w + 7) / 8 : (size_t)w * 3;
    uint8_t *row = malloc(row_bytes);
    int ok = 1;
    for (uint32_t y = 0; y < h && ok; y++) {
        uint8_t *src = (uint8_t *)data.Scan0 + (intptr_t)y * data.Stride;
        if (bilevel) {
            memcpy(row, src, row_bytes);
        } else {
            for (uint32_t x = 0; x < w; x++) {
                row[x * 3] = src[x * 4 + 2];
                row[x * 3 + 1] = src[x * 4 + 1];
                row[x * 3 + 2] = src[x * 4];
            }
        }
        ok = TIFFWriteScanline(tif, row, y, 0) == 1;
    }
    free(row);
    GdipBitmapUnlockBits(image, &data);
    return ok && TIFFWriteDirectory(tif);
}

static int find(GpImage *image)
{
    for (int i = 0; i < 8; i++)
        if (open_files[i].tif && open_files[i].image == image)
            return i;
    return -1;
}

GpStatus GdipSaveImageToFile(GpImage *image, const uint16_t *file, const CLSID *encoder, const EncoderParameters *params)
{
    if (!encoder || memcmp(encoder, &TIFF_ENCODER, sizeof(CLSID)) != 0) {
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY | RTLD_NOLOAD);
        GpStatus (*save)(GpImage *, const uint16_t *, const CLSID *, const EncoderParameters *) =
            gdiplus ? dlsym(gdiplus, "GdipSaveImageToFile") : NULL;
        return save ? save(image, file, encoder, params) : GenericError;
    }
    if (!image || !file)
        return InvalidParameter;

    char path[4096];
    size_t n = 0;
    for (size_t i = 0; file[i] && n < sizeof(path) - 4; i++) { /* UTF-16 to UTF-8 (BMP characters) */
        uint16_t c = file[i];
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = (char)(0xc0 | (c >> 6)); path[n++] = (char)(0x80 | (c & 0x3f)); }
        else { path[n++] = (char)(0xe0 | (c >> 12)); path[n++] = (char)(0x80 | ((c >> 6) & 0x3f)); path[n++] = (char)(0x80 | (c & 0x3f)); }
    }
    path[n] = 0;

    TIFF *tif = TIFFOpen(path, "w");
    if (!tif)
        return Win32Error;
    int compression = tiff_compression(parameter(params, &COMPRESSION, 2));
    if (!write_page(tif, image, compression)) {
        TIFFClose(tif);
        return GenericError;
    }
    if (parameter(params, &SAVE_FLAG, 0) == MultiFrame) {
        for (int i = 0; i < 8; i++) {
            if (!open_files[i].tif) {
                open_files[i].image = image;
                open_files[i].tif = tif;
                open_files[i].compression = compression;
                return Ok;
            }
        }
    }
    TIFFClose(tif);
    return Ok;
}

GpStatus GdipSaveAddImage(GpImage *image, GpImage *new_image, const EncoderParameters *params)
{
    int i = find(image);
    if (i < 0 || !new_image)
        return InvalidParameter;
    int compression = tiff_compression(parameter(params, &COMPRESSION, 2));
    return write_page(open_files[i].tif, new_image, compression) ? Ok : GenericError;
}

GpStatus GdipSaveAdd(GpImage *image, const EncoderParameters *params)
{
    int i = find(image);
    if (i < 0)
        return InvalidParameter;
    long flag = parameter(params, &SAVE_FLAG, 0);
    if (flag != Flush && flag != LastFrame)
        return InvalidParameter;
    TIFFClose(open_files[i].tif);
    open_files[i].tif = NULL;
    open_files[i].image = NULL;
    return Ok;
}
