/*
 * Converts an image file into a 1-bit black-and-white image and writes it to another file.
 * ConvertToBitBmpMaxWidth loads the source and walks its pages. It can resize each page to a
 * target width, then sets each pixel white or black by comparing its brightness with a cut-off
 * chosen by ctype, and saves the result. TIFF output gathers every page into one multi-page file,
 * while any other format keeps only the first page. SetIndexedPixel writes single bits into the
 * locked 1bpp buffer, and CopyIndexedData copies a page that is already 1bpp byte for byte.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace lanvaria.Objects
{
	public class CBitmapConverter
	{
		/// <summary>
		/// Private so the class cannot be instantiated; every member is static.
		/// </summary>
		private CBitmapConverter()
		{
		}

		/// <summary>
		/// Returns true once the page loop finishes, and false when the source file is missing or
		/// any step throws; exceptions are logged, not rethrown. maxwidth and stretch decide each
		/// page's size, ctype and cval decide the brightness cut-off, and pixperinch sets the
		/// resolution stored in TIFF output.
		/// </summary>
		public static bool ConvertToBitBmpMaxWidth(	string filesrc, 
													string filedst, 
													ImageFormat imgfmt, 
													int maxwidth, 
													EConvertToBitBmp ctype, 
													float cval,
													EFaxStretchType stretch,
													Point pixperinch)
		{
			if (File.Exists(filesrc))
			{
				Bitmap srcimg = null, visimg = null, mono = null, mainimg = null;
				try
				{
					// Image.FromFile raises OutOfMemoryException for data GDI+ cannot decode, and
					// the first catch below reports that as an invalid file format.
					srcimg = (Bitmap)Bitmap.FromFile(filesrc);

					if (srcimg == null)
						return false;

					// Each pass of the loop selects one page, so srcimg's Width, Height and pixels
					// refer to that page until the next SelectActiveFrame.
					int frmcnt = srcimg.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
					bool istiff = false;
					for (int frm = 0; frm < frmcnt; ++frm)
					{
						srcimg.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, frm);
						visimg = srcimg;
						int h, nw, w;
						h = srcimg.Height;
						w = srcimg.Width;
						nw = w;
						visimg = srcimg;
						// Each case either leaves visimg pointing at srcimg or builds a new 32bpp
						// bitmap of nw by h. Only the XY cases change h, keeping the aspect ratio
						// with integer division: 800x1000 scaled to maxwidth 1600 gives h =
						// 1600*1000/800 = 2000.
						switch (stretch)
						{
							case EFaxStretchType.EnlargeCanvasToMaxWidth:
								if (srcimg.Width < maxwidth)
								{
									nw = maxwidth;
									visimg = new Bitmap(nw, h);

									using (Graphics gr = Graphics.FromImage(visimg))
									{
										gr.FillRectangle(Brushes.White, 0, 0, nw, h);
										// Centres the unscaled page on the white canvas: a
										// 1000-pixel page on a 1728 canvas starts at x =
										// (1728-1000)/2 = 364.
										Rectangle dstrect = new Rectangle((visimg.Width - srcimg.Width) / 2, 0, srcimg.Width, h);
										Rectangle srcrect = new Rectangle(0, 0, w, h);
										gr.DrawImage(srcimg, dstrect, srcrect, GraphicsUnit.Pixel);
									}
								}
								break;

							case EFaxStretchType.FitMaxWidthByX:
								if (srcimg.Width != maxwidth)
								{
									nw = maxwidth;
									visimg = new Bitmap(nw, h);
									using (Graphics gr = Graphics.FromImage(visimg))
										gr.DrawImage(srcimg, 0, 0, nw, h);
								}
								break;

							case EFaxStretchType.FitMaxWidthByXY:
								if (srcimg.Width != maxwidth)
								{
									nw = maxwidth;
									h = (maxwidth * srcimg.Height) / srcimg.Width;
									visimg = new Bitmap(nw, h);
									using (Graphics gr = Graphics.FromImage(visimg))
										gr.DrawImage(srcimg, 0, 0, nw, h);
								}
								break;

							case EFaxStretchType.OnlyEnlargeToMaxWidthByX:
								if (srcimg.Width < maxwidth)
								{
									nw = maxwidth;
									visimg = new Bitmap(nw, h);
									using (Graphics gr = Graphics.FromImage(visimg))
										gr.DrawImage(srcimg, 0, 0, nw, h);
								}
								break;

							case EFaxStretchType.OnlyEnlargeToMaxWidthByXY:
								if (srcimg.Width < maxwidth)
								{
									nw = maxwidth;
									h = (maxwidth * srcimg.Height) / srcimg.Width;
									visimg = new Bitmap(nw, h);
									using (Graphics gr = Graphics.FromImage(visimg))
										gr.DrawImage(srcimg, 0, 0, nw, h);
								}
								break;

							case EFaxStretchType.OnlySmallerToMaxWidthByX:
								if (srcimg.Width > maxwidth)
								{
									nw = maxwidth;
									visimg = new Bitmap(nw, h);
									using (Graphics gr = Graphics.FromImage(visimg))
										gr.DrawImage(srcimg, 0, 0, nw, h);
								}
								break;

							case EFaxStretchType.OnlySmallerToMaxWidthByXY:
								if (srcimg.Width > maxwidth)
								{
									nw = maxwidth;
									h = (maxwidth * srcimg.Height) / srcimg.Width;
									visimg = new Bitmap(nw, h);
									using (Graphics gr = Graphics.FromImage(visimg))
										gr.DrawImage(srcimg, 0, 0, nw, h);
								}
								break;

							case EFaxStretchType.Nothing:
							default:
								break;
						}
					
						// mono always takes the size chosen above, so the bit writes below stay
						// inside its buffer.
						mono = new Bitmap(nw, h, PixelFormat.Format1bppIndexed);

						// The direct copy happens only when no resize took place and the source
						// page is already 1bpp, because every resize case produces a 32bpp bitmap.
						// Both buffers are locked over the same rectangle and format, so their
						// strides match.
						if (visimg.PixelFormat == PixelFormat.Format1bppIndexed)
						{
							BitmapData mapsrc = visimg.LockBits(new Rectangle(0, 0, nw, h),
								ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
							BitmapData mapdst = mono.LockBits(new Rectangle(0, 0, nw, h),
								ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
							
							CopyIndexedData(mapdst, mapsrc);
							visimg.UnlockBits(mapsrc);
							mono.UnlockBits(mapdst);
						}
						else
						{
							// A pixel brighter than border becomes a set bit, which is white in a
							// new 1bpp bitmap's default black-and-white palette; a bit that is not
							// set is black.
							float border = 0.5f;
							BitmapData mapdst = mono.LockBits(new Rectangle(0, 0, mono.Width, mono.Height),
								ImageLockMode.ReadWrite, PixelFormat.Format1bppIndexed);
							float maxbrt = 0, minbrt = 1, deltabrt = 0;
							switch (ctype)
							{
								// cval is used directly as the cut-off on the 0 to 1 brightness
								// scale, so at 1 or above no pixel is brighter and the page comes
								// out all black.
								case EConvertToBitBmp.ContrastValue:
									border = cval;
									for (int y = 0; y < h; ++y)
									{
										for (int x = 0; x < nw; ++x)
										{
											SetIndexedPixel(x, y, mapdst, 
												(visimg.GetPixel(x, y).GetBrightness() > border));
										}
									}
									break;

								// Scans once for the darkest and brightest pixel, then puts the
								// cut-off cval of the way between them: min 0.2, max 0.8 and cval
								// 0.5 give 0.2 + 0.6*0.5 = 0.5.
								case EConvertToBitBmp.PercentValue:
									for (int y = 0; y < h; ++y)
									{
										for (int x = 0; x < nw; ++x)
										{
											float brt = visimg.GetPixel(x, y).GetBrightness();
											maxbrt = Math.Max(brt, maxbrt);
											minbrt = Math.Min(brt, minbrt);
										}
									}
									border = minbrt + (maxbrt - minbrt) * cval;   
									for (int y = 0; y < h; ++y)
									{
										for (int x = 0; x < nw; ++x)
										{
											SetIndexedPixel(x, y, mapdst, 
												(visimg.GetPixel(x, y).GetBrightness() > border));
										}
									}
									break;

								// Builds a 100-bucket brightness histogram, where a brightness of
								// exactly 1.0 is folded into bucket 99. It then takes the cut-off
								// at the bucket where the running count first passes cval times
								// the pixel count.
								case EConvertToBitBmp.FillValue:
									{
										int[] burt = new int[100];
										int i;
										for (i = 0; i < 100; ++i)
											burt[i] = 0;
										int wh, ww;
										float brt;
										int bid;
										for (wh = 0; wh < h; ++wh)
										{
											for (ww = 0; ww < nw; ++ww)
											{
												brt = visimg.GetPixel(ww, wh).GetBrightness();
												bid = (int)(brt * 100f);
												if (bid == 100)
													bid = 99;
												burt[bid]++;
											}
										}
										// For 100x100 pixels and cval 0.3, cntf = 3000 and cnth =
										// 5000. If the running count first passes 3000 at bucket
										// 40 with 3200, border becomes 0.40. If it reaches 6000
										// there, past half the pixels, border steps back to 0.39.
										// If the count never passes cntf, border stays 0.5.
										int cnt = 0, cntf = (int)((float)(nw * h) * cval), cnth = (nw * h) / 2;
										for (i = 0; i < 100; ++i)
										{
											cnt += burt[i];
											if (cnt > cntf)
											{
												if (cnt < cnth)
												{
													border = (float)i / 100;
													break;
												}
												else
												{
													border = (float)(i - 1) / 100;
													break;
												}
											}
										}

										for (int y = 0; y < h; ++y)
										{
											for (int x = 0; x < nw; ++x)
											{
												SetIndexedPixel(x, y, mapdst,
													(visimg.GetPixel(x, y).GetBrightness() > border));
											}
										}
									}
									break;

								// Compares each pixel with a random cut-off drawn between the
								// page's darkest and brightest values, so a pixel's chance of
								// turning white grows with its brightness.
								case EConvertToBitBmp.Random:
									{
										maxbrt = 0;
										minbrt = 1;
										float brt;
										int hh, hw;

										for (hh = 0; hh < h; ++hh)
										{
											for (hw = 0; hw < nw; ++hw)
											{
												brt = visimg.GetPixel(hw, hh).GetBrightness();
												maxbrt = Math.Max(brt, maxbrt);
												minbrt = Math.Min(brt, minbrt);
											}
										}
										deltabrt = maxbrt - minbrt;

										System.Random rnd = new Random();
										float brt1 = 0;
										int brt2 = 0;
										for (int y = 0; y < h; ++y)
										{
											for (int x = 0; x < nw; ++x)
											{
												brt1 = visimg.GetPixel(x, y).GetBrightness();
												// Next returns a value from 0 up to but not
												// including its argument, or 0 when the argument is
												// 0, as on a flat page. Example: min 0.2, max 0.8
												// and a pixel of 0.5 give 50 > r + 20, which holds
												// for r below 30, so 30 of the 60 possible draws
												// make it white.
												brt2 = rnd.Next((int)(deltabrt * 100));
												SetIndexedPixel(x, y, mapdst,
													(brt1 * 100 > (brt2 + minbrt * 100)));
											}
										}
									}
									break;
							}

							mono.UnlockBits(mapdst);
						}
					
						// The first page's bitmap becomes mainimg, the TIFF object that later
						// pages are appended to. An existing destination file has its attributes
						// reset, for example a read-only flag, so it can be deleted before the
						// first save.
						if (frm == 0)
						{
							mainimg = mono;
							if (File.Exists(filedst))
							{
								File.SetAttributes(filedst, FileAttributes.Normal);
								File.Delete(filedst);
							}
						}
						// filedst needs a directory part: an empty directory name makes
						// CreateDirectory throw, and the method then returns false.
						Directory.CreateDirectory(Path.GetDirectoryName(filedst));
						if (imgfmt.Equals(ImageFormat.Tiff))
						{
							// Stores pixperinch as the resolution. It is replaced by the source's
							// rounded resolution when the source is a TIFF whose values match one
							// of the listed pairs.
							mono.SetResolution(pixperinch.X, pixperinch.Y);
							if (srcimg.RawFormat.Equals(ImageFormat.Tiff))
							{
								float dpix, dpiy;
								dpix = (float)Math.Round(srcimg.HorizontalResolution);
								dpiy = (float)Math.Round(srcimg.VerticalResolution);
								if ((dpix == 204f && (dpiy == 196f || dpiy == 98f)) ||
									(dpix == 200f && (dpiy == 200f || dpiy == 100f)))
								{
									mono.SetResolution(dpix, dpiy);
								}
							}
							// Looks up the TIFF encoder by MIME type; without one, no TIFF data is
							// written for this page.
							ImageCodecInfo[] info = ImageCodecInfo.GetImageEncoders();
							if (info != null)
							{
								ImageCodecInfo ici = null;
								foreach (ImageCodecInfo e in info)
								{
									if (e.MimeType.Equals("image/tiff"))
									{
										ici = e;
										break;
									}
								}
								if (ici != null)
								{
									// The first page starts the file through mainimg and later
									// pages are added to it. On the last page the file is
									// finalised, so a one-page source both starts and finalises in
									// the same pass.
									EncoderParameters enc_params = new EncoderParameters(2);
									enc_params.Param[0] = new EncoderParameter(Encoder.Compression, 3L);
									if (frm == 0)
									{
										enc_params.Param[1] = new EncoderParameter(Encoder.SaveFlag, 18L);//multiframe
										mainimg.Save(filedst, ici, enc_params);
									}
									else
									{
										enc_params.Param[1] = new EncoderParameter(Encoder.SaveFlag, 23L);//append
										mainimg.SaveAdd(mono, enc_params);
									}
									if (frm == frmcnt - 1)
									{
										enc_params.Param[1] = new EncoderParameter(Encoder.SaveFlag, 20L);//close
										mainimg.SaveAdd(enc_params);
									}
								}
							}
							// Marks mono as part of the TIFF being built, so it is not disposed
							// below and the loop goes on to further pages.
							istiff = true;
						}
						else
						{
							// Other formats hold one page, so only this first page is saved, and
							// the break below leaves the loop.
							mono.Save(filedst, imgfmt);
						}

						// Frees the resized bitmap when one was made. srcimg is freed only after
						// the loop, because every page is read from it.
						if (!ReferenceEquals(srcimg, visimg))
							visimg.Dispose();
						if (!istiff)
							mono.Dispose();
						mono = null;

						if (!istiff)
							break;
					}

					// mainimg is disposed only after the last page has been added and the file
					// closed.
					if (istiff)
						mainimg.Dispose();
					mainimg = null;
					srcimg.Dispose();
					srcimg = null;
					return true;
				}
				catch (OutOfMemoryException outofmem)
				{
					LogServer.Log.Write(String.Format("Invalid file format: {0}. {1}", Path.GetFileName(filesrc),
	                    outofmem.ToString()));
					return false;
				}
				catch (Exception e)
				{
					LogServer.Log.Write(e.ToString());
					return false;
				}
				finally
				{
					// Releases whatever the try block still holds after an exception; on the
					// normal path these bitmaps are already released.
					if (!ReferenceEquals(srcimg, visimg) && visimg != null)
						visimg.Dispose();
					if (srcimg != null)
						srcimg.Dispose();
					if (mono != null)
						mono.Dispose();
				}
			}
			return false;
		}

		/// <summary>
		/// Copies Height times Stride bytes from bms into bmd one byte at a time, so bmd must be at
		/// least as large. The caller meets this by locking both buffers with the same rectangle
		/// and pixel format.
		/// </summary>
		protected static void CopyIndexedData(BitmapData bmd, BitmapData bms)
		{
			IntPtr bmscan = bms.Scan0;
			IntPtr bmdscan = bmd.Scan0;
			for (int pos = 0; pos < bms.Height * bms.Stride; ++pos)
			{
				byte b = Marshal.ReadByte(bmscan, pos);
				Marshal.WriteByte(bmdscan, pos, b);
			}
		}

		/// <summary>
		/// Writes one pixel of a locked 1bpp buffer, where each byte holds eight pixels with the
		/// leftmost in the highest bit. For x = 10 on row y, it reads byte y*Stride + 1 and uses
		/// mask 0x80 &gt;&gt; 2 = 0x20. True sets that bit and false clears it, leaving the byte's
		/// other seven pixels unchanged.
		/// </summary>
		protected static void SetIndexedPixel(int x, int y, BitmapData bmd, bool pixel)
		{
			IntPtr bmscan = bmd.Scan0;
			int offset = y * bmd.Stride + (x >> 3);
			byte index = (byte)(0x80 >> (x & 0x7));
			byte data = Marshal.ReadByte(bmscan, offset);
			if (pixel)
				data |= index;
			else
				data &= (byte)(index ^ 0xff);
			Marshal.WriteByte(bmscan, offset, data);
		}
	}
}
