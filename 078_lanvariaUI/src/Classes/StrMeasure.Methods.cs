/*
 * Measures and draws tab-expanded, word-wrapped text with colored spans and a selection through
 * GDI, and maps a horizontal mouse position back to a character index. DrawStringMultiline walks
 * the string one source line at a time, wraps each line to the client width at separator
 * characters, and builds per-line colored runs from the settings' spans and selection. It then
 * hands each visible wrapped line to DrawStringTabs, which paints each tab segment piece by piece
 * in its run colors. All measuring reads the shared m_Widths table, which InitWidths builds lazily
 * and Dispose clears.
 */
using System;
using System.Runtime.InteropServices;

namespace lanvaria.UI.Classes
{
	public partial class CStatic
	{
		public partial class StrMeasure: IDisposable
		{
			/// <summary>
			/// Рисует строку. Разбивает на строки, разрешает табуляцию
			/// </summary>
			public System.Drawing.SizeF DrawStringMultiline(System.IntPtr hdc, string str, System.Drawing.Color color, int lineHeight, System.Drawing.Rectangle client, System.Drawing.Rectangle screen, CStringSettings settings)
			{
				// The width table is built on first use; every measuring entry point checks for it
				// before indexing it by character code.
				if (m_Widths == null) InitWidths(hdc);

				// The font and the clip rectangle r are set only for a real device context; with a
				// zero handle the method only measures, because drawing below is also skipped.
				if (hdc != System.IntPtr.Zero)
				{
					SelectObject(hdc, m_Hfont);
					r.left = screen.Left;
					r.right = screen.Right;
					r.top = screen.Top;
					r.bottom = screen.Bottom;
				}

				int lightsIndex = 0;
				int[] crlfs = (settings == null)? null:settings.CRLFs;
				float[] widths = (settings == null)? null:settings.Widths;
				// Without a positive TabWidth, a tab stop is eight times the width at entry 120 of
				// the table.
				float tabWidth = ((settings == null || settings.TabWidth <= 0)? 8*m_Widths[120]:settings.TabWidth);

				// A negative SelLength marks a backwards selection and is normalized so the start
				// is the lower end; e.g. SelStart 10, SelLength -4 gives start 6, length 4.
				int selStart = (settings == null)? 0:(settings.SelLength < 0)? settings.SelStart + settings.SelLength:settings.SelStart;
				int selLength = (settings == null)? 0:(settings.SelLength < 0)? -settings.SelLength:settings.SelLength;

				System.Drawing.SizeF size = new System.Drawing.SizeF(0,0);
				int x = client.Left;
				int y = client.Top;
				int size_cx = client.Width;
				int rect_bottom = screen.Bottom;
				int rect_top = screen.Top - lineHeight;
				int end = str.Length;
				// lefts holds the x offset of each tab segment in the current wrapped line; entry
				// 0 is the line start, and the array grows in ETO_GLYPH_INDEX steps.
				float[] lefts = new float[ETO_GLYPH_INDEX];
				int to = 0;
				int indexCR = 0;
				int indexCRCR = 0;
				int row = 0;
				// int.MaxValue means unbounded width; a bounded width forces every row to be laid
				// out, and only unforced layout uses the visible row window.
				bool forceSize = size_cx != int.MaxValue;
				bool force = (forceSize || (settings != null && settings.Force));
				// E.g. screen top 45 px below client top, screen bottom 100 px below, lineHeight
				// 15: minrow is 3 and maxrow is (100+14)/15-1 = 6.
				int minrow = (force)? 0:(screen.Top - client.Top)/lineHeight;
				int maxrow = (force)? int.MaxValue:(screen.Bottom - client.Top + lineHeight-1)/lineHeight - 1;

				// With precomputed breaks, layout jumps straight to the first visible row:
				// crlfs[row-1] is the break ending the previous row, and text resumes two
				// characters later.
				if (!forceSize && !force && crlfs != null && (minrow > 0) && (minrow < crlfs.Length))
				{
					row = minrow;
					y += row * lineHeight;
					indexCR = crlfs[row - 1];
					indexCRCR = indexCR + 2;
					to = indexCRCR;

					if (settings.Lights != null)
					{
						// Поиск первого крашеного
						int minIndex = 0;
						int midIndex;
						int maxIndex = settings.Lights.Length;

						// Binary search for where the per-line span scan should begin, so it does
						// not restart at span 0; it relies on Lights being sorted by Index.
						while ((maxIndex - minIndex) > 1)
						{
							midIndex = (maxIndex + minIndex)/2;

							if (settings.Lights[midIndex].Index + settings.Lights[minIndex].Count <= to)
							{
								minIndex = midIndex;
							}
							else
							{
								maxIndex = midIndex;
							}
						}

						lightsIndex = minIndex;
						// End of Поиск первого крашеного
					}
				}

				// Each pass handles one source line up to the next \r\n or the string end; indexCR
				// is -1 after the last line, which ends the loop.
				while (indexCR != -1)
				{
					indexCR = (crlfs == null)? str.IndexOf("\r\n", indexCRCR):crlfs[row];
					int rowEnd = ((indexCR != -1)? indexCR:end);

					// Rows outside the window are only stepped over, not measured; the first row
					// past maxrow stops the loop, so the returned height ends there.
					if (!force && (row < minrow || row > maxrow))
					{
						if (row > maxrow) break;
						y += lineHeight;
						to = rowEnd;
					}
					else if (rowEnd == indexCRCR)
					{
						// An empty line still takes one line height and records a width of zero.
						if (widths != null)
						{
							widths[row] = 0;
						}
						y += lineHeight;
					}
					else
					{
						// Each pass measures characters until the width exceeds size_cx, backs up
						// to fit and to the last separator, and yields one wrapped line.
						while (to < rowEnd)
						{
							int tLeft = to;
							int lefti = 0;
							float left = 0;
							lefts[lefti++] = 0;

							do
							{
								char chr = str[to++];

								if (chr == '\t')
								{
									// A tab snaps to the next multiple of tabWidth: with tabWidth
									// 32 and left 40, (40+32)/32 truncates to 2, giving 64; a tab
									// at exactly 64 moves to 96.
									left = ((int)((left + tabWidth) / tabWidth)) * tabWidth;
									if (lefti == lefts.Length)
									{
										float[] tleft = lefts;
										lefts = new float[lefts.Length + ETO_GLYPH_INDEX];
										System.Array.Copy(tleft, lefts, tleft.Length);
									}
									lefts[lefti++] = left;
								}
								else
								{
									left += m_Widths[chr];
								}
							}
							while (left <= size_cx && to < rowEnd);

							if (widths != null)
							{
								widths[row] = left;
							}

							if (size.Width < left)
							{
								size.Width = left;
							}

							// The character that pushed past the limit is given back unless it is
							// the only one, so each wrapped line holds at least one character and
							// the loop always advances.
							if (left > size_cx && to > tLeft + 1)
							{
								--to;
							}

							// If the line continues, the break moves to just after the last
							// separator found searching back from to; with none, the word is cut
							// at the width limit.
							if (to < rowEnd)
							{
								int j = str.LastIndexOfAny(separators, to, to - tLeft);
								if (j != -1)
								{
									to = j + 1;
								}
							}

							// Only lines whose top lies in (screen.Top - lineHeight,
							// screen.Bottom] are drawn, so lines cut by either edge are still
							// painted.
							if (hdc != System.IntPtr.Zero && y <= rect_bottom && y > rect_top)
							{
								int toLen = to - tLeft;
								string strTo = str.Substring(tLeft, toLen);

								CLight[] lights = null;
								System.Collections.ArrayList sl;

								// Converts global spans into contiguous runs relative to this
								// wrapped line: gaps get the default color, spans are clipped to
								// the line, and indToAdd tracks how far the line is already
								// covered.
								if (settings != null && settings.Lights != null)
								{
									sl = new System.Collections.ArrayList();
									int indToAdd = tLeft;
									CLight light2;
									int lightsLength = settings.Lights.Length;
									int toadd;
									int toAdd2;

									for (int i = lightsIndex; i < lightsLength; i++)
									{
										CLight light = settings.Lights[i];

										// The span starts after this line, so the rest of the line
										// takes the default color and the scan stops.
										if (tLeft + toLen <= light.Index)
										{
											toadd = indToAdd - tLeft;
											toAdd2 = toLen - toadd;
											indToAdd += toAdd2;
											
											if (toAdd2 > 0)
											{
												light2 = new CLight();
												
												light2.Color = color;
												light2.Index = toadd;
												light2.Count = toAdd2;
												sl.Add(light2);
											}

											break;
										}

										if (light.Count > 0 && light.Index + light.Count > tLeft)
										{
											// The span starts inside the line: default text up to
											// it, then either the whole span, remembering i so the
											// next line resumes here, or the remainder of the line
											// if the span runs past it.
											if (light.Index > tLeft)
											{
												toadd = indToAdd - tLeft;
												toAdd2 = light.Index - indToAdd;
												indToAdd += toAdd2;

												if (toAdd2 > 0)
												{
													light2 = new CLight();
												
													light2.Color = color;
													light2.Index = toadd;
													light2.Count = toAdd2;
													sl.Add(light2);
												}

												if (light.Index + light.Count < tLeft + toLen)
												{
													toadd = indToAdd - tLeft;
													toAdd2 = light.Count;
													indToAdd += toAdd2;

													if (toAdd2 > 0)
													{
														light2 = new CLight();
												
														light2.Color = light.Color;
														light2.Index = toadd;
														light2.Count = toAdd2;
														sl.Add(light2);
													}

													lightsIndex = i;
												}
												else
												{
													toadd = indToAdd - tLeft;
													toAdd2 = toLen - toadd;
													indToAdd += toAdd2;

													if (toAdd2 > 0)
													{
														light2 = new CLight();
												
														light2.Color = light.Color;
														light2.Index = toadd;
														light2.Count = toAdd2;
														sl.Add(light2);
													}

													break;
												}
											}
											else
											{
												// The span began before this line and reaches into
												// it: color from the line start to the span end, or
												// the whole line if the span outlasts it.
												if (light.Index + light.Count > tLeft)
												{
													if (light.Index + light.Count <= tLeft + toLen)
													{
														toadd = indToAdd - tLeft;
														toAdd2 = light.Index + light.Count - indToAdd;
														indToAdd += toAdd2;

														if (toAdd2 > 0)
														{
															light2 = new CLight();
												
															light2.Color = light.Color;
															light2.Index = toadd;
															light2.Count = toAdd2;
															sl.Add(light2);
														}

														lightsIndex = i;
													}
													else
													{
														toadd = indToAdd - tLeft;
														toAdd2 = toLen - toadd;
														indToAdd += toAdd2;

														if (toAdd2 > 0)
														{
															light2 = new CLight();
												
															light2.Color = light.Color;
															light2.Index = toadd;
															light2.Count = toAdd2;
															sl.Add(light2);
														}

														break;
													}
												}
											}
										}
									}

									// The tail of the line gets the default color. E.g. a line at
									// offsets 10..19 with one span at 13 of length 4 yields runs
									// (0,3) default, (3,4) span color, (7,3) default. If every
									// span ends before this line, sl stays empty and lights stays
									// null, so the line is drawn in one color.
									if (sl.Count > 0)
									{
										toadd = indToAdd - tLeft;
										toAdd2 = toLen - toadd;
										indToAdd += toAdd2;

										if (toAdd2 > 0)
										{
											light2 = new CLight();
												
											light2.Color = color;
											light2.Index = toadd;
											light2.Count = toAdd2;
											sl.Add(light2);
										}

										lights = sl.ToArray(typeof(CLight)) as CLight[];
									}
								}

								// Overlays the selection in SelColor. selStartToLeft is the
								// selection start relative to this line; the cases are: it covers
								// the whole line, starts inside and runs past the end, starts
								// before and ends inside, or lies fully inside.
								if (selLength > 0)
								{
									CLight light;
									int selStartToLeft = selStart - tLeft;
									int selLengthb = selLength;

									if (lights == null)
									{
										light = new CLight();

										light.Color = color;
										light.Index = 0;
										light.Count = toLen;

										lights = new CLight[] {light};
									}

									if (selStartToLeft <= 0 && (selStartToLeft + selLengthb) >= toLen)
									{
										light = new CLight();
										
										light.Index = 0;
										light.Count = toLen;
										light.Color = settings.SelColor;

										lights = new CLight[] {light};
									}
									else if (selStartToLeft > 0 && selStartToLeft < toLen && selStartToLeft + selLengthb >= toLen)
									{
										// Runs before the selection are kept, the one straddling
										// its start is shortened, and the rest of the line becomes
										// one selection run.
										sl = new System.Collections.ArrayList();

										int i;
										
										for (i = 0; i < lights.Length; i++)
										{
											light = lights[i];

											if (light.Index >= selStartToLeft)
											{
												break;
											}
											if ((light.Index + light.Count) > selStartToLeft)
											{
												light.Count = selStartToLeft - light.Index;
											}

											sl.Add(light);
										}

										light = new CLight();

										light.Index = selStartToLeft;
										light.Count = toLen - selStartToLeft;
										light.Color = settings.SelColor;

										sl.Add(light);

										lights = (sl.ToArray(typeof(CLight)) as CLight[]);
									}
									else if (selStartToLeft <= 0 && (selStartToLeft + selLengthb) > 0 && (selStartToLeft + selLengthb) < toLen)
									{
										// Выделения внутри & начало совпадает
										sl = new System.Collections.ArrayList();
										
										// The leading selection run spans 0 to the selection end;
										// runs ending after endlight are kept, and a straddling
										// one is trimmed to start there.
										light = new CLight();

										light.Index = 0;
										light.Count = selStartToLeft + selLengthb;
										light.Color = settings.SelColor;

										sl.Add(light);

										int endlight = light.Index + light.Count;
										int i;

										for (i = 0; i < lights.Length; i++)
										{
											light = lights[i];

											if ((light.Index + light.Count) > endlight)
											{
												if (light.Index < endlight)
												{
													light.Count = light.Count - (endlight - light.Index);
													light.Index = endlight;
												}

												sl.Add(light);
											}
										}

										lights = (sl.ToArray(typeof(CLight)) as CLight[]);
									}
									else if (selStartToLeft > 0 && (selStartToLeft + selLengthb) < toLen)
									{
										// Выделения внутри и не заканчивается

										sl = new System.Collections.ArrayList();
										// The run straddling the selection start is cloned before
										// shortening, because the second pass below reads the same
										// original runs to keep the part after the selection.
										int i;
										
										for (i = 0; i < lights.Length; i++)
										{
											light = lights[i];

											if (light.Index >= selStartToLeft)
											{
												break;
											}
											if ((light.Index + light.Count) > selStartToLeft)
											{
												light = light.Clone() as CLight;
												light.Count = selStartToLeft - light.Index;
											}

											sl.Add(light);
										}

										light = new CLight();

										light.Index = selStartToLeft;
										light.Count = selLengthb;
										light.Color = settings.SelColor;

										sl.Add(light);

										int endlight = light.Index + light.Count;

										for (i = 0; i < lights.Length; i++)
										{
											light = lights[i];

											if ((light.Index + light.Count) > endlight)
											{
												if (light.Index < endlight)
												{
													light.Count = light.Count - (endlight - light.Index);
													light.Index = endlight;
												}

												sl.Add(light);
											}
										}

										lights = (sl.ToArray(typeof(CLight)) as CLight[]);
									}
								}

								// The offsets in lefts are relative to x, so one array positions
								// every segment of this wrapped line.
								DrawStringTabs(hdc, strTo, color, x, y, r, lefts, lights);
							}

							y += lineHeight;
						}
					}

					// row counts source lines, not wrapped ones, matching the indices of crlfs and
					// widths.
					row++;
					to += 2; // Для \r\n
					indexCRCR = indexCR + 2;
				}

				// The height is the distance from the client top up to the last row processed,
				// including rows stepped over; the width is the widest measured line.
				return new System.Drawing.SizeF(size.Width, y - client.Top);
			}

			/// <summary>
			/// Рисует одну строку с табуляцией и раскраской
			/// </summary>
			private void DrawStringTabs(System.IntPtr hdc, string str, System.Drawing.Color color, float left, float top, RECT rect, float[] lefts, CLight[] lights)
			{
				// Without runs, the string is drawn in one color, one tab segment at a time, each
				// at the lefts offset for its segment index.
				if (lights == null)
				{
					// The COLORREF value packs red in the low byte, then green, then blue.
					SetTextColor(hdc, color.R + (color.G << 8) + (color.B << 16));

					int from = 0;
					int tab = 0;
					int lefti = 0;
					int strEnd = str.Length;

					while (tab != -1)
					{
						tab = str.IndexOf("\t", from);
						int partLen = (tab != -1)? tab - from:strEnd - from;

						if (partLen != 0)
						{
							string part = str.Substring(from, partLen);
							ExtTextOut(hdc, (int)(lefts[lefti] + left), (int)top, 4, ref rect, part, partLen, null);
						}

						from = tab + 1;
						lefti++;
					}

					return;
				}

				// Runs are expected to start at 0; lightIndex points at the next run, so the color
				// in force is lights[lightIndex-1], and partLeft advances by each piece's measured
				// width.
				int start = 0;
				int tabIndex = 0;
				int length = str.Length;
				int tabPos = 0;
				int lightIndex = 1;

				while (tabPos != -1)
				{
					tabPos = str.IndexOf("\t", start);
					int partEnd = (tabPos == -1)? length:tabPos;
					int partLength = partEnd - start;

					if (partLength != 0)
					{
						float partLeft = lefts[tabIndex] + left;

						// lightIndex persists across tab segments; at lights.Length the last run
						// extends to the segment end.
						for (; lightIndex <= lights.Length; lightIndex++)
						{
							int lightStart = (lightIndex < lights.Length)? lights[lightIndex].Index:partEnd;

							if (lightStart > start)
							{
								int count = lightStart - start;
								if (start + count > partEnd)
								{
									count = partEnd - start;
								}

								string piece = str.Substring(start, count);
								System.Drawing.Color lightColor = lights[lightIndex - 1].Color;
								SetTextColor(hdc, lightColor.R + (lightColor.G << 8) + (lightColor.B << 16));
								ExtTextOut(hdc, (int)partLeft, (int)top, 4, ref rect, piece, count, null);

								// Reaching the segment end breaks before lightIndex advances, so
								// the same run continues into the next tab segment.
								if (count == partEnd - start)
								{
									break;
								}

								partLeft += StrLen(piece);
								start += count;
							}
						}
					}

					start = partEnd + 1;
					tabIndex++;
				}
			}

			/// <summary>
			/// Возвращает индекс символа по координате мыши
			/// </summary>
			public int GetCharIndex(string str, float mouseX)
			{
				// Binary search: minLeft is the measured width of str[0..minIndex), and each step
				// measures only the stretch from minIndex to midIndex.
				if (m_Widths == null) InitWidths(System.IntPtr.Zero);

				int maxIndex = str.Length;
				if (maxIndex == 0) return 0;

				int minIndex = 0;
				float minLeft = 0;

				while ((maxIndex - minIndex) > 1)
				{
					int midIndex = (maxIndex + minIndex)/2;
					float midLeft = minLeft;
					midLeft += SubStrLen(str, minIndex, midIndex - minIndex);

					if (midLeft == mouseX) return midIndex;

					if (midLeft < mouseX)
					{
						minIndex = midIndex;
						minLeft = midLeft;
					}
					else
					{
						maxIndex = midIndex;
					}
				}

				// Picks the nearer edge of character minIndex: with minLeft 20, width 8, mouseX 23
				// gives 3 < 5 and returns minIndex; mouseX 25 gives 5 > 3 and returns maxIndex.
				if (mouseX - minLeft < minLeft + m_Widths[str[minIndex]] - mouseX) return minIndex;

				return maxIndex;
			}

			/// <summary>
			/// Возвращает индекс символа по координате мыши с учётом табуляции
			/// </summary>
			public int GetCharIndexTabs(string str, float mouseX, float tabWidth)
			{
				if (m_Widths == null) InitWidths(System.IntPtr.Zero);

				int maxIndex = str.Length;
				if (maxIndex == 0) return 0;

				tabWidth = (tabWidth > 0)? tabWidth:8*m_Widths[120];

				int minIndex = 0;
				float minLeft = 0;
				int midIndex;
				float midLeft;

				while ((maxIndex - minIndex) > 1)
				{
					midIndex = (maxIndex + minIndex)/2;
					midLeft = minLeft;
					// Same search as GetCharIndex, but measured with tabs; the current left
					// position is also passed to SubStrLenTabs.
					midLeft += SubStrLenTabs(str, minIndex, midIndex - minIndex, tabWidth, minLeft);

					if (midLeft == mouseX) return midIndex;

					if (midLeft < mouseX)
					{
						minIndex = midIndex;
						minLeft = midLeft;
					}
					else
					{
						maxIndex = midIndex;
					}
				}

				char chr = str[minIndex];
				// A tab's right edge is the next tab stop, computed as in the layout loop, not a
				// fixed width.
				float right = (chr != '\t')? minLeft + m_Widths[chr]:((int)((minLeft + tabWidth) / tabWidth)) * tabWidth;

				if (mouseX - minLeft < right - mouseX) return minIndex;

				return maxIndex;
			}

			public float FontSize
			{
				get
				{
					return m_FontSize;
				}
			}

			public bool IsDisposed
			{
				get
				{
					return m_IsDisposed;
				}
			}

			/// <summary>
			/// After m_Widths is cleared, the next measuring call rebuilds the table through
			/// InitWidths.
			/// </summary>
			public void Dispose()
			{
				m_Widths = null;
				m_IsDisposed = true;
			}

			/// <summary>
			/// Lights must be sorted by Index for the binary search. CRLFs holds each row's break
			/// offset and must end with -1, which stops the row loop. Widths needs one slot per row
			/// and receives each row's width. Force lays out every row.
			/// </summary>
			public class CStringSettings
			{
				public CLight[] Lights;
				public float TabWidth;
				public int[] CRLFs;
				public float[] Widths;
				public bool Force;
				public int SelStart;
				public int SelLength;
				public System.Drawing.Color SelColor = System.Drawing.SystemColors.HighlightText;
			}

			/// <summary>
			/// Index and Count are offsets in the whole string for settings.Lights, but relative to
			/// one wrapped line in the runs passed to DrawStringTabs; Clone copies all three
			/// fields.
			/// </summary>
			public class CLight: ICloneable
			{
				public int Index;
				public int Count;

				public object Clone()
				{
					CLight light = new CLight();

					light.Index = Index;
					light.Count = Count;
					light.Color = Color;

					return light;
				}

				public System.Drawing.Color Color = System.Drawing.Color.Black;
			}

			/// <summary>
			/// Sequential Unicode layout matching Win32 LOGFONT, with the face name marshaled
			/// inline as a 32-character buffer.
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

			/// <summary>
			/// Matches the Win32 RECT field order, for passing the clip rectangle to ExtTextOut by
			/// reference.
			/// </summary>
			private struct RECT
			{
				public int left;
				public int top;
				public int right;
				public int bottom;
			}
		}
	}
}
