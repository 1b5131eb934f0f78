/*
 * Draw renders a limited markup, or plain text with line breaks, into Rectangle through a GDI
 * device context and rebuilds the clickable areas of each link. It works in three passes. First it
 * rewrites the text into short tag forms, strips every tag out and keeps it as an HTMLTag holding
 * its position in the stripped text and its style attributes. Then it walks the text between tags
 * word by word, measures each word with StrMeasure, wraps lines, recomputes font style, colour and
 * alignment after each tag, and records every word and space as a positioned EasyText. Last, it
 * draws those fragments with each line's alignment and adds their rectangles to the matching Link
 * in Links.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace lanvaria.UI.Classes
{
	public partial class CStatic
	{
		public partial class LinkText:IDisposable
		{
			public void Draw()
			{
				// Returns before Links.Clear, so when drawing is disabled, Text is empty, there is
				// neither a Graphics nor an Hdc, or no font is set, the link rectangles from the
				// previous draw stay in place.
				if(!m_AllowDraw || Text.Trim()==null || Text=="" || ((Graphics==null && Hdc==IntPtr.Zero) || m_Font==null)) return;

				// Links is rebuilt on each draw: one Link is added per opening a tag in text
				// order, and the layout pass counts opened links in that same order, so linknum-1
				// is the index of the current link.
				Links.Clear();
				string sInput=Text;
				HTMLTag[] aTags=new HTMLTag[0];
				MatchCollection mctags=null;

				// Markup path: the regex rewrites map recognised tags onto one-letter names, and
				// whitespace is collapsed to single spaces so that splitting on ' ' yields words.
				if(HTMLOnly || htmlRegex.IsMatch(sInput.Trim()))
				{
					sInput=regexNCF.Replace(sInput, "");
					// Line breaks become the <n> marker that the tag switch below treats as Br.
					sInput=regexBR.Replace(sInput, "<n>");
					// Rewrites matches into c tags, which the switch maps to Center, keeping the
					// slash and attribute groups.
					sInput=regexCenter.Replace(sInput, "<${1}c${2}>");
					// Rewrites matches into f tags, which the switch maps to Span, so their style
					// attributes still apply.
					sInput=regexSpan.Replace(sInput, "<${1}f${2}>");
					sInput=regexUnknown1.Replace(sInput, "");
					sInput=regexUnknown2.Replace(sInput, "");
					sInput=Regex.Replace(sInput, @"\s+", " ");
					sInput=sInput.Replace("&nbsp;", nbsp);
					// Each match is replaced by a space followed by its first group.
					sInput=regexABUINCPSFSpace.Replace(sInput, " $1");
					// Each match supplies the tag name with an optional slash in group 1 and the
					// attribute text in group 2.
					mctags=regexABUINCPSF.Matches(sInput);
				}
				else
				{
					// Plain-text path: CRLF and LF both become <n>, and only <n> and </n> are
					// picked up as tags, so any other angle-bracket text is drawn literally.
					sInput=sInput.Replace("\r\n", "<n>");
					sInput=sInput.Replace("\n", "<n>");
					sInput=sInput.Trim();
					sInput=Regex.Replace(sInput, @"  +", " ");
					mctags=Regex.Matches(sInput, @"<(/?[n])([^<]*)>", RegexOptions.IgnoreCase);
				}

				int t_cnt=mctags==null ? 0 : mctags.Count;
				aTags=new HTMLTag[t_cnt];
				for(int i=0; i<t_cnt; i++)
				{
					// Tags earlier in the list have already been removed, so the index is a
					// position in the tag-free text. Example: "a<b>bc</b>" removes "<b>" at 1,
					// leaving "abc</b>", then removes "</b>" at 3, giving "abc" with tags at 1 and
					// 3.
					int index=sInput.IndexOf(mctags[i].ToString());
					sInput=sInput.Remove(index, mctags[i].Length);

					HTMLTag tag=new HTMLTag();
					tag.Index=index;

					// Group 1 is compared in lower case; a name not listed here leaves Tagname at
					// its default, and only the style checks below can change such a tag.
					switch(mctags[i].Groups[1].ToString().ToLower())
					{
						case "n":
							tag.Tagname=HTMLTag.TagName.Br;
							break;
						case "a":
							tag.Tagname=HTMLTag.TagName.A;
							tag.Underline=HTMLTag.AttrValue.Set;
							Link new_link=new Link();
							// href and title are read only when quoted with ' or "; a link without
							// them is still added, so link numbering stays in step.
							Match link_m=Regex.Match(mctags[i].Groups[2].ToString(), "href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
							if(link_m.Success)
								new_link.Href=link_m.Groups[1].ToString();

							link_m=Regex.Match(mctags[i].Groups[2].ToString(), "title\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase);
							if(link_m.Success)
								new_link.Title=link_m.Groups[1].ToString();
							Links.Add(new_link);
							break;
						case "/a":
							tag.Tagname=HTMLTag.TagName.A;
							tag.OpenTag=false;
							break;
						case "b":
							tag.Tagname=HTMLTag.TagName.B;
							tag.Bold=HTMLTag.AttrValue.Set;
							break;
						case "/b":
							tag.Tagname=HTMLTag.TagName.B;
							tag.OpenTag=false;
							break;
						case "u":
							tag.Tagname=HTMLTag.TagName.U;
							tag.Underline=HTMLTag.AttrValue.Set;
							break;
						case "/u":
							tag.Tagname=HTMLTag.TagName.U;
							tag.OpenTag=false;
							break;
						case "i":
							tag.Tagname=HTMLTag.TagName.I;
							tag.Italic=HTMLTag.AttrValue.Set;
							break;
						case "/i":
							tag.Tagname=HTMLTag.TagName.I;
							tag.OpenTag=false;
							break;
						case "c":
							tag.Tagname=HTMLTag.TagName.Center;
							tag.Align=HTMLTag.TextAlign.Center;
							break;
						case "/c":
							tag.Tagname=HTMLTag.TagName.Center;
							tag.OpenTag=false;
							break;
						case "s":
							tag.Tagname=HTMLTag.TagName.S;
							tag.StrikeOut=HTMLTag.AttrValue.Set;
							break;
						case "p":
							tag.Tagname=HTMLTag.TagName.P;
							break;
						case "/p":
							tag.Tagname=HTMLTag.TagName.P;
							tag.OpenTag=false;
							break;
						case "/s":
							tag.Tagname=HTMLTag.TagName.S;
							tag.OpenTag=false;
							break;
						case "f":
							tag.Tagname=HTMLTag.TagName.Span;
							break;
						case "/f":
							tag.Tagname=HTMLTag.TagName.Span;
							tag.OpenTag=false;
							break;
					}

					// Each style property is matched by its own regex against the whole style
					// attribute, so properties may appear in any order and are separated by spaces
					// or semicolons.
					if(mctags[i].Groups[2].ToString().ToLower().IndexOf("style")!=-1)
					{
						Match style=Regex.Match(mctags[i].Groups[2].ToString(), @"style\s*=\s*[""']"
							+ @"(?:[^""']*\s+|[^""']*;\s*|\s*)"
							+ @"color\s*:\s*(#?[0-9a-f]{6}|red|green|blue|black|white|yellow|gray)"
							+ @"(?:\s+[^""']*|\s*;[^""']*|\s*)"
							+ @"[""']", RegexOptions.IgnoreCase | RegexOptions.Singleline);

						if(style.Success)
						{
							tag.ColorIsSet=true;
							string color=style.Groups[1].ToString().ToLower();
							switch(color)
							{
								case "red":
									tag.Color=Color.Red;
									break;
								case "green":
									tag.Color=Color.Green;
									break;
								case "blue":
									tag.Color=Color.Blue;
									break;
								case "black":
									tag.Color=Color.Black;
									break;
								case "white":
									tag.Color=Color.White;
									break;
								case "yellow":
									tag.Color=Color.Yellow;
									break;
								case "gray":
									tag.Color=Color.Gray;
									break;
								default:
									// Hex colours keep their last six digits behind an "ff" alpha
									// prefix. Example: "#1a2b3c" becomes "ff1a2b3c", an opaque
									// ARGB value passed to FromArgb.
									tag.Color=Color.FromArgb(Int32.Parse("ff"+color.Substring(color.Length-6), System.Globalization.NumberStyles.HexNumber));
									break;
							}
						}

						style=Regex.Match(mctags[i].Groups[2].ToString(), @"style\s*=\s*[""']"
							+ @"(?:[^""']*\s+|[^""']*;\s*|\s*)"
							+ @"text-decoration\s*:((?:\s*(?:underline|line-through|none))+)"
							+ @"(?:\s+[^""']*|\s*;[^""']*|\s*)"
							+ @"[""']", RegexOptions.IgnoreCase | RegexOptions.Singleline);
						if(style.Success)
						{
							string dec=style.Groups[1].ToString().ToLower();
							// "none" clears underline and strike-out, but not on u or s tags
							// themselves. Because the checks for "underline" and "line-through"
							// come after it, a value naming both none and underline ends up
							// underlined.
							if(dec.IndexOf("none")!=-1)
							{
								if(tag.Tagname!= HTMLTag.TagName.U) tag.Underline=HTMLTag.AttrValue.Unset;
								if(tag.Tagname!= HTMLTag.TagName.S) tag.StrikeOut=HTMLTag.AttrValue.Unset;
							}
							if(dec.IndexOf("underline")!=-1)
							{
								tag.Underline=HTMLTag.AttrValue.Set;
							}
							if(dec.IndexOf("line-through")!=-1)
							{
								tag.StrikeOut=HTMLTag.AttrValue.Set;
							}
						}
						style=Regex.Match(mctags[i].Groups[2].ToString(), @"style\s*=\s*[""']"
							+ @"(?:[^""']*\s+|[^""']*;\s*|\s*)"
							+ @"font-style\s*:((?:\s*(?:italic|none))+)"
							+ @"(?:\s+[^""']*|\s*;[^""']*|\s*)"
							+ @"[""']", RegexOptions.IgnoreCase | RegexOptions.Singleline);
						if(style.Success)
						{
							string dec=style.Groups[1].ToString().ToLower();
							// "none" cannot cancel italic on an i tag; "italic" is tested
							// afterwards, so it wins when both words appear.
							if(dec.IndexOf("none")!=-1 && tag.Tagname!= HTMLTag.TagName.I)
							{
								tag.Italic=HTMLTag.AttrValue.Unset;
							}
							if(dec.IndexOf("italic")!=-1)
							{
								tag.Italic=HTMLTag.AttrValue.Set;
							}
						}
						style=Regex.Match(mctags[i].Groups[2].ToString(), @"style\s*=\s*[""']"
							+ @"(?:[^""']*\s+|[^""']*;\s*|\s*)"
							+ @"font-weight\s*:((?:\s*(?:bold|normal))+)"
							+ @"(?:\s+[^""']*|\s*;[^""']*|\s*)"
							+ @"[""']", RegexOptions.IgnoreCase | RegexOptions.Singleline);
						if(style.Success)
						{
							string dec=style.Groups[1].ToString().ToLower();
							// In the same way "normal" does not clear bold on a b tag, and "bold"
							// wins when both are present.
							if(dec.IndexOf("normal")!=-1 && tag.Tagname!= HTMLTag.TagName.B)
							{
								tag.Bold=HTMLTag.AttrValue.Unset;
							}
							if(dec.IndexOf("bold")!=-1)
							{
								tag.Bold=HTMLTag.AttrValue.Set;
							}
						}
						// text-align is read only on p tags; c tags already carry Center alignment
						// from the switch.
						if(tag.Tagname==HTMLTag.TagName.P)
						{
							style=Regex.Match(mctags[i].Groups[2].ToString(), @"style\s*=\s*[""']"
								+ @"(?:[^""']*\s+|[^""']*;\s*|\s*)"
								+ @"text-align\s*:\s*(left|right|center|justify)"
								+ @"(?:\s+[^""']*|\s*;[^""']*|\s*)"
								+ @"[""']", RegexOptions.IgnoreCase | RegexOptions.Singleline);
							if(style.Success)
							{
								string align=style.Groups[1].ToString().ToLower();
								switch(align)
								{
									case "left":
										tag.Align=HTMLTag.TextAlign.Left;
										break;
									case "right":
										tag.Align=HTMLTag.TextAlign.Right;
										break;
									case "center":
										tag.Align=HTMLTag.TextAlign.Center;
										break;
									case "justify":
										tag.Align=HTMLTag.TextAlign.Justify;
										break;
									default:
										tag.Align=HTMLTag.TextAlign.Inherit;
										break;
								}
							}

						}
					}
					aTags[i]=tag;
				}

				//build output lines
				Color active_color=ColorDefaultText;
				// lines holds the text of each output line. Its count also serves as the current
				// line index, and right_border and space_count get one entry per finished line, in
				// the same order.
				StringCollection lines=new StringCollection();
				lines.Add("");
				int last_index=0;
				float x=Rectangle.Left;

				FontFamily active_ffam=m_Font.FontFamily;
				// Font size is tracked in pixels; tags never change the family or size, only the
				// style.
				float active_size=m_FontSizeInPixels;
				FontStyle active_fstyle=m_Font.Style;
				FontStyle base_fstyle=active_fstyle;

				StrMeasure mstr=new StrMeasure();
				mstr.SetFont(active_ffam, active_size, base_fstyle); 

				HTMLTag.TextAlign active_align=HTMLTag.TextAlign.Left;
				HTMLTag.TextAlign base_align=active_align;

				//output tag's array
				HTMLTag[] open_tags=new HTMLTag[1024];
				int open_tag_count=0;
				//should we link text
				bool link=false;
				int linknum=0;

				HTMLTag prev_tag=null;

				int len=aTags.Length;
				// easytext collects each word or space fragment with its position. right_border
				// holds each line's unused width after its trailing spaces are trimmed, and
				// space_count the number of spaces on that line.
				ArrayList easytext=new ArrayList();
				ArrayList right_border=new ArrayList();
				ArrayList space_count=new ArrayList();
				int Spaces=0;

				// The loop runs len+1 times: each step draws the text before tag i and then
				// applies tag i, and the final step draws only the text after the last tag.
				for(int i=0; i<=len;i++)
				{
					string id;
					if(i<len)
					{
						prev_tag=aTags[i];
						int tag_index=prev_tag.Index;
						// id is the text between the previous tag's position and this tag's
						// position.
						id=sInput.Substring(last_index, tag_index-last_index);
						last_index=tag_index;
					}
					else
					{
						id=sInput.Substring(last_index);
					}

					// Leading or trailing spaces in a segment produce empty entries, which add no
					// word but still decide below whether a separating space is needed.
					string[] val=id.Split(' ');
					for(int ii=0; ii<val.Length; ii++)
					{
						string s=val[ii];
						if(s!="")
						{
							float s_width=mstr.StrLen(s);
							// A word that starts an empty line is placed even when it is wider
							// than Rectangle, so one overlong word cannot loop forever; any other
							// word must end before Rectangle.Right.
							if(lines[lines.Count-1].Length==0 || x+s_width<Rectangle.Right )
							{
								lines[lines.Count-1]+=s;

								EasyText et=new EasyText();
								et.Color=active_color;
								et.Text=s;
								et.Left=x;
								et.Line=lines.Count-1;
								// The vertical position comes from the line index alone, so every
								// line is m_LineHeight tall whatever fonts it contains.
								et.Top=m_LineHeight*et.Line+Rectangle.Top;
								et.Width=s_width;
								et.FontStyle=active_fstyle;
								et.FontFamily=active_ffam;
								et.FontSize=active_size;
								et.SpaceCount=Spaces;
								et.Align=active_align;
								if(link)
									et.LinkPos=linknum-1;
								easytext.Add(et);

								x+=s_width;
							}
							else
							{
								//break
								lines.Add("");
								// Trailing spaces on the line being closed are removed and their
								// widths and counts taken back, so the recorded border and space
								// count describe visible text only.
								for(int k=easytext.Count-1;k>=0; k--)
								{
									EasyText last=easytext[k] as EasyText;
									if(last.Text==" ")
									{
										Spaces--;
										x-=last.Width;
										easytext.Remove(last);
									}
									else
									{
										k=-1;
									}
								}
								// This leftover width sets how far right and centred lines shift,
								// and how much justified lines stretch.
								right_border.Add(Rectangle.Right - x);
								space_count.Add(Spaces);
								Spaces=0;

								x=Rectangle.Left;

								lines[lines.Count-1]+=s;
								EasyText et=new EasyText();
								et.Color=active_color;
								et.Text=s;
								et.Left=x;
								et.Line=lines.Count-1;
								et.Top=m_LineHeight*et.Line+Rectangle.Top;
								et.Width=s_width;
								et.FontStyle=active_fstyle;
								et.FontFamily=active_ffam;
								et.FontSize=active_size;
								// The first word on a new line comes after no space, so
								// justification leaves it at the left edge.
								et.SpaceCount=0;
								et.Align=active_align;
								if(link)
									et.LinkPos=linknum-1;
								easytext.Add(et);

								x+=s_width;
							}
						}

						if(ii<val.Length-1)
						{
							// A space goes between words, never before the first word of an empty
							// line, and never doubles a space already at the end of the line.
							if(s!="" || ii!=0 || lines[lines.Count-1].Length!=0)
							{
								if(lines[lines.Count-1][lines[lines.Count-1].Length-1]!=' ')
								{
									float space_width=mstr.CharLen(' ');
									lines[lines.Count-1]+=' ';
									Spaces++;

									EasyText et=new EasyText();
									et.Color=active_color;
									et.Text=" ";
									et.Left=x;
									et.Line=lines.Count-1;
									et.Top=m_LineHeight*et.Line+Rectangle.Top;
									et.Width=space_width;
									et.FontStyle=active_fstyle;
									et.FontFamily=active_ffam;
									et.FontSize=active_size;
									et.SpaceCount=Spaces;
									et.Align=active_align;
									if(link)
										et.LinkPos=linknum-1;
									easytext.Add(et);

									x+=space_width;
								}
							}
						}
					}

					if(i<len)
					{
						if(prev_tag.OpenTag)
						{
							switch(prev_tag.Tagname)
							{
								// A break ends the line. A justified line ended this way gets
								// border 0, so it is not stretched.
								case HTMLTag.TagName.Br:
									lines.Add("");
									for(int k=easytext.Count-1;k>=0; k--)
									{
										EasyText et=easytext[k] as EasyText;
										if(et.Text==" ")
										{
											Spaces--;
											x-=et.Width;
											easytext.Remove(et);
										}
										else
										{
											k=-1;
										}
									}
									if(active_align==HTMLTag.TextAlign.Justify)
										right_border.Add(0f);
									else
										right_border.Add(Rectangle.Right-x);

									space_count.Add(Spaces);
									Spaces=0;

									x=Rectangle.Left;
									break;
								case HTMLTag.TagName.A:
									open_tags[open_tag_count++]=prev_tag;
									linknum++;
									link=true;
									break;
								case HTMLTag.TagName.Center:
									// Center and P start a new line only when the current line has
									// visible text, so a block at the top or straight after a
									// break adds no blank line.
									if(lines[lines.Count-1].Trim()!="")
									{
										lines.Add("");
										for(int k=easytext.Count-1;k>=0; k--)
										{
											EasyText et=easytext[k] as EasyText;
											if(et.Text==" ")
											{
												Spaces--;
												x-=et.Width;
												easytext.Remove(et);
											}
											else
											{
												k=-1;
											}
										}
										right_border.Add(Rectangle.Right-x);
										space_count.Add(Spaces);
									}

									Spaces=0;
									x=Rectangle.Left;
									open_tags[open_tag_count++]=prev_tag;
									break;
								case HTMLTag.TagName.P:
									if(lines[lines.Count-1].Trim()!="")
									{
										lines.Add("");
										for(int k=easytext.Count-1;k>=0; k--)
										{
											EasyText et=easytext[k] as EasyText;
											if(et.Text==" ")
											{
												Spaces--;
												x-=et.Width;
												easytext.Remove(et);
											}
											else
											{
												k=-1;
											}
										}
										right_border.Add(Rectangle.Right-x);
										space_count.Add(Spaces);
									}
									
									Spaces=0;
									x=Rectangle.Left;
									open_tags[open_tag_count++]=prev_tag;
									break;
								case HTMLTag.TagName.B:
								case HTMLTag.TagName.I:
								case HTMLTag.TagName.S:
								case HTMLTag.TagName.U:
								case HTMLTag.TagName.Span:
									open_tags[open_tag_count++]=prev_tag;
									break;
							}
						}
						else
						{
							//if it's a link tag - remove link attribute
							if(prev_tag.Tagname==HTMLTag.TagName.A)
								link=false;

							// Closing a centre or paragraph block always ends the line, so the
							// next text begins under the block.
							if(prev_tag.Tagname==HTMLTag.TagName.Center || prev_tag.Tagname==HTMLTag.TagName.P)
							{
								lines.Add("");
								for(int k=easytext.Count-1;k>=0; k--)
								{
									EasyText et=easytext[k] as EasyText;
									if(et.Text==" ")
									{
										Spaces--;
										x-=et.Width;
										easytext.Remove(et);
									}
									else
									{
										k=-1;
									}
								}
								if(active_align==HTMLTag.TextAlign.Justify)
									right_border.Add(0f);
								else
									right_border.Add(Rectangle.Right - x);
								space_count.Add(Spaces);
								Spaces=0;

								x=Rectangle.Left;
							}

							//erase tag from open tags array
							for(int k=open_tag_count-1; k>=0; k--)
							{
								// open_tags holds the same HTMLTag objects as aTags, so marking
								// the most recent open tag of this name as Noname also hides it
								// from the colour and alignment lookbacks below.
								if(open_tags[k].Tagname==prev_tag.Tagname)
								{
									open_tags[k].Tagname= HTMLTag.TagName.Noname;
									break;
								}
							}
						}

						//set font and color
						FontStyle new_fstyle=base_fstyle;
						for(int ii=0; ii<open_tag_count; ii++)
						{
							if(open_tags[ii].Tagname!=HTMLTag.TagName.Noname)
							{
								if(open_tags[ii].Bold==HTMLTag.AttrValue.Set)
									new_fstyle|=FontStyle.Bold;
								else if(open_tags[ii].Bold==HTMLTag.AttrValue.Unset)
									new_fstyle&= FontStyle.Italic | FontStyle.Underline | FontStyle.Strikeout;

								if(open_tags[ii].Italic==HTMLTag.AttrValue.Set)
									new_fstyle|=FontStyle.Italic;
								else if(open_tags[ii].Italic==HTMLTag.AttrValue.Unset)
									new_fstyle&= FontStyle.Bold | FontStyle.Underline | FontStyle.Strikeout;

								if(open_tags[ii].Underline==HTMLTag.AttrValue.Set)
									new_fstyle|=FontStyle.Underline;
								else if(open_tags[ii].Underline==HTMLTag.AttrValue.Unset)
									new_fstyle&= FontStyle.Bold | FontStyle.Italic | FontStyle.Strikeout;

								if(open_tags[ii].StrikeOut==HTMLTag.AttrValue.Set)
									new_fstyle|=FontStyle.Strikeout;
								else if(open_tags[ii].StrikeOut==HTMLTag.AttrValue.Unset)
									new_fstyle&= FontStyle.Bold | FontStyle.Italic | FontStyle.Underline;
							}
						}
						if(new_fstyle!=active_fstyle)
						{
							active_fstyle=new_fstyle;
							// The measurer is reset only when the style changes, so later widths
							// use the new style.
							mstr.SetFont(active_ffam, active_size, active_fstyle); 
						}

						//setting color
						if(prev_tag.Tagname==HTMLTag.TagName.A && prev_tag.OpenTag)
						{
							// An opening link uses its own style colour if it has one, otherwise
							// ColorDefaultLink.
							if(prev_tag.ColorIsSet)
								active_color=prev_tag.Color;
							else
								active_color=ColorDefaultLink;
						}
						else
						{
							//find last Color tag. Start from current prev_tag
							int k=i;
							// Otherwise the scan walks back from the current tag to the nearest
							// tag that sets a colour and is still open. When none is found the
							// colour falls back to ColorDefaultText.
							for(; k>=0 && (!aTags[k].ColorIsSet || aTags[k].Tagname==HTMLTag.TagName.Noname) ;k--);
							if(k<0)
								active_color=ColorDefaultText;
							else
								active_color=aTags[k].Color;
						}

						int alignTag=i;
						// Alignment follows the same rule: the nearest open tag with an explicit
						// alignment, else Left.
						for(; alignTag>=0 && (aTags[alignTag].Align==HTMLTag.TextAlign.Inherit || aTags[alignTag].Tagname==HTMLTag.TagName.Noname) ;alignTag--);
						if(alignTag<0)
							active_align=base_align;
						else
							active_align=aTags[alignTag].Align;
					}
				}

				//erase space in the end of the line
				for(int k=easytext.Count-1;k>=0; k--)
				{
					EasyText et=easytext[k] as EasyText;
					if(et.Text==" ")
					{
						Spaces--;
						x-=et.Width;
						easytext.Remove(et);
					}
					else
					{
						k=-1;
					}
				}
				if(active_align==HTMLTag.TextAlign.Justify)
					right_border.Add(0f);
				else
					right_border.Add(Rectangle.Right-x);
				space_count.Add(Spaces);

				//draw the text
				IntPtr hdc = Hdc==IntPtr.Zero ? Graphics.GetHdc() : Hdc;
				// Mode 1 is GDI's transparent background mode, so text is drawn without filling
				// the area behind the glyphs.
				SetBkMode(hdc, 1);
				
				for(int i=0; i<easytext.Count;i++)
				{
					EasyText et=easytext[i] as EasyText;

					int LineSpaces=(int)space_count[et.Line];
					float rborder=(float)right_border[et.Line];

					// Fragments can differ in font style, so the font is set again before each one
					// is drawn.
					mstr.SetFont(et.FontFamily, et.FontSize, et.FontStyle); 
					// Text is drawn m_TopMargin above the layout position; link rectangles use
					// this same offset, so hit areas match the drawn text.
					float talign=et.Top - m_TopMargin;

					switch(et.Align)
					{
						case HTMLTag.TextAlign.Left:
						{
							mstr.DrawString(hdc, et.Text, et.Color, et.Left, talign);
							if(et.LinkPos==-1)
								break;
							//add rectangle to link
							Link lnk_left_1=Links[et.LinkPos] as Link;
							lnk_left_1.Rectangles.Add(new RectangleF(et.Left, talign, et.Width, m_LineHeight));
							break;
						}
						case HTMLTag.TextAlign.Right:
						{
							// Right alignment shifts every fragment of the line by the whole
							// leftover width.
							mstr.DrawString(hdc, et.Text, et.Color, rborder+et.Left, talign);
							if(et.LinkPos==-1)
								break;
							//add rectangle to link
							Link lnk_right=Links[et.LinkPos] as Link;
							lnk_right.Rectangles.Add(new RectangleF(rborder+et.Left, talign, et.Width, m_LineHeight));
							break;
						}
						case HTMLTag.TextAlign.Justify:
							//no spaces in the line - align to left
							if(LineSpaces==0)
							{
								mstr.DrawString(hdc, et.Text, et.Color, et.Left, talign);
								if(et.LinkPos==-1)
									break;
								//add rectangle to link
								Link lnk_just_left=Links[et.LinkPos] as Link;
								lnk_just_left.Rectangles.Add(new RectangleF(et.Left, talign, et.Width, m_LineHeight));
								break;
							}

							if(et.Text==" ")
							{
								float OldCharPos;
								//find prev text's right edge
								if(i==0)
								{
									OldCharPos=0;
								}
								else
								{
									EasyText et1=easytext[i-1] as EasyText;
									if(et1.Line!=et.Line)
										OldCharPos=0;
									else
										OldCharPos=et1.Left+rborder*et1.SpaceCount/LineSpaces+et1.Width;
								}

								// Each fragment moves right by rborder*SpaceCount/LineSpaces.
								// Example: rborder 30 and three spaces give shifts of 10, 20 and
								// 30, so the last word ends at the right edge.
								float NewCharPos=et.Left + rborder*et.SpaceCount/LineSpaces;

								//if positions are not equal - then draw spaces
								for(float ii=OldCharPos; ii<NewCharPos; ii+=et.Width)
									mstr.DrawString(hdc, et.Text, et.Color, ii, talign);
								mstr.DrawString(hdc, et.Text, et.Color, NewCharPos, talign);

								if(et.LinkPos==-1)
									break;
								//add rectangle to link
								Link lnk_just_space=Links[et.LinkPos] as Link;
								// The link rectangle of a widened space spans the whole gap, so
								// the link area has no holes.
								lnk_just_space.Rectangles.Add(new RectangleF(OldCharPos, talign, et.Width+NewCharPos-OldCharPos, m_LineHeight));
							}
							else
							{
								mstr.DrawString(hdc, et.Text, et.Color, et.Left + rborder*et.SpaceCount/LineSpaces, talign);
								if(et.LinkPos==-1)
									break;
								//add rectangle to link
								Link lnk_just=Links[et.LinkPos] as Link;
								lnk_just.Rectangles.Add(new RectangleF(et.Left + rborder*et.SpaceCount/LineSpaces, talign, et.Width, m_LineHeight));
							}
							break;
						case HTMLTag.TextAlign.Center:
						{
							// Centred lines shift by half the leftover width.
							mstr.DrawString(hdc, et.Text, et.Color, et.Left+rborder/2, talign);
							if(et.LinkPos==-1)
								break;
							//add rectangle to link
							Link lnk_center=Links[et.LinkPos] as Link;
							lnk_center.Rectangles.Add(new RectangleF(rborder/2+et.Left, talign, et.Width, m_LineHeight));
							break;
						}
					}

				}
				if(Hdc==IntPtr.Zero)
					Graphics.ReleaseHdc(hdc);
				// mstr is created in this method, so it is disposed here after the last fragment
				// is drawn.
				mstr.Dispose();
			}
		}
	}
}
