/*
 * Provides GDI-based text and bitmap helpers. These are font factories that turn point sizes into
 * 96-DPI pixel fonts, raw 32-bit pixel copies used to tint or fade bitmaps, and a renderer for a
 * small HTML subset with clickable links. LinkText.Draw rewrites the input into single-letter tag
 * codes and records each tag's position and style in the tag-free text. It then lays the words out
 * as positioned runs that wrap inside Rectangle, draws each run through StrMeasure on the device
 * context of Graphics, and stores hit boxes that IsLink later tests. TextHeight repeats the same
 * parsing and wrapping without drawing, to predict the height. StrMeasure measures glyph widths
 * and creates GDI font handles, which it caches in a static table shared by all its instances.
 */
namespace galriTra.Activation
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;

    /// <summary>
    /// All fields of this class are static, so SetLongFont and the public color fields change
    /// behaviour for every caller in the process at once.
    /// </summary>
    public class CGraphicA
    {
        /// <summary>
        /// These color defaults are taken from ClientColors when the type is initialized and can be
        /// reassigned by callers afterwards.
        /// </summary>
        public static Color ColorMain = ClientColors.c_HeaderBack;
        public static Color ColorBorder = ClientColors.c_MainColor[4];
        public static Color ColorFore = Color.Black;
        public static Color ColorCorrect = ClientColors.c_CorrectBackground;
        public static Color ColorIncorrect = ClientColors.c_IncorrectBackground;
        /// <summary>
        /// Face name used by GetFont(float) whenever no family has been set through SetLongFont.
        /// </summary>
        private static string fontname = "Microsoft Sans Serif";
        /// <summary>
        /// Optional family set by SetLongFont; while it is null, GetFont(float) falls back to the
        /// face name above and ignores m_sizecoef.
        /// </summary>
        private static FontFamily m_family = null;
        /// <summary>
        /// Multiplier applied to requested sizes only when m_family is set; SetLongFont keeps it
        /// above zero.
        /// </summary>
        private static float m_sizecoef = 1f;
        public static float DefaultFontSize = 8.25f;
        public static TextRenderingHint CurrentTextRendering = TextRenderingHint.ClearTypeGridFit;
        /// <summary>
        /// Backing field for SF_NearNear_dots, created on first access.
        /// </summary>
        private static StringFormat msf_NearNear_dots;

        /// <summary>
        /// Lazily builds one StringFormat that disables wrapping and aligns text to the top-left of
        /// its layout box. The same instance is returned to every caller, so changing its
        /// properties affects every later user of it.
        /// </summary>
        public static StringFormat SF_NearNear_dots
        {
            get
            {
                if (msf_NearNear_dots == null)
                {
                    msf_NearNear_dots = new StringFormat(StringFormatFlags.NoWrap);
                    msf_NearNear_dots.Alignment = StringAlignment.Near;
                    msf_NearNear_dots.LineAlignment = StringAlignment.Near;
                }
                return msf_NearNear_dots;
            }
        }

        /// <summary>
        /// Switches GetFont(float) to a custom family and size multiplier for all later calls. A
        /// coefficient of zero or less is replaced by 1, so SetLongFont(f, -2) behaves as
        /// SetLongFont(f, 1). Passing a null family restores the default face name, and the
        /// coefficient then has no effect.
        /// </summary>
        public static void SetLongFont(FontFamily family, float sizecoef)
        {
            m_sizecoef = (sizecoef > 0f) ? sizecoef : 1f;
            m_family = family;
        }

        /// <summary>
        /// Creates a new pixel-unit font from a point size, converting with 96 / 72 so that one
        /// point is 1.333 pixels. For example, size 8.25 gives 8.25 * 96 / 72 = 11 pixels; after
        /// SetLongFont(family, 1.2) the same call gives 13.2 pixels in that family. Each call
        /// returns a new Font that the caller owns and disposes.
        /// </summary>
        public static Font GetFont(float size)
        {
            if (m_family == null)
            {
                return new Font(fontname, (size * 96f) / 72f, GraphicsUnit.Pixel);
            }
            return new Font(m_family, ((m_sizecoef * size) * 96f) / 72f, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Same point-to-pixel conversion with an explicit face name and style; this overload does
        /// not use the family or coefficient set through SetLongFont.
        /// </summary>
        public static Font GetFont(string font, float size, FontStyle style)
        {
            return new Font(font, (size * 96f) / 72f, style, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Copies the pixels of bmp into a new byte array, four bytes per pixel, row after row.
        /// MixByColor and SetTransparent edit this array before turning it back into a bitmap with
        /// ArrayToBmp.
        /// </summary>
        public static byte[] BmpToArray(Bitmap bmp)
        {
            try
            {
                // The length assumes rows are packed with no padding; for the 32bpp format
                // requested below each row is exactly Width * 4 bytes, so this matches the stride.
                // Example: a 10 x 3 bitmap gives 120 bytes.
                int length = (bmp.Width * bmp.Height) * 4;
                byte[] destination = new byte[length];
                PixelFormat format = PixelFormat.Format32bppArgb;
                // Locking with Format32bppArgb makes GDI+ present the data in that format whatever
                // the bitmap's own format. Each pixel then lies in memory as blue, green, red,
                // alpha, which the blending loops rely on.
                BitmapData bitmapdata = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadWrite, format);
                IntPtr source = bitmapdata.Scan0;
                // Moves the unmanaged scan data into the managed array, so later edits to the
                // array do not touch bmp.
                Marshal.Copy(source, destination, 0, length);
                bmp.UnlockBits(bitmapdata);
                return destination;
            }
            catch
            {
                // Any failure while locking or copying returns null instead of throwing.
                return null;
            }
        }

        /// <summary>
        /// Inverse of BmpToArray: builds a new bitmap of the given size and fills it from
        /// rgbValues. The array must hold at least width * height * 4 bytes in blue, green, red,
        /// alpha order. Any exception, including one from a too-short array, returns null.
        /// </summary>
        public static Bitmap ArrayToBmp(byte[] rgbValues, int width, int height)
        {
            try
            {
                // new Bitmap(width, height) is already 32bpp ARGB, so the lock below needs no
                // conversion. The bytes written into the locked block become the bitmap's pixels
                // when UnlockBits runs.
                Bitmap bitmap = new Bitmap(width, height);
                PixelFormat format = PixelFormat.Format32bppArgb;
                BitmapData bitmapdata = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, format);
                IntPtr dest = bitmapdata.Scan0;
                Marshal.Copy(rgbValues, 0, dest, (width * height) * 4);
                bitmap.UnlockBits(bitmapdata);
                return bitmap;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a new bitmap in which each pixel's color moves toward color by percent, while
        /// alpha stays as it was and bmp is left unchanged. percent must lie in 0..1: 0 copies the
        /// image and 1 replaces every pixel's red, green and blue with those of color. A null
        /// bitmap returns null; an out-of-range percent throws ArgumentException.
        /// </summary>
        public static Bitmap MixByColor(Bitmap bmp, Color color, float percent)
        {
            if (bmp == null)
            {
                return null;
            }
            // Locking on the bitmap instance serializes this method and SetTransparent for the
            // same bitmap, along with any other code that locks that instance.
            lock (bmp)
            {
                if ((percent < 0f) || (percent > 1f))
                {
                    throw new ArgumentException();
                }
                int r = color.R;
                int g = color.G;
                int b = color.B;
                byte[] buffer = BmpToArray(bmp);
                for (int i = 0; i < buffer.Length; i += 4)
                {
                    // Linear blend per channel: for percent 0.25, an existing blue of 200 and a
                    // target blue of 40 give 200 * 0.75 + 40 * 0.25 = 160. The result stays within
                    // 0..255 because it is a weighted average of two bytes. Byte i is blue, i + 1
                    // green and i + 2 red in the locked layout; the alpha byte at i + 3 is not
                    // touched.
                    buffer[i] = (byte)((buffer[i] * (1f - percent)) + (b * percent));
                    buffer[i + 1] = (byte)((buffer[i + 1] * (1f - percent)) + (g * percent));
                    buffer[i + 2] = (byte)((buffer[i + 2] * (1f - percent)) + (r * percent));
                }
                // The result is a fresh bitmap that the caller owns, or null if copying back
                // fails.
                return ArrayToBmp(buffer, bmp.Width, bmp.Height);
            }
        }

        /// <summary>
        /// Returns a new bitmap whose alpha channel is scaled by percent; the color bytes are
        /// copied unchanged and bmp is not modified. percent 1 keeps the opacity, 0 makes every
        /// pixel fully transparent, and values outside 0..1 throw ArgumentException. A null bitmap
        /// returns null.
        /// </summary>
        public static Bitmap SetTransparent(Bitmap bmp, float percent)
        {
            if (bmp == null)
            {
                return null;
            }
            lock (bmp)
            {
                if ((percent < 0f) || (percent > 1f))
                {
                    throw new ArgumentException();
                }
                byte[] buffer = BmpToArray(bmp);
                for (int i = 0; i < buffer.Length; i += 4)
                {
                    // Scales and truncates the alpha byte, which sits at offset 3 in the locked
                    // layout: alpha 255 with percent 0.5 gives 127.5, stored as 127.
                    buffer[i + 3] = (byte)(buffer[i + 3] * percent);
                }
                return ArrayToBmp(buffer, bmp.Width, bmp.Height);
            }
        }

        /// <summary>
        /// Lays out and draws a block of text that may contain a small HTML subset, and remembers
        /// where links landed so that IsLink can map a point back to a link. Set Font, Text,
        /// Rectangle and Graphics before calling Draw. Draw and TextHeight each rebuild everything
        /// from Text; no layout is kept between calls except the link boxes.
        /// </summary>
        public class LinkText : IDisposable
        {
            /// <summary>
            /// Pixel size derived from the font's point size; each run is created at this size.
            /// </summary>
            private float m_FontSizeInPixels;
            private Font m_Font;
            /// <summary>
            /// Vertical distance between line tops: line n starts at Rectangle.Top + n *
            /// m_LineHeight.
            /// </summary>
            private float m_LineHeight;
            /// <summary>
            /// Amount by which Draw raises each line above its computed top; TextHeight does not
            /// use it.
            /// </summary>
            private float m_TopMargin;
            /// <summary>
            /// Target of Draw, which takes its device context for the duration of the call. Dispose
            /// disposes this object, so a LinkText owns whatever Graphics is assigned here.
            /// </summary>
            public Graphics Graphics;
            /// <summary>
            /// When true, Text is treated as HTML even without a surrounding html element.
            /// </summary>
            public bool HTMLOnly;
            private bool m_AllowDraw = true;
            /// <summary>
            /// Text to render. In plain mode only newlines break lines besides wrapping; HTML mode
            /// is chosen by HTMLOnly or by an html element wrapping the whole trimmed text.
            /// </summary>
            public string Text = "";
            public Color ColorDefaultText = Color.Black;
            /// <summary>
            /// Color for runs after an opening a tag whose style sets no color.
            /// </summary>
            public Color ColorDefaultLink = Color.DarkBlue;
            /// <summary>
            /// Layout box. Only Left, Right and Top affect the layout; the height is not read, so
            /// text can run below Bottom.
            /// </summary>
            public Rectangle Rectangle = new Rectangle(20, 20, 260, 400);
            /// <summary>
            /// GDI call used in Draw to set the background mix mode of the target device context.
            /// </summary>
            [DllImport("gdi32.dll")]
            private static extern int SetBkMode(IntPtr hdc, int iBkMode);

            /// <summary>
            /// Assigning a different font recomputes the pixel size, line height and top margin so
            /// they stay in step with it. Dispose disposes the assigned font.
            /// </summary>
            public Font Font
            {
                get
                {
                    return this.m_Font;
                }
                set
                {
                    if (!(this.m_Font == value))
                    {
                        this.m_Font = value;
                        this.SetFontVars();
                    }
                }
            }

            /// <summary>
            /// Converts points to pixels by 11 / 8.25, the same 4/3 ratio as 96 / 72, and then
            /// derives the line spacing. Example: an 8.25 pt font gives 11 px, a line height of 11
            /// * 1.15 = 12.65 px and a top margin of 1.265 px.
            /// </summary>
            private void SetFontVars()
            {
                this.m_FontSizeInPixels = (this.m_Font.SizeInPoints * 11f) / 8.25f;
                this.m_LineHeight = this.m_FontSizeInPixels * 1.15f;
                this.m_TopMargin = this.m_LineHeight / 10f;
            }

            /// <summary>
            /// Links found by the last Draw, in the order their opening a tags appear; each run's
            /// LinkPos indexes this list.
            /// </summary>
            private ArrayList Links = new ArrayList();

            /// <summary>
            /// Hit-tests a point against the boxes that the last Draw stored for each link. Links
            /// are checked in document order and the first box containing the point wins; href and
            /// title are then copied out. If nothing matches, or Draw has not run, both outputs are
            /// empty strings and the result is false. Coordinates are in the same space as
            /// Rectangle.
            /// </summary>
            public bool IsLink(int x, int y, ref string href, ref string title)
            {
                href = "";
                title = "";
                for (int i = 0; i < this.Links.Count; i++)
                {
                    CGraphicA.LinkText.Link link = this.Links[i] as CGraphicA.LinkText.Link;
                    for (int j = 0; j < link.Rectangles.Count; j++)
                    {
                        if (((RectangleF)link.Rectangles[j]).Contains(x, y))
                        {
                            href = link.Href;
                            title = link.Title;
                            return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Parses Text, lays out its words and draws them, returning the lowest drawn line
            /// bottom in device coordinates, or 0 when there is nothing to draw. Phase one rewrites
            /// the markup and pulls the tags out into an array indexed by position in the tag-free
            /// text. Phase two walks the text between tags, building positioned runs and per-line
            /// metrics while a tag stack tracks the active styles. Phase three draws each run with
            /// alignment applied and records link boxes.
            /// </summary>
            public int Draw()
            {
                // Blank text, no Graphics or no Font returns 0 before Links is cleared, so boxes
                // from an earlier Draw stay available to IsLink.
                if (!m_AllowDraw || Text == null || Text.Trim() == "" || Graphics == null || m_Font == null) return 0;
                int totalheight = 0;
                // Links are rebuilt while the tags are parsed; their Rectangles are filled later
                // in the drawing pass.
                Links.Clear();
                string text = Text;
                CGraphicA.LinkText.HTMLTag[] array = new CGraphicA.LinkText.HTMLTag[0];
                MatchCollection mc;
                // HTML mode applies when HTMLOnly is set, or when the trimmed text starts with an
                // html opening tag and ends with a closing one; Singleline lets the middle span
                // several lines.
                if (this.HTMLOnly || Regex.IsMatch(text.Trim(), "^<html.*>.*</html.*>$", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                {
                    // Single letters n, c and f serve below as internal codes for br, center and
                    // span. Opening tags with those names already in the input are therefore
                    // removed first, so they cannot be read as breaks, centering or spans.
                    text = Regex.Replace(text, "<[ncf](\\s[^<]*>|>)", "", RegexOptions.IgnoreCase);
                    // Each br variant, such as <br/> or <br class=x>, becomes the internal <n>
                    // break code.
                    text = Regex.Replace(text, @"<br[^<]*>", "<n>", RegexOptions.IgnoreCase);
                    // center and span keep their attributes when renamed, so <span
                    // style='color:red'> becomes <f style='color:red'> and its style is still
                    // parsed later.
                    text = Regex.Replace(text, @"<(/?)center([^<]*)>", "<$1c$2>", RegexOptions.IgnoreCase);
                    text = Regex.Replace(text, @"<(/?)span([^<]*)>", "<$1f$2>", RegexOptions.IgnoreCase);
                    // Drops every opening tag whose name is not a single letter from a, b, u, i,
                    // n, c, p, s, f. This also removes the html wrapper itself and longer names
                    // such as body or strong.
                    text = Regex.Replace(text, @"<(?!/)(?![abuincpsf][\s/>])[^<]*>", "", RegexOptions.IgnoreCase);
                    // Drops closing tags other than the single-letter ones kept above. The list
                    // has no n, so a closing </n> is dropped too; </center> was already renamed to
                    // </c> and survives.
                    text = Regex.Replace(text, @"</(?![abuicpsf][\s>])[^<]*>", "", RegexOptions.IgnoreCase);
                    // After tag filtering, any run of whitespace, including newlines, becomes one
                    // space, so source line breaks do not break lines in HTML mode.
                    text = Regex.Replace(text, @"\s+", " ");
                    // &nbsp; becomes U+00A0 after the whitespace collapse, so it is neither
                    // collapsed nor used as a split point; words joined by it wrap as one word.
                    text = text.Replace("&nbsp;", Convert.ToChar(160).ToString());
                    // Where a kept tag sits between two spaces, the space after it is dropped: "a
                    // <b> c" becomes "a <b>c", so removing the tag leaves one space instead of
                    // two.
                    text = Regex.Replace(text, " (</?[abuincpsf][^<]*>) ", " $1", RegexOptions.IgnoreCase);
                    // Group 1 is the tag code with its optional slash; group 2 is everything up to
                    // the closing bracket, which holds the attributes.
                    mc = Regex.Matches(text, @"<(/?[abuincpsf])([^<]*)>", RegexOptions.IgnoreCase);
                }
                else
                {
                    // In plain mode each newline becomes a break code. A literal <n> typed in the
                    // text is also read as a break.
                    text = Regex.Replace(text, @"[\r]?\n", "<n>");
                    text = text.Trim();
                    // Only runs of ordinary spaces are collapsed here; tabs and other whitespace
                    // stay inside words.
                    text = Regex.Replace(text, @" +", " ");
                    // Only codes starting with n count as tags in plain mode; any other
                    // angle-bracket text is drawn as written.
                    mc = Regex.Matches(text, @"<(/?[n])([^<]*)>", RegexOptions.IgnoreCase);
                }

                // One HTMLTag per match, in text order, so the Index values never decrease.
                array = new CGraphicA.LinkText.HTMLTag[mc.Count];
                for (int j = 0; j < mc.Count; j++)
                {
                    // Each earlier match has already been removed, so IndexOf finds this tag at
                    // its position in the text with all previous tags gone. Example: "a<b>bc</b>d"
                    // gives <b> at 1, leaving "abc</b>d", then </b> at 3, leaving "abcd".
                    int index = text.IndexOf(mc[j].ToString());
                    text = text.Remove(index, mc[j].Length);
                    var tag = new CGraphicA.LinkText.HTMLTag()
                    {
                        Index = index,
                    };
                    string key;
                    // Maps the lower-cased code to a tag kind. Opening b, i, u, s and a set their
                    // style flag, while closing forms only set OpenTag to false. The break, p and
                    // f carry no style unless their attributes add one below.
                    switch (key = mc[j].Groups[1].ToString().ToLower())
                    {
                        case "n":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Br;
                            break;

                        // An opening a underlines by default and adds a new Link, so the n-th
                        // opening a owns Links[n - 1]. The layout loop counts opening a tags in
                        // the same order to set each run's LinkPos.
                        case "a":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.A;
                            tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            var ao = new CGraphicA.LinkText.Link();
                            // href and title are read only in quoted form, with single or double
                            // quotes; an unquoted or absent value leaves the empty default.
                            var match = Regex.Match(mc[j].Groups[2].ToString(), @"href\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                ao.Href = match.Groups[1].ToString();
                            }
                            match = Regex.Match(mc[j].Groups[2].ToString(), @"title\s*=\s*[""']([^""']*)[""']", RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                ao.Title = match.Groups[1].ToString();
                            }
                            this.Links.Add(ao);
                            break;

                        case "/a":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.A;
                            tag.OpenTag = false;
                            break;

                        case "b":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.B;
                            tag.Bold = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            break;

                        case "/b":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.B;
                            tag.OpenTag = false;
                            break;

                        case "u":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.U;
                            tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            break;

                        case "/u":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.U;
                            tag.OpenTag = false;
                            break;

                        case "i":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.I;
                            tag.Italic = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            break;

                        case "/i":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.I;
                            tag.OpenTag = false;
                            break;

                        case "c":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Center;
                            tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Center;
                            break;

                        case "/c":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Center;
                            tag.OpenTag = false;
                            break;

                        case "s":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.S;
                            tag.StrikeOut = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            break;

                        case "p":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.P;
                            break;

                        case "/p":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.P;
                            tag.OpenTag = false;
                            break;

                        case "/s":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.S;
                            tag.OpenTag = false;
                            break;

                        case "f":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Span;
                            break;

                        case "/f":
                            tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Span;
                            tag.OpenTag = false;
                            break;
                    }
                    // Style attributes are examined on any kept tag, opening or closing, whenever
                    // the word style appears in its attributes.
                    if (mc[j].Groups[2].ToString().ToLower().IndexOf("style") != -1)
                    {
                        // Accepts a color property anywhere in the style value, either as one of
                        // the listed names or as six hex digits with an optional #; three-digit
                        // values and other names do not match.
                        Match match=Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)color\s*:\s*(#?[0-9a-f]{6}|red|green|blue|black|white|yellow|gray)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            // ColorIsSet decides whether Color is used at all; the layout loop
                            // reads Color only from tags with this flag.
                            tag.ColorIsSet = true;
                            string value = match.Groups[1].ToString().ToLower();
                            switch (value)
                            {
                                case "red":
                                    tag.Color = Color.Red;
                                    break;
                                case "green":
                                    tag.Color = Color.Green;
                                    break;
                                case "blue":
                                    tag.Color = Color.Blue;
                                    break;
                                case "black":
                                    tag.Color = Color.Black;
                                    break;
                                case "white":
                                    tag.Color = Color.White;
                                    break;
                                case "yellow":
                                    tag.Color = Color.Yellow;
                                    break;
                                case "gray":
                                    tag.Color = Color.Gray;
                                    break;
                                default:
                                    // For hex values the last six characters are the digits, which
                                    // strips an optional #; the ff prefix makes the ARGB value
                                    // opaque. Example: #336699 becomes ff336699, that is red 0x33,
                                    // green 0x66 and blue 0x99.
                                    tag.Color = Color.FromArgb(int.Parse("ff" + value.Substring(value.Length - 6), NumberStyles.HexNumber));
                                    break;
                            }
                        }
                        // text-decoration may list several keywords. none clears underline and
                        // strike-through except on u and s tags, whose own effect it cannot
                        // remove. underline and line-through are applied afterwards, so "none
                        // underline" leaves only underline.
                        match=Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)text-decoration\s*:((?:\s*(?:underline|line-through|none))+)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            string decoration = match.Groups[1].ToString().ToLower();
                            if (decoration.IndexOf("none") != -1)
                            {
                                if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.U)
                                {
                                    tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                }
                                if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.S)
                                {
                                    tag.StrikeOut = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                }
                            }
                            if (decoration.IndexOf("underline") != -1)
                            {
                                tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            }
                            if (decoration.IndexOf("line-through") != -1)
                            {
                                tag.StrikeOut = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            }
                        }
                        // Same pattern for italics: none clears italic unless the tag is i, and
                        // italic sets it.
                        match=Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)font-style\s*:((?:\s*(?:italic|none))+)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            string fontStyleValue = match.Groups[1].ToString().ToLower();
                            if (fontStyleValue.IndexOf("none") != -1)
                            {
                                if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.I)
                                {
                                    tag.Italic = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                }
                            }
                            if (fontStyleValue.IndexOf("italic") != -1)
                            {
                                tag.Italic = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            }
                        }
                        // Same pattern for weight: normal clears bold unless the tag is b, and
                        // bold sets it; numeric weights do not match.
                        match=Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)font-weight\s*:((?:\s*(?:bold|normal))+)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            string fontWeight = match.Groups[1].ToString().ToLower();
                            if (fontWeight.IndexOf("normal") != -1)
                            {
                                if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.B)
                                {
                                    tag.Bold = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                }
                            }
                            if (fontWeight.IndexOf("bold") != -1)
                            {
                                tag.Bold = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                            }
                        }
                        // Alignment from style is taken only on p tags; on other tags text-align
                        // is ignored, and center tags get Center from their kind alone.
                        if (tag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.P)
                        {
                            match=Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)text-align\s*:\s*(left|right|center|justify)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                string alignValue = match.Groups[1].ToString().ToLower();
                                switch (alignValue)
                                {
                                    case "left":
                                        tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Left;
                                        break;
                                    case "right":
                                        tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Right;
                                        break;
                                    case "center":
                                        tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Center;
                                        break;
                                    case "justify":
                                        tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Justify;
                                        break;
                                    default:
                                        tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Inherit;
                                        break;
                                }
                            }
                        }
                    }

                    array[j] = tag;
                }

                // The text is drawn through GDI on this device context rather than through
                // Graphics methods. The context stays checked out until ReleaseHdc at the end, so
                // Graphics must not be used for drawing in between.
                var hdc = Graphics.GetHdc();
                // Mode 1 is the GDI transparent background mode, so the cell behind each glyph is
                // not filled.
                SetBkMode(hdc, 1);
                var textColor = ColorDefaultText;
                // Plain string per line, used to tell whether the current line is empty and
                // whether it ends in a space; the runs carry the actual positions.
                var lines = new StringCollection();
                lines.Add("");
                // Position in the stripped text where the previous tag sat; the text from here up
                // to the next tag's Index forms the next segment.
                var lastTagIndex = 0;
                // Horizontal pen position on the current line; it starts at Rectangle.Left and
                // returns there whenever a line closes.
                float currentX = Rectangle.Left;
                var fontFamily = m_Font.FontFamily;
                var fontSize = m_FontSizeInPixels;
                var defaultFontStyle = m_Font.Style;
                var currentFontStyle = defaultFontStyle;
                // The measurer selects fonts into its own hidden device context; widths come from
                // that context, and drawing later selects the same font handle into hdc.
                var measure = new CGraphicA.StrMeasure();
                measure.SetFont(fontFamily, fontSize, currentFontStyle);
                var defaultEasyTextAlign = CGraphicA.LinkText.HTMLTag.TextAlign.Left;
                var currentEasyTextAlign = defaultEasyTextAlign;
                // Opening tags are pushed here and never popped; a closing tag renames the nearest
                // matching entry to Noname instead. Entries are the same objects as in array, so a
                // closed tag also drops out of the backward color and alignment searches. The
                // array holds up to 1024 opening tags per call.
                var mTagsStack = new CGraphicA.LinkText.HTMLTag[1024];
                var mStackSize = 0;
                // Number of opening a tags seen so far; while linked is true, runs point at
                // Links[linkIndex - 1].
                var linkIndex = 0;
                var linked = false;
                CGraphicA.LinkText.HTMLTag currentTag = null;
                var tagsTextCount = array.Length;
                // Positioned runs: each placed word and each kept space becomes one EasyText with
                // its line number, left edge, width, font and color.
                var easyTexts = new ArrayList();
                // Per line, lineSpaceCounts holds the number of spaces and lineSlacks holds the free
                // width left on the right. Both are indexed by line number when drawing.
                var lineSpaceCounts = new ArrayList();
                var lineSlacks = new ArrayList();
                var spaceCount = 0;
                // Runs once per tag, plus once more for the text after the last tag. Each pass
                // lays out the segment before array[k] with the styles in force, then applies
                // array[k] to the state used by the next segment.
                for (var k = 0; k <= tagsTextCount; k++)
                {
                    string segment;
                    if (k < tagsTextCount)
                    {
                        currentTag = array[k];
                        var index = currentTag.Index;
                        segment = text.Substring(lastTagIndex, index - lastTagIndex);
                        lastTagIndex = index;
                    }
                    else
                    {
                        segment = text.Substring(lastTagIndex);
                    }
                    // Splitting on single spaces makes each space a boundary between pieces: "ab
                    // cd" gives ab and cd, and a leading space gives an empty first piece. U+00A0
                    // does not split.
                    var words = segment.Split(new[]
                    {
                        ' '
                    });
                    for (var l = 0; l < words.Length; l++)
                    {
                        var word = words[l];
                        if (!(word == ""))
                        {
                            // The width is the sum of per-character advance widths in the current
                            // font, with no kerning.
                            var wordWidth = measure.StrLen(word);
                            // A word goes on the current line if the line is empty or the word
                            // ends strictly before Rectangle.Right. An empty line accepts any
                            // word, so a word wider than the box sits alone on its line and
                            // extends past the right edge.
                            if (lines[lines.Count - 1].Length == 0 || currentX + wordWidth < Rectangle.Right)
                            {
                                lines[lines.Count - 1] += word;
                                var easyText = new CGraphicA.LinkText.EasyText();
                                easyText.Color = textColor;
                                easyText.Text = word;
                                easyText.Left = currentX;
                                easyText.Line = lines.Count - 1;
                                easyText.Top = m_LineHeight * easyText.Line + Rectangle.Top;
                                easyText.Width = wordWidth;
                                easyText.FontStyle = currentFontStyle;
                                easyText.FontFamily = fontFamily;
                                easyText.FontSize = fontSize;
                                // SpaceCount is the number of spaces already placed before this
                                // word on its line; justified drawing shifts the word by that
                                // share of the line's slack.
                                easyText.SpaceCount = spaceCount;
                                easyText.Align = currentEasyTextAlign;
                                if (linked)
                                {
                                    easyText.LinkPos = linkIndex - 1;
                                }
                                easyTexts.Add(easyText);
                                currentX += wordWidth;
                            }
                            else
                            {
                                // Wraps: a new line starts, trailing space runs are removed from
                                // the line being closed, and that line's slack and space count are
                                // recorded. Example: Right is 280 and the last word ends at 271,
                                // followed by a space of width 3 that ends at 274. The space is
                                // removed, currentX drops back to 271 and the slack stored is 9.
                                lines.Add("");
                                // Removes space runs from the end of easyTexts back to the last
                                // word; setting n to -1 ends the loop at the first non-space run.
                                // The same loop closes lines at each line break in Draw.
                                for (var n = easyTexts.Count - 1; n >= 0; n--)
                                {
                                    var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                    if (trailingRun.Text != " ")
                                    {
                                        n = -1;
                                        continue;
                                    }
                                    spaceCount--;
                                    currentX -= trailingRun.Width;
                                    easyTexts.Remove(trailingRun);
                                }
                                // The slack is measured after trailing spaces are removed, so it
                                // is the real free width to the right of the last word.
                                lineSlacks.Add(Rectangle.Right - currentX);
                                lineSpaceCounts.Add(spaceCount);
                                spaceCount = 0;
                                currentX = Rectangle.Left;
                                lines[lines.Count - 1] += word;
                                var wrappedRun = new CGraphicA.LinkText.EasyText();
                                wrappedRun.Color = textColor;
                                wrappedRun.Text = word;
                                wrappedRun.Left = currentX;
                                wrappedRun.Line = lines.Count - 1;
                                wrappedRun.Top = m_LineHeight * wrappedRun.Line + Rectangle.Top;
                                wrappedRun.Width = wordWidth;
                                wrappedRun.FontStyle = currentFontStyle;
                                wrappedRun.FontFamily = fontFamily;
                                wrappedRun.FontSize = fontSize;
                                // First run of a new line: no spaces precede it and its left edge
                                // is Rectangle.Left.
                                wrappedRun.SpaceCount = 0;
                                wrappedRun.Align = currentEasyTextAlign;
                                if (linked)
                                {
                                    wrappedRun.LinkPos = linkIndex - 1;
                                }
                                easyTexts.Add(wrappedRun);
                                currentX += wordWidth;
                            }
                        }
                        // The last piece of a split has no space after it within this segment, so
                        // no space run is added.
                        if (l >= words.Length - 1) continue;
                        // A leading space on an empty line is skipped, so lines do not start with
                        // a space.
                        if (word == "" && (l == 0) && (lines[lines.Count - 1].Length == 0)) continue;
                        // A space is added only if the line does not already end in one, so spaces
                        // on both sides of a tag or around an empty piece still produce a single
                        // space.
                        if (lines[lines.Count - 1][lines[lines.Count - 1].Length - 1] != ' ')
                        {
                            var spaceWidth = measure.CharLen(' ');
                            lines[lines.Count - 1] += ' ';
                            // The count includes this space, so the word after it carries the same
                            // count and moves by the same justification shift; the count resets
                            // whenever a line closes.
                            spaceCount++;
                            var spaceRun = new CGraphicA.LinkText.EasyText();
                            spaceRun.Color = textColor;
                            spaceRun.Text = " ";
                            spaceRun.Left = currentX;
                            spaceRun.Line = lines.Count - 1;
                            spaceRun.Top = m_LineHeight * spaceRun.Line + Rectangle.Top;
                            spaceRun.Width = spaceWidth;
                            spaceRun.FontStyle = currentFontStyle;
                            spaceRun.FontFamily = fontFamily;
                            spaceRun.FontSize = fontSize;
                            spaceRun.SpaceCount = spaceCount;
                            spaceRun.Align = currentEasyTextAlign;
                            if (linked)
                            {
                                spaceRun.LinkPos = linkIndex - 1;
                            }
                            easyTexts.Add(spaceRun);
                            currentX += spaceWidth;
                        }
                    }
                    // Nothing follows the last segment, so the final pass stops here, before any
                    // tag handling.
                    if (k >= tagsTextCount) continue;
                    if (currentTag.OpenTag)
                    {
                        switch (currentTag.Tagname)
                        {
                            // A break closes the line even when it is empty, so consecutive breaks
                            // produce blank lines. In justified text the line before a break gets
                            // slack 0 and is drawn at its natural positions, unstretched.
                            case CGraphicA.LinkText.HTMLTag.TagName.Br:
                                lines.Add("");
                                for (var n = easyTexts.Count - 1; n >= 0; n--)
                                {
                                    var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                    if (trailingRun.Text != " ")
                                    {
                                        n = -1;
                                        continue;
                                    }
                                    spaceCount--;
                                    currentX -= trailingRun.Width;
                                    easyTexts.Remove(trailingRun);
                                }
                                if (currentEasyTextAlign == CGraphicA.LinkText.HTMLTag.TextAlign.Justify)
                                {
                                    lineSlacks.Add(0f);
                                }
                                else
                                {
                                    lineSlacks.Add(Rectangle.Right - currentX);
                                }
                                lineSpaceCounts.Add(spaceCount);
                                spaceCount = 0;
                                currentX = Rectangle.Left;
                                break;

                            // An opening a enters link mode and advances linkIndex, so the next
                            // runs point at the Link created for this tag during parsing.
                            case CGraphicA.LinkText.HTMLTag.TagName.A:
                                mTagsStack[mStackSize++] = currentTag;
                                linkIndex++;
                                linked = true;
                                break;

                            // A block start closes the current line only if it holds
                            // non-whitespace text, so a center tag at the top or right after a
                            // break adds no blank line.
                            case CGraphicA.LinkText.HTMLTag.TagName.Center:
                                if (lines[lines.Count - 1].Trim() != "")
                                {
                                    lines.Add("");
                                    for (var n = easyTexts.Count - 1; n >= 0; n--)
                                    {
                                        var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                        if (trailingRun.Text != " ")
                                        {
                                            n = -1;
                                            continue;
                                        }
                                        spaceCount--;
                                        currentX -= trailingRun.Width;
                                        easyTexts.Remove(trailingRun);
                                    }
                                    lineSlacks.Add(Rectangle.Right - currentX);
                                    lineSpaceCounts.Add(spaceCount);
                                }
                                spaceCount = 0;
                                currentX = Rectangle.Left;
                                mTagsStack[mStackSize++] = currentTag;
                                break;

                            // An opening p breaks lines like center; its alignment, if any, comes
                            // from its text-align style through the backward search below.
                            case CGraphicA.LinkText.HTMLTag.TagName.P:
                                if (lines[lines.Count - 1].Trim() != "")
                                {
                                    lines.Add("");
                                    for (var n = easyTexts.Count - 1; n >= 0; n--)
                                    {
                                        var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                        if (trailingRun.Text != " ")
                                        {
                                            n = -1;
                                            continue;
                                        }
                                        spaceCount--;
                                        currentX -= trailingRun.Width;
                                        easyTexts.Remove(trailingRun);
                                    }
                                    lineSlacks.Add(Rectangle.Right - currentX);
                                    lineSpaceCounts.Add(spaceCount);
                                }
                                spaceCount = 0;
                                currentX = Rectangle.Left;
                                mTagsStack[mStackSize++] = currentTag;
                                break;

                            // Inline tags only affect style; they are pushed so that the style
                            // recomputation below sees them.
                            case CGraphicA.LinkText.HTMLTag.TagName.B:
                            case CGraphicA.LinkText.HTMLTag.TagName.I:
                            case CGraphicA.LinkText.HTMLTag.TagName.S:
                            case CGraphicA.LinkText.HTMLTag.TagName.U:
                            case CGraphicA.LinkText.HTMLTag.TagName.Span:
                                mTagsStack[mStackSize++] = currentTag;
                                break;
                        }
                    }
                    else
                    {
                        // A closing a leaves link mode, so the following runs keep LinkPos -1.
                        if (currentTag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.A)
                        {
                            linked = false;
                        }
                        // Closing a block always closes the line, even an empty one. The last line
                        // of a justified paragraph gets slack 0 so it is not stretched.
                        if (currentTag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.Center || currentTag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.P)
                        {
                            lines.Add("");
                            for (var n = easyTexts.Count - 1; n >= 0; n--)
                            {
                                var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                if (trailingRun.Text != " ")
                                {
                                    n = -1;
                                    continue;
                                }
                                spaceCount--;
                                currentX -= trailingRun.Width;
                                easyTexts.Remove(trailingRun);
                            }
                            if (currentEasyTextAlign == CGraphicA.LinkText.HTMLTag.TextAlign.Justify)
                            {
                                lineSlacks.Add(0f);
                            }
                            else
                            {
                                lineSlacks.Add(Rectangle.Right - currentX);
                            }
                            lineSpaceCounts.Add(spaceCount);
                            spaceCount = 0;
                            currentX = Rectangle.Left;
                        }
                        // Marks the most recent stack entry of the same kind as closed. An
                        // unmatched closing tag changes nothing, and tags closed out of order
                        // still close the latest entry of their own kind; the stack size does not
                        // shrink.
                        for (var stackIndex = mStackSize - 1; stackIndex >= 0; stackIndex--)
                        {
                            if (mTagsStack[stackIndex].Tagname != currentTag.Tagname) continue;
                            mTagsStack[stackIndex].Tagname = CGraphicA.LinkText.HTMLTag.TagName.Noname;
                            
                            break;
                        }
                    }
                    // Recomputes the style from scratch. It starts from the Font's own style and
                    // applies each open tag from outermost to innermost, Set adding a flag and
                    // Unset removing it, so the innermost tag wins. Example: a Regular font with
                    // <b> and then <f style='font-weight:normal'> turns Bold on and then off,
                    // giving Regular.
                    var fontStyle = defaultFontStyle;
                    for (var stackIndex = 0; stackIndex < mStackSize; stackIndex++)
                    {
                        if (mTagsStack[stackIndex].Tagname == CGraphicA.LinkText.HTMLTag.TagName.Noname) continue;
                        if (mTagsStack[stackIndex].Bold == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                        {
                            fontStyle |= FontStyle.Bold;
                        }
                        else
                        {
                            if (mTagsStack[stackIndex].Bold == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                            {
                                fontStyle &= FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout;
                            }
                        }
                        if (mTagsStack[stackIndex].Italic == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                        {
                            fontStyle |= FontStyle.Italic;
                        }
                        else
                        {
                            if (mTagsStack[stackIndex].Italic == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                            {
                                fontStyle &= FontStyle.Bold | FontStyle.Underline | FontStyle.Strikeout;
                            }
                        }
                        if (mTagsStack[stackIndex].Underline == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                        {
                            fontStyle |= FontStyle.Underline;
                        }
                        else
                        {
                            if (mTagsStack[stackIndex].Underline == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                            {
                                fontStyle &= FontStyle.Bold | FontStyle.Italic | FontStyle.Strikeout;
                            }
                        }
                        if (mTagsStack[stackIndex].StrikeOut == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                        {
                            fontStyle |= FontStyle.Strikeout;
                        }
                        else
                        {
                            if (mTagsStack[stackIndex].StrikeOut == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                            {
                                fontStyle &= FontStyle.Bold | FontStyle.Italic | FontStyle.Underline;
                            }
                        }
                    }
                    // The measurer switches fonts only when the style really changes; the handles
                    // themselves are cached by family, size and style.
                    if (fontStyle != currentFontStyle)
                    {
                        currentFontStyle = fontStyle;
                        measure.SetFont(fontFamily, fontSize, currentFontStyle);
                    }
                    // An opening a switches to its own style color, or to ColorDefaultLink. For
                    // any other tag the color comes from the nearest tag at or before this one
                    // that has a color and has not been closed on the stack. If there is none,
                    // ColorDefaultText applies.
                    if (currentTag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.A && currentTag.OpenTag)
                    {
                        if (currentTag.ColorIsSet)
                        {
                            textColor = currentTag.Color;
                        }
                        else
                        {
                            textColor = ColorDefaultLink;
                        }
                    }
                    else
                    {
                        int colorTagIndex;
                        for (colorTagIndex = k; colorTagIndex >= 0; colorTagIndex--)
                        {
                            if (array[colorTagIndex].ColorIsSet && array[colorTagIndex].Tagname != CGraphicA.LinkText.HTMLTag.TagName.Noname)
                            {
                                break;
                            }
                        }
                        if (colorTagIndex < 0)
                        {
                            textColor = ColorDefaultText;
                        }
                        else
                        {
                            textColor = array[colorTagIndex].Color;
                        }
                    }
                    // Alignment uses the same backward search: the nearest tag with an explicit
                    // alignment that has not been closed, else Left. Only c tags and p tags with
                    // text-align carry one.
                    int alignTagIndex;
                    for (alignTagIndex = k; alignTagIndex >= 0; alignTagIndex--)
                    {
                        if (array[alignTagIndex].Align != CGraphicA.LinkText.HTMLTag.TextAlign.Inherit && array[alignTagIndex].Tagname != CGraphicA.LinkText.HTMLTag.TagName.Noname)
                        {
                            break;
                        }
                    }
                    if (alignTagIndex < 0)
                    {
                        currentEasyTextAlign = defaultEasyTextAlign;
                    }
                    else
                    {
                        currentEasyTextAlign = array[alignTagIndex].Align;
                    }
                }
                // After the last segment the final line closes the same way: trailing spaces go
                // and its slack is recorded, 0 when justified so the last line is not stretched.
                for (var n = easyTexts.Count - 1; n >= 0; n--)
                {
                    var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                    if (trailingRun.Text != " ")
                    {
                        n = -1;
                        continue;
                    }
                    spaceCount--;
                    currentX -= trailingRun.Width;
                    easyTexts.Remove(trailingRun);
                }
                if (currentEasyTextAlign == CGraphicA.LinkText.HTMLTag.TextAlign.Justify)
                {
                    lineSlacks.Add(0f);
                }
                else
                {
                    lineSlacks.Add(Rectangle.Right - currentX);
                }
                lineSpaceCounts.Add(spaceCount);
                // Drawing pass over all runs in layout order; each run's line index selects its
                // slack and space count.
                for (var runIndex = 0; runIndex < easyTexts.Count; runIndex++)
                {
                    var run = easyTexts[runIndex] as CGraphicA.LinkText.EasyText;
                    // ArrayList stores boxed values, so these casts must match the types added:
                    // int counts and float slacks.
                    var lineSpaceCount = (int)lineSpaceCounts[run.Line];
                    var lineSlack = (float)lineSlacks[run.Line];
                    // Makes the run's font the measurer's current handle, which DrawString then
                    // selects into hdc, so each run is drawn in its own style.
                    measure.SetFont(run.FontFamily, run.FontSize, run.FontStyle);
                    var drawTop = run.Top - m_TopMargin;
                    // The result is the largest truncated line bottom, for example 18 + 12 = 30
                    // for that first line. It is therefore a y coordinate that includes
                    // Rectangle.Top, not a height measured from it.
                    var lineBottom = (int)drawTop + (int)m_LineHeight;
                    if (lineBottom > totalheight)
                    {
                        totalheight = lineBottom;
                    }
                    // Left uses the layout positions as they are, Right shifts each run by the
                    // line's slack and Center by half of it, and Justify spreads the slack over
                    // the line's spaces.
                    switch (run.Align)
                    {
                        case CGraphicA.LinkText.HTMLTag.TextAlign.Left:
                            measure.DrawString(hdc, run.Text, run.Color, run.Left, drawTop);
                            if (run.LinkPos != -1)
                            {
                                var link = Links[run.LinkPos] as CGraphicA.LinkText.Link;
                                link.Rectangles.Add(new RectangleF(run.Left, drawTop, run.Width, m_LineHeight));
                            }
                            break;

                        // Shifting by the slack puts the right end of the trimmed line on
                        // Rectangle.Right.
                        case CGraphicA.LinkText.HTMLTag.TextAlign.Right:
                            measure.DrawString(hdc, run.Text, run.Color, lineSlack + run.Left, drawTop);
                            if (run.LinkPos != -1)
                            {
                                CGraphicA.LinkText.Link link = Links[run.LinkPos] as CGraphicA.LinkText.Link;
                                link.Rectangles.Add(new RectangleF(lineSlack + run.Left, drawTop, run.Width, m_LineHeight));
                            }
                            break;

                        // A line with no spaces cannot be spread, so it is drawn at its layout
                        // positions.
                        case CGraphicA.LinkText.HTMLTag.TextAlign.Justify:
                            if (lineSpaceCount == 0)
                            {
                                measure.DrawString(hdc, run.Text, run.Color, run.Left, drawTop);
                                if (run.LinkPos != -1)
                                {
                                    var link = Links[run.LinkPos] as CGraphicA.LinkText.Link;
                                    link.Rectangles.Add(new RectangleF(run.Left, drawTop, run.Width, m_LineHeight));
                                }
                            }
                            else
                            {
                                // Each run moves right by slack * SpaceCount / lineSpaceCount.
                                // Example: with slack 30 and 3 spaces, words after the first,
                                // second and third space shift by 10, 20 and 30, so the last word
                                // ends at Rectangle.Right. A widened space is painted by repeating
                                // the space glyph across the gap, so underline and strike-out run
                                // through it.
                                if (run.Text == " ")
                                {
                                    float gapLeft;
                                    // With no previous run, or one on another line, the gap
                                    // filling starts from x = 0.
                                    if (runIndex == 0)
                                    {
                                        gapLeft = 0f;
                                    }
                                    else
                                    {
                                        var previousRun = easyTexts[runIndex - 1] as CGraphicA.LinkText.EasyText;

                                        if (previousRun.Line != run.Line)
                                        {
                                            gapLeft = 0f;
                                        }
                                        else
                                        {
                                            // End of the previous run after its own justification
                                            // shift, which is where the gap before this space
                                            // begins.
                                            gapLeft = previousRun.Left + ((lineSlack * previousRun.SpaceCount) / lineSpaceCount) + previousRun.Width;
                                        }
                                    }
                                    float shiftedLeft = run.Left + ((lineSlack * run.SpaceCount) / lineSpaceCount);
                                    var spaceX = gapLeft;
                                    // Draws space glyphs in steps of run.Width until the shifted
                                    // position is reached, then one more exactly there, so the gap
                                    // is covered up to the next word.
                                    while (spaceX < shiftedLeft)
                                    {
                                        measure.DrawString(hdc, run.Text, run.Color, spaceX, drawTop);
                                        spaceX = spaceX + run.Width;
                                    }
                                    measure.DrawString(hdc, run.Text, run.Color, shiftedLeft, drawTop);
                                    
                                    if (run.LinkPos != -1)
                                    {
                                        var link = Links[run.LinkPos] as CGraphicA.LinkText.Link;
                                       
                                        // The link box for a space covers the whole widened gap,
                                        // so a point between two linked words still hits the link.
                                        link.Rectangles.Add(new RectangleF(gapLeft, drawTop, run.Width + shiftedLeft - gapLeft, m_LineHeight));
                                    }
                                }
                                else
                                {
                                    // Words are drawn at the shifted position, and the link box
                                    // uses the same offset so hit-testing matches the drawn text.
                                    measure.DrawString(hdc, run.Text, run.Color, run.Left + ((lineSlack * run.SpaceCount) / lineSpaceCount), drawTop);
                                    if (run.LinkPos != -1)
                                    {
                                        var link = Links[run.LinkPos] as CGraphicA.LinkText.Link;
                                        

                                        link.Rectangles.Add(new RectangleF(run.Left + ((lineSlack * run.SpaceCount) / lineSpaceCount), drawTop, run.Width, m_LineHeight));
                                    }
                                }
                            }
                            break;

                        // Half the slack on the left centers the trimmed line between
                        // Rectangle.Left and Rectangle.Right.
                        case CGraphicA.LinkText.HTMLTag.TextAlign.Center:
                            measure.DrawString(hdc, run.Text, run.Color, run.Left + (lineSlack / 2f), drawTop);
                            if (run.LinkPos != -1)
                            {
                                var link = Links[run.LinkPos] as CGraphicA.LinkText.Link;
                                

                                link.Rectangles.Add(new RectangleF((lineSlack / 2f) + run.Left, drawTop, run.Width, m_LineHeight));
                            }
                            break;
                    }
                }
                // Font handles made by the measurer stay in its static cache; only its hidden
                // bitmap and context are released here.
                measure.Dispose();
                // Returns the device context to Graphics, which can be used for other drawing
                // again after this.
                Graphics.ReleaseHdc(hdc);
                return totalheight;
            }

            /// <summary>
            /// Predicts the height Draw needs by running the same markup rewrite and word wrapping
            /// without drawing, then multiplying the line count by m_LineHeight. It needs only Font
            /// and Text, not Graphics, and returns 0 for blank text, no font or any exception.
            /// Example: three lines at 8.25 pt give 3 * 12.65 = 37.95. Its steps mirror Draw, so a
            /// change to wrapping in one must be repeated in the other for the two to agree.
            /// </summary>
            public float TextHeight()
            {
                try
                {
                    if (Text == null || Text.Trim() == "" || m_Font == null) return 0f;
                    
                    var text = Text;
                    var array = new CGraphicA.LinkText.HTMLTag[0];

                    MatchCollection mc;

                    // Same rewrite rules as Draw, so the same tags and words come out.
                    if (this.HTMLOnly || Regex.IsMatch(text.Trim(), "^<html.*>.*</html.*>$", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                    {
                        text = Regex.Replace(text, "<[ncf](\\s[^<]*>|>)", "", RegexOptions.IgnoreCase);
                        text = Regex.Replace(text, @"<br[^<]*>", "<n>", RegexOptions.IgnoreCase);
                        text = Regex.Replace(text, @"<(/?)center([^<]*)>", "<$1c$2>", RegexOptions.IgnoreCase);
                        text = Regex.Replace(text, @"<(/?)span([^<]*)>", "<$1f$2>", RegexOptions.IgnoreCase);
                        text = Regex.Replace(text, @"<(?!/)(?![abuincpsf][\s/>])[^<]*>", "", RegexOptions.IgnoreCase);
                        text = Regex.Replace(text, @"</(?![abuicpsf][\s>])[^<]*>", "", RegexOptions.IgnoreCase);
                        text = Regex.Replace(text, @"\s+", " ");
                        text = text.Replace("&nbsp;", Convert.ToChar(160).ToString());
                        text = Regex.Replace(text, " (</?[abuincpsf][^<]*>) ", " $1", RegexOptions.IgnoreCase);
                        mc = Regex.Matches(text, @"<(/?[abuincpsf])([^<]*)>", RegexOptions.IgnoreCase);
                    }
                    else
                    {
                        text = Regex.Replace(text, @"[\r]?\n", "<n>");
                        text = text.Trim();
                        text = Regex.Replace(text, @" +", " ");
                        mc = Regex.Matches(text, @"<(/?[n])([^<]*)>", RegexOptions.IgnoreCase);
                    }

                    // Tags are parsed as in Draw, except that colors are not read and no Link
                    // objects are made. Styles are still kept because bold or italic changes word
                    // widths and therefore wrapping.
                    array = new CGraphicA.LinkText.HTMLTag[mc.Count];
                    for (var j = 0; j < mc.Count; j++)
                    {
                        var index = text.IndexOf(mc[j].ToString());
                        text = text.Remove(index, mc[j].Length);
                        var tag = new CGraphicA.LinkText.HTMLTag()
                        {
                            Index = index,
                        };
                        string key;
                        switch (key = mc[j].Groups[1].ToString().ToLower())
                        {
                            case "n":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Br;
                                break;

                            case "a":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.A;
                                tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                break;

                            case "/a":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.A;
                                tag.OpenTag = false;
                                break;

                            case "b":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.B;
                                tag.Bold = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                break;

                            case "/b":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.B;
                                tag.OpenTag = false;
                                break;

                            case "u":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.U;
                                tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                break;

                            case "/u":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.U;
                                tag.OpenTag = false;
                                break;

                            case "i":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.I;
                                tag.Italic = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                break;

                            case "/i":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.I;
                                tag.OpenTag = false;
                                break;

                            case "c":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Center;
                                tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Center;
                                break;

                            case "/c":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Center;
                                tag.OpenTag = false;
                                break;

                            case "s":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.S;
                                tag.StrikeOut = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                break;

                            case "p":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.P;
                                break;

                            case "/p":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.P;
                                tag.OpenTag = false;
                                break;

                            case "/s":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.S;
                                tag.OpenTag = false;
                                break;

                            case "f":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Span;
                                break;

                            case "/f":
                                tag.Tagname = CGraphicA.LinkText.HTMLTag.TagName.Span;
                                tag.OpenTag = false;
                                break;
                        }
                        if (mc[j].Groups[2].ToString().ToLower().IndexOf("style") != -1)
                        {
                            var match = Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)text-decoration\s*:((?:\s*(?:underline|line-through|none))+)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                var decoration = match.Groups[1].ToString().ToLower();
                                if (decoration.IndexOf("none") != -1)
                                {
                                    if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.U)
                                    {
                                        tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                    }
                                    if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.S)
                                    {
                                        tag.StrikeOut = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                    }
                                }
                                if (decoration.IndexOf("underline") != -1)
                                {
                                    tag.Underline = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                }
                                if (decoration.IndexOf("line-through") != -1)
                                {
                                    tag.StrikeOut = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                }
                            }
                            match = Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)font-style\s*:((?:\s*(?:italic|none))+)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                var fontStyleValue = match.Groups[1].ToString().ToLower();
                                if (fontStyleValue.IndexOf("none") != -1)
                                {
                                    if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.I)
                                    {
                                        tag.Italic = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                    }
                                }
                                if (fontStyleValue.IndexOf("italic") != -1)
                                {
                                    tag.Italic = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                }
                            }
                            match = Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)font-weight\s*:((?:\s*(?:bold|normal))+)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                            if (match.Success)
                            {
                                string fontWeight = match.Groups[1].ToString().ToLower();
                                if (fontWeight.IndexOf("normal") != -1)
                                {
                                    if (tag.Tagname != CGraphicA.LinkText.HTMLTag.TagName.B)
                                    {
                                        tag.Bold = CGraphicA.LinkText.HTMLTag.AttrValue.Unset;
                                    }
                                }
                                if (fontWeight.IndexOf("bold") != -1)
                                {
                                    tag.Bold = CGraphicA.LinkText.HTMLTag.AttrValue.Set;
                                }
                            }
                            if (tag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.P)
                            {
                                match = Regex.Match(mc[j].Groups[2].ToString(), @"style\s*=\s*[""'](?:[^""']*\s+|[^""']*;\s*|\s*)text-align\s*:\s*(left|right|center|justify)(?:\s+[^""']*|\s*;[^""']*|\s*)[""']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                                if (match.Success)
                                {
                                    var alignValue = match.Groups[1].ToString().ToLower();
                                    switch (alignValue)
                                    {
                                        case "left":
                                            tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Left;
                                            break;
                                        case "right":
                                            tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Right;
                                            break;
                                        case "center":
                                            tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Center;
                                            break;
                                        case "justify":
                                            tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Justify;
                                            break;
                                        default:
                                            tag.Align = CGraphicA.LinkText.HTMLTag.TextAlign.Inherit;
                                            break;
                                    }
                                }
                            }
                        }

                        array[j] = tag;
                    }

                    // Same layout state as Draw, without link tracking.
                    var textColor = ColorDefaultText;
                    var lines = new StringCollection();
                    lines.Add("");
                    var lastTagIndex = 0;
                    float currentX = Rectangle.Left;
                    var fontFamily = m_Font.FontFamily;
                    var fontSize = m_FontSizeInPixels;
                    var defaultFontStyle = m_Font.Style;
                    var currentFontStyle = defaultFontStyle;
                    var measure = new CGraphicA.StrMeasure();
                    measure.SetFont(fontFamily, fontSize, currentFontStyle);
                    var defaultEasyTextAlign = CGraphicA.LinkText.HTMLTag.TextAlign.Left;
                    var currentEasyTextAlign = defaultEasyTextAlign;
                    var mTagsStack = new CGraphicA.LinkText.HTMLTag[1024];
                    var mStackSize = 0;
                    CGraphicA.LinkText.HTMLTag currentTag = null;
                    var tagsTextCount = array.Length;
                    var easyTexts = new ArrayList();
                    var lineSpaceCounts = new ArrayList();
                    var lineSlacks = new ArrayList();
                    var spaceCount = 0;
                    // Same layout loop as Draw, minus the color and link bookkeeping.
                    for (var k = 0; k <= tagsTextCount; k++)
                    {
                        string segment;
                        if (k < tagsTextCount)
                        {
                            currentTag = array[k];
                            var index = currentTag.Index;
                            segment = text.Substring(lastTagIndex, index - lastTagIndex);
                            lastTagIndex = index;
                        }
                        else
                        {
                            segment = text.Substring(lastTagIndex);
                        }
                        var words = segment.Split(new[]
                        {
                            ' '
                        });
                        for (var l = 0; l < words.Length; l++)
                        {
                            var word = words[l];
                            if (!(word == ""))
                            {
                                var wordWidth = measure.StrLen(word);
                                if (lines[lines.Count - 1].Length == 0 || currentX + wordWidth < Rectangle.Right)
                                {
                                    lines[lines.Count - 1] += word;

                                    var easyText = new CGraphicA.LinkText.EasyText();
                                    easyText.Color = textColor;
                                    easyText.Text = word;
                                    easyText.Left = currentX;
                                    easyText.Line = lines.Count - 1;
                                    easyText.Top = m_LineHeight * easyText.Line + Rectangle.Top;
                                    easyText.Width = wordWidth;
                                    easyText.FontStyle = currentFontStyle;
                                    easyText.FontFamily = fontFamily;
                                    easyText.FontSize = fontSize;
                                    easyText.SpaceCount = spaceCount;
                                    easyText.Align = currentEasyTextAlign;
                                    
                                    easyTexts.Add(easyText);
                                    currentX += wordWidth;
                                }
                                else
                                {
                                    lines.Add("");
                                    for (var n = easyTexts.Count - 1; n >= 0; n--)
                                    {
                                        var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                        if (trailingRun.Text != " ")
                                        {
                                            n = -1;
                                            continue;
                                        }
                                        
                                        spaceCount--;
                                        currentX -= trailingRun.Width;
                                        easyTexts.Remove(trailingRun);
                                    }

                                    lineSlacks.Add(Rectangle.Right - currentX);
                                    lineSpaceCounts.Add(spaceCount);
                                    spaceCount = 0;
                                    currentX = Rectangle.Left;
                                    lines[lines.Count - 1] += word;
                                    var wrappedRun = new CGraphicA.LinkText.EasyText();
                                    wrappedRun.Color = textColor;
                                    wrappedRun.Text = word;
                                    wrappedRun.Left = currentX;
                                    wrappedRun.Line = lines.Count - 1;
                                    wrappedRun.Top = m_LineHeight * wrappedRun.Line + Rectangle.Top;
                                    wrappedRun.Width = wordWidth;
                                    wrappedRun.FontStyle = currentFontStyle;
                                    wrappedRun.FontFamily = fontFamily;
                                    wrappedRun.FontSize = fontSize;
                                    wrappedRun.SpaceCount = 0;
                                    wrappedRun.Align = currentEasyTextAlign;
                                    
                                    easyTexts.Add(wrappedRun);
                                    currentX += wordWidth;
                                }
                            }
                            if (l >= words.Length - 1) continue;
                            if (word == "" && (l == 0) && (lines[lines.Count - 1].Length == 0)) continue;
                            if (lines[lines.Count - 1][lines[lines.Count - 1].Length - 1] != ' ')
                            {
                                var spaceWidth = measure.CharLen(' ');
                                lines[lines.Count - 1] += ' ';
                                spaceCount++;
                                var spaceRun = new CGraphicA.LinkText.EasyText();
                                spaceRun.Color = textColor;
                                spaceRun.Text = " ";
                                spaceRun.Left = currentX;
                                spaceRun.Line = lines.Count - 1;
                                spaceRun.Top = m_LineHeight * spaceRun.Line + Rectangle.Top;
                                spaceRun.Width = spaceWidth;
                                spaceRun.FontStyle = currentFontStyle;
                                spaceRun.FontFamily = fontFamily;
                                spaceRun.FontSize = fontSize;
                                spaceRun.SpaceCount = spaceCount;
                                spaceRun.Align = currentEasyTextAlign;
                                
                                easyTexts.Add(spaceRun);
                                currentX += spaceWidth;
                            }
                        }
                        if (k < tagsTextCount)
                        {
                            if (currentTag.OpenTag)
                            {
                                switch (currentTag.Tagname)
                                {
                                    case CGraphicA.LinkText.HTMLTag.TagName.Br:
                                        lines.Add("");
                                        for (var n = easyTexts.Count - 1; n >= 0; n--)
                                        {
                                            var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                            if (trailingRun.Text != " ")
                                            {
                                                n = -1;
                                                continue;
                                            }
                                            spaceCount--;
                                            currentX -= trailingRun.Width;
                                            easyTexts.Remove(trailingRun);
                                        }
                                        if (currentEasyTextAlign == CGraphicA.LinkText.HTMLTag.TextAlign.Justify)
                                        {
                                            lineSlacks.Add(0f);
                                        }
                                        else
                                        {
                                            lineSlacks.Add(Rectangle.Right - currentX);
                                        }
                                        lineSpaceCounts.Add(spaceCount);
                                        spaceCount = 0;
                                        currentX = Rectangle.Left;
                                        break;

                                    // An opening a is only pushed, so that its underline enters
                                    // the style.
                                    case CGraphicA.LinkText.HTMLTag.TagName.A:
                                        mTagsStack[mStackSize++] = currentTag;
                                        break;

                                    case CGraphicA.LinkText.HTMLTag.TagName.Center:
                                        if (lines[lines.Count - 1].Trim() != "")
                                        {
                                            lines.Add("");
                                            for (var n = easyTexts.Count - 1; n >= 0; n--)
                                            {
                                                var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                                if (trailingRun.Text != " ")
                                                {
                                                    n = -1;

                                                    continue;
                                                }
                                                spaceCount--;
                                                currentX -= trailingRun.Width;
                                                easyTexts.Remove(trailingRun);
                                            }
                                            lineSlacks.Add(Rectangle.Right - currentX);
                                            lineSpaceCounts.Add(spaceCount);
                                        }
                                        spaceCount = 0;
                                        currentX = Rectangle.Left;
                                        mTagsStack[mStackSize++] = currentTag;
                                        break;

                                    case CGraphicA.LinkText.HTMLTag.TagName.P:
                                        if (lines[lines.Count - 1].Trim() != "")
                                        {
                                            lines.Add("");
                                            for (var n = easyTexts.Count - 1; n >= 0; n--)
                                            {
                                                var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                                if (trailingRun.Text != " ")
                                                {
                                                    n = -1;
                                                    continue;
                                                }

                                                spaceCount--;
                                                currentX -= trailingRun.Width;
                                                easyTexts.Remove(trailingRun);
                                            }
                                            lineSlacks.Add(Rectangle.Right - currentX);
                                            lineSpaceCounts.Add(spaceCount);
                                        }
                                        spaceCount = 0;
                                        currentX = Rectangle.Left;
                                        mTagsStack[mStackSize++] = currentTag;
                                        break;

                                    case CGraphicA.LinkText.HTMLTag.TagName.B:
                                    case CGraphicA.LinkText.HTMLTag.TagName.I:
                                    case CGraphicA.LinkText.HTMLTag.TagName.S:
                                    case CGraphicA.LinkText.HTMLTag.TagName.U:
                                    case CGraphicA.LinkText.HTMLTag.TagName.Span:
                                        mTagsStack[mStackSize++] = currentTag;
                                        break;
                                }
                            }
                            else
                            {
                               
                                // Closing a block adds a line here exactly as in Draw, which is
                                // why a closing p at the very end leaves an empty last line,
                                // handled below.
                                if (currentTag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.Center || currentTag.Tagname == CGraphicA.LinkText.HTMLTag.TagName.P)
                                {
                                    lines.Add("");
                                    for (var n = easyTexts.Count - 1; n >= 0; n--)
                                    {
                                        var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                                        if (trailingRun.Text != " ")
                                        {
                                            n = -1;
                                            continue;
                                        }
                                        spaceCount--;
                                        currentX -= trailingRun.Width;
                                        easyTexts.Remove(trailingRun);
                                    }
                                    if (currentEasyTextAlign == CGraphicA.LinkText.HTMLTag.TextAlign.Justify)
                                    {
                                        lineSlacks.Add(0f);
                                    }
                                    else
                                    {
                                        lineSlacks.Add(Rectangle.Right - currentX);
                                    }
                                    lineSpaceCounts.Add(spaceCount);
                                    spaceCount = 0;
                                    currentX = Rectangle.Left;
                                }
                                for (var stackIndex = mStackSize - 1; stackIndex >= 0; stackIndex--)
                                {
                                    if (mTagsStack[stackIndex].Tagname != currentTag.Tagname) continue;
                                    mTagsStack[stackIndex].Tagname = CGraphicA.LinkText.HTMLTag.TagName.Noname;
                                    
                                    break;
                                }
                            }
                            var fontStyle = defaultFontStyle;
                            for (var stackIndex = 0; stackIndex < mStackSize; stackIndex++)
                            {
                                if (mTagsStack[stackIndex].Tagname == CGraphicA.LinkText.HTMLTag.TagName.Noname) continue;
                                if (mTagsStack[stackIndex].Bold == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                                {
                                    fontStyle |= FontStyle.Bold;
                                }
                                else
                                {
                                    if (mTagsStack[stackIndex].Bold == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                                    {
                                        fontStyle &= FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout;
                                    }
                                }
                                if (mTagsStack[stackIndex].Italic == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                                {
                                    fontStyle |= FontStyle.Italic;
                                }
                                else
                                {
                                    if (mTagsStack[stackIndex].Italic == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                                    {
                                        fontStyle &= FontStyle.Bold | FontStyle.Underline | FontStyle.Strikeout;
                                    }
                                }
                                if (mTagsStack[stackIndex].Underline == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                                {
                                    fontStyle |= FontStyle.Underline;
                                }
                                else
                                {
                                    if (mTagsStack[stackIndex].Underline == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                                    {
                                        fontStyle &= FontStyle.Bold | FontStyle.Italic | FontStyle.Strikeout;
                                    }
                                }
                                if (mTagsStack[stackIndex].StrikeOut == CGraphicA.LinkText.HTMLTag.AttrValue.Set)
                                {
                                    fontStyle |= FontStyle.Strikeout;
                                }
                                else
                                {
                                    if (mTagsStack[stackIndex].StrikeOut == CGraphicA.LinkText.HTMLTag.AttrValue.Unset)
                                    {
                                        fontStyle &= FontStyle.Bold | FontStyle.Italic | FontStyle.Underline;
                                    }
                                }
                            }
                            if (fontStyle != currentFontStyle)
                            {
                                currentFontStyle = fontStyle;
                                measure.SetFont(fontFamily, fontSize, currentFontStyle);
                            }


                            int alignTagIndex;
                            for (alignTagIndex = k; alignTagIndex >= 0; alignTagIndex--)
                            {
                                if (array[alignTagIndex].Align != CGraphicA.LinkText.HTMLTag.TextAlign.Inherit && array[alignTagIndex].Tagname != CGraphicA.LinkText.HTMLTag.TagName.Noname) break;
                            }
                            if (alignTagIndex < 0)
                            {
                                currentEasyTextAlign = defaultEasyTextAlign;
                            }
                            else
                            {
                                currentEasyTextAlign = array[alignTagIndex].Align;
                            }
                        }
                    }
                    for (var n = easyTexts.Count - 1; n >= 0; n--)
                    {
                        var trailingRun = easyTexts[n] as CGraphicA.LinkText.EasyText;
                        if (trailingRun.Text != " ")
                        {
                            n = -1;
                            continue;
                        }
                        spaceCount--;
                        currentX -= trailingRun.Width;
                        easyTexts.Remove(trailingRun);
                    }
                    if (currentEasyTextAlign == CGraphicA.LinkText.HTMLTag.TextAlign.Justify)
                    {
                        lineSlacks.Add(0f);
                    }
                    else
                    {
                        lineSlacks.Add(Rectangle.Right - currentX);
                    }
                    lineSpaceCounts.Add(spaceCount);

                    // The measurer is no longer needed once all lines are laid out.
                    measure.Dispose();

                    // An empty last line left by a closing block tag is not counted, but one left
                    // by a final break is. Example: "<p>abc</p>" yields the lines "abc" and "",
                    // giving one line height; text ending in <br> is one line taller than the same
                    // text without it.
                    if (lines[lines.Count - 1].Trim() == "" &&  (tagsTextCount>0) &&
                        (array[tagsTextCount-1].Tagname!= CGraphicA.LinkText.HTMLTag.TagName.Br))
                    {
                        return m_LineHeight * (lines.Count - 1);
                    }
                    return m_LineHeight * lines.Count;
                }
                catch
                {
                    // Any exception during parsing or layout yields 0 instead of reaching the
                    // caller.
                    return 0f;
                }
            }

            /// <summary>
            /// Disposes the Graphics and Font this object was given and clears both references, so
            /// later Draw or TextHeight calls return 0. Exceptions from either Dispose are
            /// swallowed.
            /// </summary>
            public void Dispose()
            {
                if (Graphics != null)
                {
                    try
                    {
                        Graphics.Dispose();
                        Graphics = null;
                    }
                    catch
                    {
                    }
                }
                if (m_Font != null)
                {
                    try
                    {
                        m_Font.Dispose();
                        m_Font = null;
                    }
                    catch
                    {
                    }
                }
            }

            /// <summary>
            /// One laid-out piece of text, a single word or a single space, holding everything the
            /// drawing pass needs: position, line, style, color and link.
            /// </summary>
            private class EasyText
            {
                /// <summary>
                /// Left edge from layout, before any right, center or justify shift.
                /// </summary>
                public float Left;
                public float Top;
                public float Width;
                /// <summary>
                /// Index into the per-line lists; it also fixes Top as Rectangle.Top + Line *
                /// m_LineHeight.
                /// </summary>
                public int Line;
                /// <summary>
                /// Spaces before this run on its line, counting a space run itself; this drives its
                /// justify shift.
                /// </summary>
                public int SpaceCount;
                public Color Color;
                public FontStyle FontStyle;
                public FontFamily FontFamily;
                public float FontSize;
                public string Text = "";
                public CGraphicA.LinkText.HTMLTag.TextAlign Align = CGraphicA.LinkText.HTMLTag.TextAlign.Left;
                /// <summary>
                /// Index into Links, or -1 when the run is outside any link.
                /// </summary>
                public int LinkPos = -1;
            }

            /// <summary>
            /// A link from one opening a tag. Rectangles collects one box per drawn run of the
            /// link, possibly across several lines, and starts empty on each Draw because Draw
            /// creates new Link objects.
            /// </summary>
            private class Link
            {
                public Color Color = Color.FromArgb(50, 50, 50, 50);
                public string Href = "";
                public ArrayList Rectangles = new ArrayList();
                public string Title = "";
            }

            /// <summary>
            /// One tag pulled from the text, holding its position in the stripped text and the
            /// style it asks for.
            /// </summary>
            private class HTMLTag
            {
                /// <summary>
                /// Offset in the tag-free text where the tag sat; the text before it, back to the
                /// previous tag, is laid out before the tag takes effect.
                /// </summary>
                public int Index;
                /// <summary>
                /// Used only when ColorIsSet is true.
                /// </summary>
                public Color Color = Color.FromArgb(100, 100, 100, 100);
                /// <summary>
                /// False for closing tags, which are never pushed on the style stack.
                /// </summary>
                public bool OpenTag = true;
                public TagName Tagname;
                public TextAlign Align;
                public bool ColorIsSet;
                public AttrValue Underline;
                public AttrValue StrikeOut;
                public AttrValue Italic;
                public AttrValue Bold;

                /// <summary>
                /// Three-state flag: Inherit leaves the style from outer tags, Unset clears it and
                /// Set adds it. Inherit comes first, so it is the value of a new tag until parsing
                /// changes it.
                /// </summary>
                public enum AttrValue
                {
                    Inherit,
                    Unset,
                    Set
                }

                /// <summary>
                /// Noname is the default value, and it also marks a tag that has been closed on the
                /// style stack.
                /// </summary>
                public enum TagName
                {
                    Noname,
                    A,
                    B,
                    I,
                    S,
                    U,
                    Span,
                    P,
                    Br,
                    Center
                }

                /// <summary>
                /// Inherit, the default, means the tag sets no alignment, and the backward search
                /// skips it.
                /// </summary>
                public enum TextAlign
                {
                    Inherit,
                    Left,
                    Right,
                    Center,
                    Justify
                }
            }
        }

        /// <summary>
        /// Measures and draws text with GDI directly. It owns a 1 x 1 bitmap whose device context
        /// holds the selected font for width queries, and DrawString selects the same font handle
        /// into a caller's device context. Dispose releases the hidden context.
        /// </summary>
        public class StrMeasure : IDisposable
        {

            [DllImport("gdi32.dll")]
            public static extern int SetBkMode(IntPtr hdc, int iBkMode);

            [DllImport("gdi32.dll", EntryPoint = "SelectObject")]
            private static extern IntPtr SelectFont(IntPtr hdc, IntPtr hfont);
            [DllImport("gdi32.dll")]
            private static extern bool GetCharABCWidthsFloatW(IntPtr hdc, uint iFirstChar, uint iLastChar, ref ABCFLOAT lpABCF);
            [DllImport("gdi32.dll")]
            private static extern IntPtr SetTextColor(IntPtr hdc, int crColor);
            [DllImport("gdi32.dll", EntryPoint = "ExtTextOutW", CharSet = CharSet.Unicode)]
            private static extern bool ExtTextOut(IntPtr hdc, int nXStart, int nYStart, uint fuOptions, ref RECT lprc, string lpszString, int cbString, int[] lpDx);

            [DllImport("Gdi32.dll")]
            private static extern void DeleteObject(IntPtr obj);

            [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
            private static extern IntPtr CreateFontIndirectW(ref LOGFONT lplf);
            /// <summary>
            /// Selects a GDI font for the given family, pixel size and style into the hidden
            /// context, creating it with CreateFontIndirectW the first time that combination is
            /// seen. The handle becomes the current font for DrawString and is cached in the static
            /// table, so later instances reuse it.
            /// </summary>
            public void SetFont(FontFamily fontFamily, float fontSize, FontStyle fontStyle)
            {
                // Cache key from family name, size and style number joined by fixed separators, so
                // 11 px regular and 11 px bold get different entries.
                string key = fontFamily.Name + "_51067_" + fontSize + "_43704_" + (int)fontStyle;
                if (hashFont.Contains(key))
                {
                    hfont = (IntPtr)hashFont[key];
                }
                else
                {
                    // lplf is reused between calls and only these fields change, so the quality
                    // set in the constructor carries over to each font created.
                    lplf.lfFaceName = fontFamily.Name;
                    // A negative lfHeight asks GDI for that character height in pixels rather than
                    // a cell height; the fraction is dropped, so 13.2 becomes 13.
                    lplf.lfHeight = -(int)fontSize;
                    // (style | Bold) == style holds only when the Bold bit is already set; weight
                    // 700 for bold, 400 otherwise.
                    lplf.lfWeight = ((fontStyle | FontStyle.Bold) == fontStyle) ? FW_BOLD : FW_NORMAL;
                    lplf.lfItalic = ((fontStyle | FontStyle.Italic) == fontStyle) ? (byte)1 : (byte)0;
                    lplf.lfUnderline = ((fontStyle | FontStyle.Underline) == fontStyle) ? (byte)1 : (byte)0;
                    lplf.lfStrikeOut = ((fontStyle | FontStyle.Strikeout) == fontStyle) ? (byte)1 : (byte)0;

                    hfont = CreateFontIndirectW(ref lplf);
                    hashFont[key] = hfont;
                }
                // Selecting into the hidden context makes CharLen and StrLen measure in this font.
                SelectFont(hdc, hfont);
            }

            /// <summary>
            /// Shared by all instances; the handles it holds are reused across instances and are
            /// not deleted by Dispose.
            /// </summary>
            static Hashtable hashFont = new Hashtable();
            /// <summary>
            /// 1 x 1 bitmap that exists only to provide a device context for measuring.
            /// </summary>
            System.Drawing.Bitmap bmp;
            System.Drawing.Graphics gr;
            IntPtr hdc;
            IntPtr hfont = IntPtr.Zero;
            /// <summary>
            /// Font description reused for each font this instance creates.
            /// </summary>
            LOGFONT lplf = new LOGFONT();
            /// <summary>
            /// Receives per-character ABC widths; A and C may be negative for overhanging glyphs,
            /// and A + B + C is the advance width.
            /// </summary>
            ABCFLOAT lpABCF;
            /// <summary>
            /// Rectangle passed to ExtTextOut; with no clipping or opaque flag it is not used.
            /// </summary>
            RECT r = new RECT();
            public bool m_IsDisposed = false;

            private struct RECT
            {
                public int left;
                public int top;
                public int right;
                public int bottom;
            }

            /// <summary>
            /// Sequential Unicode layout with an inline 32-character face name, the layout
            /// CreateFontIndirectW expects; longer names are cut.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            private struct LOGFONT
            {
                public int lfHeight;
                public int lfWidth;
                public int lfEscapement;
                public int lfOrientation;
                public int lfWeight;
                public byte lfItalic;
                public byte lfUnderline;
                public byte lfStrikeOut;
                public byte lfCharSet;
                public byte lfOutPrecision;
                public byte lfClipPrecision;
                public byte lfQuality;
                public byte lfPitchAndFamily;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                public string lfFaceName;
            }


            private struct ABCFLOAT
            {
                public float abcfA;
                public float abcfB;
                public float abcfC;
            }

            private const int ETO_OPAQUE = 0x0002;
            private const int ETO_CLIPPED = 0x0004;
            private const int ETO_GLYPH_INDEX = 0x0010;
            private const int ETO_RTLREADING = 0x0080;
            private const int ETO_NUMERICSLOCAL = 0x0400;
            private const int ETO_NUMERICSLATIN = 0x0800;
            private const int ETO_IGNORELANGUAGE = 0x1000;
            private const int ETO_PDY = 0x2000;

            private const byte DEFAULT_QUALITY = 0;
            private const byte DRAFT_QUALITY = 1;
            private const byte PROOF_QUALITY = 2;
            private const byte NONANTIALIASED_QUALITY = 3;
            private const byte ANTIALIASED_QUALITY = 4;
            private const byte CLEARTYPE_QUALITY = 5;
            private const byte CLEARTYPE_NATURAL_QUALITY = 6;



            private const int FW_DONTCARE = 0;
            private const int FW_THIN = 100;
            private const int FW_EXTRALIGHT = 200;
            private const int FW_LIGHT = 300;
            private const int FW_NORMAL = 400;
            private const int FW_MEDIUM = 500;
            private const int FW_SEMIBOLD = 600;
            private const int FW_BOLD = 700;
            private const int FW_EXTRABOLD = 800;
            private const int FW_HEAVY = 900;

            /// <summary>
            /// Sets ClearType natural quality for all fonts this instance creates, takes a device
            /// context from a 1 x 1 bitmap and selects a default 11 px regular font, so measuring
            /// works before the first SetFont.
            /// </summary>
            public StrMeasure()
            {
                this.lplf.lfQuality = CLEARTYPE_NATURAL_QUALITY;
                bmp = new Bitmap(1, 1);
                gr = System.Drawing.Graphics.FromImage(bmp);
                hdc = gr.GetHdc();
                SetFont(new FontFamily("Microsoft Sans Serif"), 11, FontStyle.Regular);

            }
            /// <summary>
            /// Advance width of one character in the selected font, computed as A + B + C. Example:
            /// A = 0.5, B = 5 and C = 0.5 give 6.
            /// </summary>
            public float CharLen(char c)
            {
                uint l = c;
                GetCharABCWidthsFloatW(hdc, l, l, ref lpABCF);
                return lpABCF.abcfA + lpABCF.abcfB + lpABCF.abcfC;
            }

            /// <summary>
            /// Same as CharLen(char), for a character code given as a number.
            /// </summary>
            public float CharLen(uint Unicode)
            {
                GetCharABCWidthsFloatW(hdc, Unicode, Unicode, ref lpABCF);
                return lpABCF.abcfA + lpABCF.abcfB + lpABCF.abcfC;

            }

            /// <summary>
            /// Sum of the advance widths of each UTF-16 code unit in turn, with no kerning; an
            /// empty string gives 0. Example: widths 6.1 and 6.5 give 12.6 for a two-character
            /// string.
            /// </summary>
            public float StrLen(string s)
            {
                float f = 0;
                for (int i = 0; i < s.Length; i++)
                {
                    uint l = s[i];
                    GetCharABCWidthsFloatW(hdc, l, l, ref lpABCF);
                    f += lpABCF.abcfA + lpABCF.abcfB + lpABCF.abcfC;
                }
                return f;
            }

            /// <summary>
            /// Draws s at x, y on the given device context in the current font and color;
            /// coordinates are truncated to whole pixels. The hdc parameter hides the measurer's
            /// own context, so drawing goes to the caller's target.
            /// </summary>
            public void DrawString(IntPtr hdc, string s, System.Drawing.Color color, float x, float y)
            {
                SelectFont(hdc, hfont);
                // GDI takes colors as 0x00BBGGRR with red in the low byte: R 0x33, G 0x66, B 0x99
                // becomes 0x996633. Alpha is dropped.
                SetTextColor(hdc, color.R + (color.G << 8) + (color.B << 16));
                // fuOptions 0 means no clipping and no background fill, so r is ignored; the
                // background mode set by the caller decides whether cells are painted.
                ExtTextOut(hdc, (int)x, (int)y, 0, ref r, s, s.Length, null);
            }

            /// <summary>
            /// Draws s, or a shortened s with "..." appended, so that it fits within width. Returns
            /// true only when the whole string was drawn. Returns false when it was shortened, and
            /// also when width is negative or narrower than the dots, in which case nothing is
            /// drawn.
            /// </summary>
            public bool DrawStringDots(IntPtr hdc, string s, System.Drawing.Color color, float x, float y, float width)
            {
                if (width < 0) return false;
                float ellipsisWidth = StrLen("...");
                if (width < ellipsisWidth) return false;

                float textWidth = StrLen(s);

                // Shortening starts whenever the text plus the dots would exceed the width, even
                // if the text alone would fit. Example: width 50, dots 9 and text 45 give 54 > 50,
                // so characters are removed from the end until the rest plus 9 fits.
                if (textWidth + ellipsisWidth > width)
                {
                    // The loop stops at the latest when s is empty, because width was already
                    // checked to be at least the width of the dots.
                    do { s = s.Remove(s.Length - 1, 1); } while (StrLen(s) + ellipsisWidth > width);
                    // TrimEnd with an empty array removes trailing white space, so no gap is left
                    // before the dots.
                    DrawString(hdc, s.TrimEnd(new char[] { }) + "...", color, x, y);
                    return false;
                }

                DrawString(hdc, s, color, x, y);
                return true;
            }

            public bool IsDisposed
            {
                get
                {
                    return this.m_IsDisposed;
                }
            }

            /// <summary>
            /// Releases the hidden context before disposing its Graphics and bitmap; a failure in
            /// ReleaseHdc is swallowed so the rest still runs. Font handles stay in the static
            /// cache for other instances.
            /// </summary>
            public void Dispose()
            {
                try
                {
                    gr.ReleaseHdc(hdc);
                }
                catch { }
                gr.Dispose();
                bmp.Dispose();
                this.m_IsDisposed = true;
            }


        }

    }

}
