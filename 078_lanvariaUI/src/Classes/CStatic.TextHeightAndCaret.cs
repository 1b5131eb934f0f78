/*
 * Measures how tall a label's text will be once wrapped, reading it either as plain text or as a
 * small HTML subset, and builds a bitmap caret for a control. TextHeight rewrites the markup into
 * single-letter tags and strips them from the text, recording each tag's offset as an HTMLTag. It
 * then lays out the text between tags word by word with a StrMeasure, keeping a stack of open tags
 * that sets the current font style. The result is the number of laid-out lines times m_LineHeight.
 * Dispose releases the Graphics and font the LinkText holds, and CCaret draws a colored bitmap and
 * passes it to CreateCaret, removing any earlier caret first.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace lanvaria.UI.Classes
{
	public partial class CStatic
	{
		public partial class LinkText : IDisposable
		{
			private class Link
			{
				public string Href = "";
				public string Title = "";

				public Color Color = Color.FromArgb(50, 50, 50, 50);

				public ArrayList Rectangles = new ArrayList();
			}

			/// <summary>
			/// One parsed tag: its kind, whether it opens or closes, its offset in the tag-free
			/// text, and style overrides taken from the tag itself or its style attribute.
			/// </summary>
			private class HTMLTag
			{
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

				public enum TextAlign
				{
					Inherit,
					Left,
					Right,
					Center,
					Justify
				}

				/// <summary>
				/// Inherit leaves the style from outer tags alone, Unset clears the matching
				/// FontStyle flag and Set adds it, as applied in TextHeight's style loop.
				/// </summary>
				public enum AttrValue
				{
					Inherit,
					Unset,
					Set
				}

				/// <summary>
				/// Offset into the text after every earlier tag has been removed, so it marks where
				/// the text between tags is split.
				/// </summary>
				public int Index;

				public TagName Tagname;

				public TextAlign Align;

				/// <summary>
				/// Closing-tag cases in TextHeight set this to false; Align keeps its default
				/// Inherit for them, so the alignment search skips closing tags.
				/// </summary>
				public bool OpenTag = true;

				public bool ColorIsSet;

				public AttrValue Underline;

				public AttrValue StrikeOut;

				public AttrValue Italic;

				public AttrValue Bold;

				public Color Color = Color.FromArgb(100, 100, 100, 100);
			}

			/// <summary>
			/// One placed word or single space: its pixel position and width, its zero-based line,
			/// the font it is measured with, and for spaces the count of spaces so far on that
			/// line, this one included.
			/// </summary>
			private class EasyText
			{
				public float Left;

				public float Top;

				public float Width;

				public int Line;

				public int SpaceCount;

				public string Text = "";

				public HTMLTag.TextAlign Align = HTMLTag.TextAlign.Left;

				public Color Color;

				public FontStyle FontStyle;

				public FontFamily FontFamily;

				public float FontSize;

				public int LinkPos = -1;
			}

			/// <summary>
			/// &amp;nbsp; is turned into this character so that splitting on ' ' never breaks a
			/// word at a non-breaking space.
			/// </summary>
			private static readonly string nbsp = '\u00A0'.ToString();
			/// <summary>
			/// Case-insensitive and Singleline so an html element whose content spans several lines
			/// still counts; TextHeight uses it to pick HTML parsing.
			/// </summary>
			private static readonly Regex htmlRegex = new Regex("^<html.*>.*</html.*>$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
			/// <summary>
			/// The patterns below are the same expressions as the normalization steps in
			/// TextHeight's HTML branch, compiled once.
			/// </summary>
			private static readonly Regex regexNCF = new Regex("<[ncf](>|\\s[^<]*>)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			private static readonly Regex regexBR = new Regex("<br[^<]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			private static readonly Regex regexCenter = new Regex("<(/?)center([^<]*)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			private static readonly Regex regexSpan = new Regex("<(/?)span([^<]*)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			private static readonly Regex regexUnknown1 = new Regex("<(?!/)(?![abuincpsf][\\s/>])[^<]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			private static readonly Regex regexUnknown2 = new Regex("</(?![abuicpsf][\\s>])[^<]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			private static readonly Regex regexABUINCPSFSpace = new Regex(" (</?[abuincpsf][^<]*>) ", RegexOptions.IgnoreCase | RegexOptions.Compiled);
			private static readonly Regex regexABUINCPSF = new Regex("<(/?[abuincpsf])([^<]*)>", RegexOptions.IgnoreCase | RegexOptions.Compiled);

			/// <summary>
			/// Returns the wrapped height in pixels as m_LineHeight times the counted lines,
			/// wrapping against Rectangle; returns 0 for null or whitespace-only text, a missing
			/// font, or any exception.
			/// </summary>
			public float TextHeight()
			{
				try
				{
					if (Text == null || Text.Trim() == "" || m_Font == null)
					{
						return 0f;
					}
					string text = Text;
					HTMLTag[] tags = new HTMLTag[0];
					MatchCollection matches;
					// Plain text is used unless HTMLOnly is set or the trimmed text is a whole
					// html element. Each newline becomes an <n> break tag and runs of spaces
					// shrink to one, and since only n tags are matched, other angle-bracket text
					// stays literal.
					if (!HTMLOnly && !htmlRegex.IsMatch(text.Trim()))
					{
						text = Regex.Replace(text, "[\r]?\n", "<n>");
						text = text.Trim();
						text = Regex.Replace(text, " +", " ");
						matches = Regex.Matches(text, "<(/?[n])([^<]*)>", RegexOptions.IgnoreCase);
					}
					else
					{
						// Literal n, c and f tags are dropped first so the single letters can
						// stand for br, center and span in the next steps, e.g. "<span style='x'>"
						// becomes "<f style='x'>".
						text = Regex.Replace(text, "<[ncf](\\s[^<]*>|>)", "", RegexOptions.IgnoreCase);
						text = Regex.Replace(text, "<br[^<]*>", "<n>", RegexOptions.IgnoreCase);
						text = Regex.Replace(text, "<(/?)center([^<]*)>", "<$1c$2>", RegexOptions.IgnoreCase);
						text = Regex.Replace(text, "<(/?)span([^<]*)>", "<$1f$2>", RegexOptions.IgnoreCase);
						// Drops every opening tag whose name isn't one of the single letters a, b,
						// u, i, n, c, p, s or f followed by whitespace, '/' or '>', e.g. "<div>"
						// or "<html>".
						text = Regex.Replace(text, "<(?!/)(?![abuincpsf][\\s/>])[^<]*>", "", RegexOptions.IgnoreCase);
						// Same for closing tags; n is not in this set, so a closing n tag is
						// removed as well.
						text = Regex.Replace(text, "</(?![abuicpsf][\\s>])[^<]*>", "", RegexOptions.IgnoreCase);
						// In HTML mode every whitespace run, newlines included, becomes one space;
						// line breaks then come only from br, p and center.
						text = Regex.Replace(text, "\\s+", " ");
						text = text.Replace("&nbsp;", nbsp);
						// "a <b> c" becomes "a <b>c", so removing the tag later leaves one space,
						// not two.
						text = Regex.Replace(text, " (</?[abuincpsf][^<]*>) ", " $1", RegexOptions.IgnoreCase);
						matches = Regex.Matches(text, "<(/?[abuincpsf])([^<]*)>", RegexOptions.IgnoreCase);
					}
					tags = new HTMLTag[matches.Count];
					for (int i = 0; i < matches.Count; i++)
					{
						// Tags are removed as they are found, so Index is an offset into the final
						// tag-free text; e.g. "ab<b>cd</b>" gives b at 2, /b at 4 and text "abcd".
						int tagIndex = text.IndexOf(matches[i].ToString());
						text = text.Remove(tagIndex, matches[i].Length);
						HTMLTag tag = new HTMLTag();
						tag.Index = tagIndex;
						// Group 1 is the letter with an optional slash; a form with no case here
						// keeps Tagname at its default Noname.
						switch (matches[i].Groups[1].ToString().ToLower())
						{
						case "n":
							tag.Tagname = HTMLTag.TagName.Br;
							break;
						// A underlines by default; a style attribute below can still clear it.
						case "a":
							tag.Tagname = HTMLTag.TagName.A;
							tag.Underline = HTMLTag.AttrValue.Set;
							break;
						case "/a":
							tag.Tagname = HTMLTag.TagName.A;
							tag.OpenTag = false;
							break;
						case "b":
							tag.Tagname = HTMLTag.TagName.B;
							tag.Bold = HTMLTag.AttrValue.Set;
							break;
						case "/b":
							tag.Tagname = HTMLTag.TagName.B;
							tag.OpenTag = false;
							break;
						case "u":
							tag.Tagname = HTMLTag.TagName.U;
							tag.Underline = HTMLTag.AttrValue.Set;
							break;
						case "/u":
							tag.Tagname = HTMLTag.TagName.U;
							tag.OpenTag = false;
							break;
						case "i":
							tag.Tagname = HTMLTag.TagName.I;
							tag.Italic = HTMLTag.AttrValue.Set;
							break;
						case "/i":
							tag.Tagname = HTMLTag.TagName.I;
							tag.OpenTag = false;
							break;
						case "c":
							tag.Tagname = HTMLTag.TagName.Center;
							tag.Align = HTMLTag.TextAlign.Center;
							break;
						case "/c":
							tag.Tagname = HTMLTag.TagName.Center;
							tag.OpenTag = false;
							break;
						case "s":
							tag.Tagname = HTMLTag.TagName.S;
							tag.StrikeOut = HTMLTag.AttrValue.Set;
							break;
						// P has no alignment of its own; only a text-align style gives it one.
						case "p":
							tag.Tagname = HTMLTag.TagName.P;
							break;
						case "/p":
							tag.Tagname = HTMLTag.TagName.P;
							tag.OpenTag = false;
							break;
						case "/s":
							tag.Tagname = HTMLTag.TagName.S;
							tag.OpenTag = false;
							break;
						case "f":
							tag.Tagname = HTMLTag.TagName.Span;
							break;
						case "/f":
							tag.Tagname = HTMLTag.TagName.Span;
							tag.OpenTag = false;
							break;
						}
						if (matches[i].Groups[2].ToString().ToLower().IndexOf("style") != -1)
						{
							// The value may list several keywords. "none" clears underline and
							// strike-through unless the tag itself is U or S, and then underline
							// or line-through set them again, so "none underline" ends with
							// underline Set.
							Match match = Regex.Match(matches[i].Groups[2].ToString(), "style\\s*=\\s*[\"'](?:[^\"']*\\s+|[^\"']*;\\s*|\\s*)text-decoration\\s*:((?:\\s*(?:underline|line-through|none))+)(?:\\s+[^\"']*|\\s*;[^\"']*|\\s*)[\"']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
							if (match.Success)
							{
								string styleValue = match.Groups[1].ToString().ToLower();
								if (styleValue.IndexOf("none") != -1)
								{
									if (tag.Tagname != HTMLTag.TagName.U)
									{
										tag.Underline = HTMLTag.AttrValue.Unset;
									}
									if (tag.Tagname != HTMLTag.TagName.S)
									{
										tag.StrikeOut = HTMLTag.AttrValue.Unset;
									}
								}
								if (styleValue.IndexOf("underline") != -1)
								{
									tag.Underline = HTMLTag.AttrValue.Set;
								}
								if (styleValue.IndexOf("line-through") != -1)
								{
									tag.StrikeOut = HTMLTag.AttrValue.Set;
								}
							}
							match = Regex.Match(matches[i].Groups[2].ToString(), "style\\s*=\\s*[\"'](?:[^\"']*\\s+|[^\"']*;\\s*|\\s*)font-style\\s*:((?:\\s*(?:italic|none))+)(?:\\s+[^\"']*|\\s*;[^\"']*|\\s*)[\"']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
							if (match.Success)
							{
								string styleValue = match.Groups[1].ToString().ToLower();
								if (styleValue.IndexOf("none") != -1 && tag.Tagname != HTMLTag.TagName.I)
								{
									tag.Italic = HTMLTag.AttrValue.Unset;
								}
								if (styleValue.IndexOf("italic") != -1)
								{
									tag.Italic = HTMLTag.AttrValue.Set;
								}
							}
							// Same rule for font-weight with "normal" and "bold".
							match = Regex.Match(matches[i].Groups[2].ToString(), "style\\s*=\\s*[\"'](?:[^\"']*\\s+|[^\"']*;\\s*|\\s*)font-weight\\s*:((?:\\s*(?:bold|normal))+)(?:\\s+[^\"']*|\\s*;[^\"']*|\\s*)[\"']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
							if (match.Success)
							{
								string styleValue = match.Groups[1].ToString().ToLower();
								if (styleValue.IndexOf("normal") != -1 && tag.Tagname != HTMLTag.TagName.B)
								{
									tag.Bold = HTMLTag.AttrValue.Unset;
								}
								if (styleValue.IndexOf("bold") != -1)
								{
									tag.Bold = HTMLTag.AttrValue.Set;
								}
							}
							// text-align is read only on p; other tags keep the Align set in the
							// switch, Center for c and Inherit otherwise.
							if (tag.Tagname == HTMLTag.TagName.P)
							{
								match = Regex.Match(matches[i].Groups[2].ToString(), "style\\s*=\\s*[\"'](?:[^\"']*\\s+|[^\"']*;\\s*|\\s*)text-align\\s*:\\s*(left|right|center|justify)(?:\\s+[^\"']*|\\s*;[^\"']*|\\s*)[\"']", RegexOptions.Singleline | RegexOptions.IgnoreCase);
								if (match.Success)
								{
									switch (match.Groups[1].ToString().ToLower())
									{
									case "left":
										tag.Align = HTMLTag.TextAlign.Left;
										break;
									case "right":
										tag.Align = HTMLTag.TextAlign.Right;
										break;
									case "center":
										tag.Align = HTMLTag.TextAlign.Center;
										break;
									case "justify":
										tag.Align = HTMLTag.TextAlign.Justify;
										break;
									default:
										tag.Align = HTMLTag.TextAlign.Inherit;
										break;
									}
								}
							}
						}
						tags[i] = tag;
					}
					Color color = ColorDefaultText;
					StringCollection lines = new StringCollection();
					lines.Add("");
					// Offset in the tag-free text where the next run of text between tags starts.
					int textPos = 0;
					// Pixel x where the next word or space will be placed on the current line.
					float left = Rectangle.Left;
					FontFamily fontFamily = m_Font.FontFamily;
					float fontSizeInPixels = m_FontSizeInPixels;
					FontStyle fontStyle = m_Font.Style;
					FontStyle currentStyle = fontStyle;
					StrMeasure measure = new StrMeasure();
					measure.SetFont(fontFamily, fontSizeInPixels, currentStyle);
					HTMLTag.TextAlign defaultAlign = HTMLTag.TextAlign.Left;
					HTMLTag.TextAlign textAlign = defaultAlign;
					// Open-tag stack; closing tags do not pop it but rename the nearest match to
					// Noname. More than 1024 opening tags throws, and the catch then makes
					// TextHeight return 0.
					HTMLTag[] openTags = new HTMLTag[1024];
					int openCount = 0;
					HTMLTag currentTag = null;
					int tagCount = tags.Length;
					ArrayList words = new ArrayList();
					// Per finished line: the free width left before Rectangle.Right (0 for
					// justified lines) and the number of spaces kept.
					ArrayList lineRests = new ArrayList();
					ArrayList lineSpaces = new ArrayList();
					int spaceCount = 0;
					// Runs one pass past the last tag so the text after it, or all the text when
					// there are no tags, is laid out too.
					for (int j = 0; j <= tagCount; j++)
					{
						string segment;
						if (j < tagCount)
						{
							currentTag = tags[j];
							int index = currentTag.Index;
							segment = text.Substring(textPos, index - textPos);
							textPos = index;
						}
						else
						{
							segment = text.Substring(textPos);
						}
						// Leading or trailing spaces in a run give empty parts, which place no
						// word but still drive the space logic below.
						string[] parts = segment.Split(' ');
						for (int k = 0; k < parts.Length; k++)
						{
							string word = parts[k];
							if (word != "")
							{
								float wordWidth = measure.StrLen(word);
								// A word goes on the current line if the line is still empty, so
								// an over-wide word sits alone instead of wrapping forever, or if
								// it ends before Rectangle.Right. With Right 100, left 70 and
								// width 40, 110 is not below 100, so it wraps.
								if (lines[lines.Count - 1].Length == 0 || left + wordWidth < Rectangle.Right)
								{
									lines[lines.Count - 1] = lines[lines.Count - 1] + word;
									EasyText easyText = new EasyText();
									easyText.Color = color;
									easyText.Text = word;
									easyText.Left = left;
									easyText.Line = lines.Count - 1;
									easyText.Top = easyText.Line * m_LineHeight + Rectangle.Top;
									easyText.Width = wordWidth;
									easyText.FontStyle = currentStyle;
									easyText.FontFamily = fontFamily;
									easyText.FontSize = fontSizeInPixels;
									easyText.SpaceCount = spaceCount;
									easyText.Align = textAlign;
									words.Add(easyText);
									left += wordWidth;
								}
								else
								{
									// Wrapping opens a new line, strips trailing spaces from the
									// line just ended and records its free width and space count
									// before placing the word at Rectangle.Left.
									lines.Add("");
									for (int w = words.Count - 1; w >= 0; w--)
									{
										EasyText trailing = words[w] as EasyText;
										if (trailing.Text == " ")
										{
											spaceCount--;
											left -= trailing.Width;
											words.Remove(trailing);
											continue;
										}
										break;
									}
									lineRests.Add(Rectangle.Right - left);
									lineSpaces.Add(spaceCount);
									spaceCount = 0;
									left = Rectangle.Left;
									lines[lines.Count - 1] = lines[lines.Count - 1] + word;
									EasyText easyText = new EasyText();
									easyText.Color = color;
									easyText.Text = word;
									easyText.Left = left;
									easyText.Line = lines.Count - 1;
									easyText.Top = easyText.Line * m_LineHeight + Rectangle.Top;
									easyText.Width = wordWidth;
									easyText.FontStyle = currentStyle;
									easyText.FontFamily = fontFamily;
									easyText.FontSize = fontSizeInPixels;
									easyText.SpaceCount = 0;
									easyText.Align = textAlign;
									words.Add(easyText);
									left += wordWidth;
								}
							}
							// No space follows the last part; any space there belongs to the next
							// run of text.
							if (k >= parts.Length - 1)
							{
								continue;
							}
							// Skips only an empty first part on an empty line, so a leading space
							// never starts a line.
							if (word != "" || k != 0 || lines[lines.Count - 1].Length != 0)
							{
								string lastLine = lines[lines.Count - 1];
								// A space is added only if the line doesn't already end in one, so
								// spaces on both sides of a tag collapse to one.
								if (lastLine[lastLine.Length - 1] != ' ')
								{
									float spaceWidth = measure.CharLen(' ');
									lines[lines.Count - 1] = lines[lines.Count - 1] + ' ';
									spaceCount++;
									EasyText space = new EasyText();
									space.Color = color;
									space.Text = " ";
									space.Left = left;
									space.Line = lines.Count - 1;
									space.Top = space.Line * m_LineHeight + Rectangle.Top;
									space.Width = spaceWidth;
									space.FontStyle = currentStyle;
									space.FontFamily = fontFamily;
									space.FontSize = fontSizeInPixels;
									space.SpaceCount = spaceCount;
									space.Align = textAlign;
									words.Add(space);
									left += spaceWidth;
								}
							}
						}
						if (j < tagCount)
						{
							if (currentTag.OpenTag)
							{
								switch (currentTag.Tagname)
								{
								// A break always starts a new line, even after an empty one, so
								// consecutive breaks add blank lines.
								case HTMLTag.TagName.Br:
									lines.Add("");
									for (int w = words.Count - 1; w >= 0; w--)
									{
										EasyText trailing = words[w] as EasyText;
										if (trailing.Text == " ")
										{
											spaceCount--;
											left -= trailing.Width;
											words.Remove(trailing);
											continue;
										}
										break;
									}
									if (textAlign == HTMLTag.TextAlign.Justify)
									{
										lineRests.Add(0f);
									}
									else
									{
										lineRests.Add(Rectangle.Right - left);
									}
									lineSpaces.Add(spaceCount);
									spaceCount = 0;
									left = Rectangle.Left;
									break;
								case HTMLTag.TagName.A:
									openTags[openCount++] = currentTag;
									break;
								// Center and P begin a new line only when the current line has
								// visible text, so a block at the start of a line adds no blank
								// line.
								case HTMLTag.TagName.Center:
									if (lines[lines.Count - 1].Trim() != "")
									{
										lines.Add("");
										for (int w = words.Count - 1; w >= 0; w--)
										{
											EasyText trailing = words[w] as EasyText;
											if (trailing.Text == " ")
											{
												spaceCount--;
												left -= trailing.Width;
												words.Remove(trailing);
												continue;
											}
											break;
										}
										lineRests.Add(Rectangle.Right - left);
										lineSpaces.Add(spaceCount);
									}
									spaceCount = 0;
									left = Rectangle.Left;
									openTags[openCount++] = currentTag;
									break;
								case HTMLTag.TagName.P:
									if (lines[lines.Count - 1].Trim() != "")
									{
										lines.Add("");
										for (int w = words.Count - 1; w >= 0; w--)
										{
											EasyText trailing = words[w] as EasyText;
											if (trailing.Text == " ")
											{
												spaceCount--;
												left -= trailing.Width;
												words.Remove(trailing);
												continue;
											}
											break;
										}
										lineRests.Add(Rectangle.Right - left);
										lineSpaces.Add(spaceCount);
									}
									spaceCount = 0;
									left = Rectangle.Left;
									openTags[openCount++] = currentTag;
									break;
								case HTMLTag.TagName.B:
								case HTMLTag.TagName.I:
								case HTMLTag.TagName.S:
								case HTMLTag.TagName.U:
								case HTMLTag.TagName.Span:
									openTags[openCount++] = currentTag;
									break;
								}
							}
							else
							{
								// Closing a Center or P always ends the line.
								if (currentTag.Tagname == HTMLTag.TagName.Center || currentTag.Tagname == HTMLTag.TagName.P)
								{
									lines.Add("");
									for (int w = words.Count - 1; w >= 0; w--)
									{
										EasyText trailing = words[w] as EasyText;
										if (trailing.Text == " ")
										{
											spaceCount--;
											left -= trailing.Width;
											words.Remove(trailing);
											continue;
										}
										break;
									}
									if (textAlign == HTMLTag.TextAlign.Justify)
									{
										lineRests.Add(0f);
									}
									else
									{
										lineRests.Add(Rectangle.Right - left);
									}
									lineSpaces.Add(spaceCount);
									spaceCount = 0;
									left = Rectangle.Left;
								}
								// Only the nearest open tag of the same kind is retired; a closing
								// tag with no match changes nothing.
								for (int o = openCount - 1; o >= 0; o--)
								{
									if (openTags[o].Tagname == currentTag.Tagname)
									{
										openTags[o].Tagname = HTMLTag.TagName.Noname;
										break;
									}
								}
							}
							// The style is rebuilt from the font's own style by applying every
							// still-named open tag from outer to inner, so inner tags win; e.g.
							// <b> then <f style="font-weight:normal"> sets Bold and then clears
							// it.
							FontStyle newStyle = fontStyle;
							for (int l = 0; l < openCount; l++)
							{
								if (openTags[l].Tagname != HTMLTag.TagName.Noname)
								{
									if (openTags[l].Bold == HTMLTag.AttrValue.Set)
									{
										newStyle |= FontStyle.Bold;
									}
									else if (openTags[l].Bold == HTMLTag.AttrValue.Unset)
									{
										// Masks out Bold while keeping the other three flags; the
										// masks below do the same for their own flag.
										newStyle &= FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout;
									}
									if (openTags[l].Italic == HTMLTag.AttrValue.Set)
									{
										newStyle |= FontStyle.Italic;
									}
									else if (openTags[l].Italic == HTMLTag.AttrValue.Unset)
									{
										newStyle &= FontStyle.Bold | FontStyle.Underline | FontStyle.Strikeout;
									}
									if (openTags[l].Underline == HTMLTag.AttrValue.Set)
									{
										newStyle |= FontStyle.Underline;
									}
									else if (openTags[l].Underline == HTMLTag.AttrValue.Unset)
									{
										newStyle &= FontStyle.Bold | FontStyle.Italic | FontStyle.Strikeout;
									}
									if (openTags[l].StrikeOut == HTMLTag.AttrValue.Set)
									{
										newStyle |= FontStyle.Strikeout;
									}
									else if (openTags[l].StrikeOut == HTMLTag.AttrValue.Unset)
									{
										newStyle &= FontStyle.Bold | FontStyle.Italic | FontStyle.Underline;
									}
								}
							}
							// The measurer is reset only on a change, since the widths of later
							// words depend on its font.
							if (newStyle != currentStyle)
							{
								currentStyle = newStyle;
								measure.SetFont(fontFamily, fontSizeInPixels, currentStyle);
							}
							int alignIndex;
							// Alignment comes from the nearest tag at or before j that still has a
							// name and a non-Inherit Align; with none, it falls back to Left.
							for (alignIndex = j; alignIndex >= 0 && (tags[alignIndex].Align == HTMLTag.TextAlign.Inherit || tags[alignIndex].Tagname == HTMLTag.TagName.Noname); alignIndex--)
							{
							}
							if (alignIndex < 0)
							{
								textAlign = defaultAlign;
							}
							else
							{
								textAlign = tags[alignIndex].Align;
							}
						}
					}
					// Finishes the last line the same way a break does: trailing spaces are
					// dropped and its free width and space count are recorded.
					for (int w = words.Count - 1; w >= 0; w--)
					{
						EasyText trailing = words[w] as EasyText;
						if (trailing.Text == " ")
						{
							spaceCount--;
							left -= trailing.Width;
							words.Remove(trailing);
							continue;
						}
						break;
					}
					if (textAlign == HTMLTag.TextAlign.Justify)
					{
						lineRests.Add(0f);
					}
					else
					{
						lineRests.Add(Rectangle.Right - left);
					}
					lineSpaces.Add(spaceCount);
					measure.Dispose();
					// A blank last line left by a closing block tag is not counted, but one left
					// by a final break is. "<p>x</p>" gives lines "x" and "", so the height is one
					// line.
					if (lines[lines.Count - 1].Trim() == "" && tagCount > 0 && tags[tagCount - 1].Tagname != HTMLTag.TagName.Br)
					{
						return m_LineHeight * (lines.Count - 1);
					}
					return m_LineHeight * lines.Count;
				}
				catch
				{
					return 0f;
				}
			}

			/// <summary>
			/// Releases the Graphics and the font, setting each to null so a second call does
			/// nothing; any exception while disposing is ignored. With m_Font null, TextHeight then
			/// returns 0.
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
		}

		public partial class CCaret
		{
			private bool m_IsVisible;

			private Control m_Control;

			private bool m_CaretCreated;

			private Color m_Color = Color.Empty;

			private Rectangle m_Bounds = Rectangle.Empty;

			/// <summary>
			/// GDI bitmap handle given to CreateCaret; Remove deletes it.
			/// </summary>
			private IntPtr m_CaretBitmap = IntPtr.Zero;

			public bool IsVisible => m_IsVisible;

			public Color Color => m_Color;

			private Rectangle Bounds => m_Bounds;

			public Control Control => m_Control;

			/// <summary>
			/// The caret is made at once with a 2 by 16 black bitmap, which reads the control's
			/// Handle and BackColor.
			/// </summary>
			public CCaret(Control control)
			{
				m_Control = control;
				Create(new Size(2, 16), Color.Black);
			}

			/// <summary>
			/// Destroys the system caret and deletes the caret bitmap handle, then marks no caret
			/// as created.
			/// </summary>
			private void Remove()
			{
				User32.DestroyCaret();
				if (m_CaretBitmap != IntPtr.Zero)
				{
					Gdi32.DeleteObject(m_CaretBitmap);
				}
				m_CaretCreated = false;
			}

			/// <summary>
			/// An existing caret is hidden and removed before the new one is built.
			/// </summary>
			public void Create(Size size, Color color)
			{
				if (m_CaretCreated)
				{
					Hide();
					Remove();
				}
				Bitmap bitmap = new Bitmap(size.Width, size.Height);
				Graphics graphics = Graphics.FromImage(bitmap);
				// The system shows a caret by XOR-ing its bitmap with the screen, so storing color
				// XOR back color shows the requested color over the control's background; e.g.
				// black on a white back color stores white, which XOR white gives black. Alpha is
				// dropped.
				Color caretColor = Color.FromArgb(m_Control.BackColor.R ^ color.R, m_Control.BackColor.G ^ color.G, m_Control.BackColor.B ^ color.B);
				SolidBrush solidBrush = new SolidBrush(caretColor);
				try
				{
					graphics.FillRectangle(solidBrush, 0, 0, size.Width, size.Height);
				}
				finally
				{
					if (solidBrush != null)
					{
						solidBrush.Dispose();
					}
				}
				graphics.Dispose();
				// GetHbitmap makes a separate GDI bitmap, so the managed Bitmap can be disposed
				// while the handle lives on until Remove.
				m_CaretBitmap = bitmap.GetHbitmap();
				bitmap.Dispose();
				User32.CreateCaret(m_Control.Handle, m_CaretBitmap, size.Width, size.Height);
				m_CaretCreated = true;
				// The new caret starts hidden; it has to be shown before it appears.
				m_IsVisible = false;
				m_Color = color;
				m_Bounds = new Rectangle(new Point(0, 0), size);
			}
		}
	}
}
