/*
 * Stand-in for the Windows gdi32.dll calls that lanvaria.UI makes: GDI fonts, text colour and
 * ExtTextOut, character widths, solid brushes, pens and Rectangle on a DC.
 * Under Mono, Graphics.GetHdc() hands out the libgdiplus GpGraphics itself as the DC, so every
 * call here draws or measures through the libgdiplus flat API on that graphics: the DC is let
 * go for the call (GdipReleaseDC) and taken again after it (GdipGetDC).
 * Built by build/lanvaria.UI into bin/libui-gdi32.so and mapped by bin/lanvaria.UI.dll.config.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;
typedef void GpGraphics;
typedef void GpFont;
typedef void GpFontFamily;
typedef void GpBrush;
typedef void GpPen;
typedef void GpStringFormat;
typedef void GpImage;
typedef struct { float X, Y, Width, Height; } RectF;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { float abcfA, abcfB, abcfC; } ABCFLOAT;

extern int GdipGetDC(GpGraphics *, void **);
extern int GdipReleaseDC(GpGraphics *, void *);
extern int GdipCreateFontFamilyFromName(const WCHAR *, void *, GpFontFamily **);
extern int GdipGetGenericFontFamilySansSerif(GpFontFamily **);
extern int GdipCreateFont(GpFontFamily *, float, int, int, GpFont **);
extern int GdipDeleteFont(GpFont *);
extern int GdipCreateSolidFill(uint32_t, GpBrush **);
extern int GdipDeleteBrush(GpBrush *);
extern int GdipCreatePen1(uint32_t, float, int, GpPen **);
extern int GdipDeletePen(GpPen *);
extern int GdipStringFormatGetGenericTypographic(GpStringFormat **);
extern int GdipCloneStringFormat(GpStringFormat *, GpStringFormat **);
extern int GdipSetStringFormatFlags(GpStringFormat *, int);
extern int GdipDrawString(GpGraphics *, const WCHAR *, int, GpFont *, const RectF *, GpStringFormat *, GpBrush *);
extern int GdipMeasureString(GpGraphics *, const WCHAR *, int, GpFont *, const RectF *, GpStringFormat *, RectF *, int *, int *);
extern int GdipFillRectangleI(GpGraphics *, GpBrush *, int, int, int, int);
extern int GdipDrawRectangleI(GpGraphics *, GpPen *, int, int, int, int);
extern int GdipSaveGraphics(GpGraphics *, unsigned int *);
extern int GdipRestoreGraphics(GpGraphics *, unsigned int);
extern int GdipSetClipRectI(GpGraphics *, int, int, int, int, int);
extern int GdipDisposeImage(GpImage *);

#define MAGIC 0x4C475349u
#define ETO_CLIPPED 4
enum { KIND_FONT = 1, KIND_BRUSH, KIND_PEN };

typedef struct {
	uint32_t magic;
	int kind;
	void *gp;
	uint32_t argb;
} Obj;

typedef struct {
	void *hdc;
	Obj *font, *brush, *pen;
	uint32_t text;
	int bkmode;
} DcState;

static DcState dcs[32];
static int next_dc;

static DcState *state(void *hdc)
{
	for (int i = 0; i < 32; i++)
		if (dcs[i].hdc == hdc)
			return &dcs[i];
	DcState *st = &dcs[next_dc++ % 32];
	memset(st, 0, sizeof *st);
	st->hdc = hdc;
	st->bkmode = 2;
	return st;
}

static Obj *ours(void *h)
{
	Obj *o = (Obj *)h;
	return (o && o->magic == MAGIC) ? o : NULL;
}

static uint32_t argb(uint32_t colorref)
{
	return 0xFF000000u | ((colorref & 0xFF) << 16) | (colorref & 0xFF00) | ((colorref >> 16) & 0xFF);
}

/* Lets go of the DC so libgdiplus draws on its graphics; 1 when it must be taken again. */
static int begin(void *hdc)
{
	return GdipReleaseDC((GpGraphics *)hdc, hdc) == 0;
}

static void end(void *hdc, int taken)
{
	void *again;
	if (taken)
		GdipGetDC((GpGraphics *)hdc, &again);
}

static GpStringFormat *format(void)
{
	static GpStringFormat *fmt;
	if (!fmt) {
		GpStringFormat *typographic;
		GdipStringFormatGetGenericTypographic(&typographic);
		GdipCloneStringFormat(typographic, &fmt);
		/* NoWrap | MeasureTrailingSpaces: one line, and spaces have their width. */
		GdipSetStringFormatFlags(fmt, 0x1000 | 0x0800 | 0x4000);
	}
	return fmt;
}

static Obj *new_obj(int kind, void *gp, uint32_t color)
{
	Obj *o = calloc(1, sizeof *o);
	o->magic = MAGIC;
	o->kind = kind;
	o->gp = gp;
	o->argb = color;
	return o;
}

/* LOGFONTW: lfHeight at 0, lfWeight at 16, lfItalic/Underline/StrikeOut at 20..22, face at 28. */
void *CreateFontIndirectW(const uint8_t *lf)
{
	int32_t height;
	int32_t weight;
	memcpy(&height, lf, 4);
	memcpy(&weight, lf + 16, 4);
	WCHAR face[33];
	memcpy(face, lf + 28, 64);
	face[32] = 0;
	GpFontFamily *family = NULL;
	if (GdipCreateFontFamilyFromName(face, NULL, &family) != 0 || !family)
		GdipGetGenericFontFamilySansSerif(&family);
	int style = (weight >= 600 ? 1 : 0) | (lf[20] ? 2 : 0) | (lf[21] ? 4 : 0) | (lf[22] ? 8 : 0);
	float size = height < 0 ? (float)-height : (height > 0 ? (float)height : 11.0f);
	GpFont *font = NULL;
	/* Unit 2 is UnitPixel: the character height in pixels, as GDI's negative lfHeight. */
	if (GdipCreateFont(family, size, style, 2, &font) != 0)
		return NULL;
	return new_obj(KIND_FONT, font, 0);
}

void *CreateSolidBrush(uint32_t color)
{
	GpBrush *brush = NULL;
	GdipCreateSolidFill(argb(color), &brush);
	return new_obj(KIND_BRUSH, brush, argb(color));
}

void *CreatePen(int style, int width, uint32_t color)
{
	GpPen *pen = NULL;
	(void)style;
	GdipCreatePen1(argb(color), (float)(width > 0 ? width : 1), 2, &pen);
	return new_obj(KIND_PEN, pen, argb(color));
}

void *SelectObject(void *hdc, void *h)
{
	Obj *o = ours(h);
	if (!o)
		return NULL;
	DcState *st = state(hdc);
	Obj **slot = o->kind == KIND_FONT ? &st->font : o->kind == KIND_BRUSH ? &st->brush : &st->pen;
	Obj *old = *slot;
	*slot = o;
	return old;
}

/* Handles not made here are the GDI+ bitmaps that Mono's GetHbitmap gives out. */
int DeleteObject(void *h)
{
	Obj *o = ours(h);
	if (!o) {
		if (h)
			GdipDisposeImage((GpImage *)h);
		return 1;
	}
	for (int i = 0; i < 32; i++) {
		if (dcs[i].font == o) dcs[i].font = NULL;
		if (dcs[i].brush == o) dcs[i].brush = NULL;
		if (dcs[i].pen == o) dcs[i].pen = NULL;
	}
	if (o->kind == KIND_FONT) GdipDeleteFont(o->gp);
	else if (o->kind == KIND_BRUSH) GdipDeleteBrush(o->gp);
	else GdipDeletePen(o->gp);
	o->magic = 0;
	free(o);
	return 1;
}

uint32_t SetTextColor(void *hdc, uint32_t color)
{
	DcState *st = state(hdc);
	uint32_t old = st->text;
	st->text = color;
	return old;
}

int SetBkMode(void *hdc, int mode)
{
	DcState *st = state(hdc);
	int old = st->bkmode;
	st->bkmode = mode;
	return old;
}

int ExtTextOutW(void *hdc, int x, int y, unsigned options, const RECT *rc, const WCHAR *s, unsigned n, const int *dx)
{
	(void)dx;
	DcState *st = state(hdc);
	if (!st->font || !s || n == 0)
		return 1;
	GpBrush *brush = NULL;
	GdipCreateSolidFill(argb(st->text), &brush);
	int taken = begin(hdc);
	unsigned int saved;
	GdipSaveGraphics(hdc, &saved);
	if ((options & ETO_CLIPPED) && rc)
		GdipSetClipRectI(hdc, rc->left, rc->top, rc->right - rc->left, rc->bottom - rc->top, 1);
	RectF layout = { (float)x, (float)y, 0, 0 };
	GdipDrawString(hdc, s, (int)n, st->font->gp, &layout, format(), brush);
	GdipRestoreGraphics(hdc, saved);
	end(hdc, taken);
	GdipDeleteBrush(brush);
	return 1;
}

/* The whole advance of each character goes into abcfB. */
int GetCharABCWidthsFloatW(void *hdc, unsigned first, unsigned last, ABCFLOAT *out)
{
	DcState *st = state(hdc);
	if (!st->font || last < first)
		return 0;
	int taken = begin(hdc);
	RectF layout = { 0, 0, 0, 0 };
	for (unsigned c = first; c <= last; c++) {
		RectF box = { 0, 0, 0, 0 };
		WCHAR ch = (WCHAR)c;
		if (c >= 32 && (c < 0xD800 || c > 0xDFFF))
			GdipMeasureString(hdc, &ch, 1, st->font->gp, &layout, format(), &box, NULL, NULL);
		out[c - first].abcfA = 0;
		out[c - first].abcfB = box.Width;
		out[c - first].abcfC = 0;
	}
	end(hdc, taken);
	return 1;
}

/* Outline with the selected pen, inside filled with the selected brush, right and bottom excluded. */
int Rectangle(void *hdc, int left, int top, int right, int bottom)
{
	DcState *st = state(hdc);
	int taken = begin(hdc);
	if (st->brush)
		GdipFillRectangleI(hdc, st->brush->gp, left, top, right - left, bottom - top);
	if (st->pen)
		GdipDrawRectangleI(hdc, st->pen->gp, left, top, right - left - 1, bottom - top - 1);
	end(hdc, taken);
	return 1;
}
