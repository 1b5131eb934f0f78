using System;
using System.Collections;

namespace lanvaria.Objects
{
	/// <summary>
	/// Объект типа CIntString.
	/// Тривиальный класс, содержащий целочисленный код и строковое описание этого кода.
	/// </summary>
	[Serializable]
	public partial class CIntString : IComparable, ICloneable, ICopyInProps, IScriptProperty, IJSON
	{
		/// <summary>
		/// The default constructor leaves Id at -1 and Name empty; PrepareDefaultValue resets them
		/// to 0 and "" instead.
		/// </summary>
		private int m_Id = -1;
		private string m_Name = "";

		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		public CIntString()
		{
		}
		/// <summary>
		/// Конструктор. Создает новый экземпляр объекта CIntString с заданными параметрами.
		/// </summary>
		/// <param name="id">Целочисленный код</param>
		/// <param name="name">Строковое представление целочисленного кода</param>
		public CIntString(int id, string name) : this()
		{
			m_Id = id;
			m_Name = name;
		}

		#region Properties

		/// <summary>
		/// Свойство для чтцения/записи целочисленного кода
		/// </summary>
		public int Id
		{
			get
			{
				return m_Id;
			}
			set
			{
				m_Id = value;
			}
		}
		/// <summary>
		/// Свойство для чтения/записи строкового представления целочисленного кода
		/// </summary>
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// Реализация интерфейса <see cref="IComparable"></see>.
		/// Сравнивает значение m_Id с значением m_Id объекта предаваемого как параметр.
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Результат сравнения. 1 - первый больше второго, -1 - первый меньше второго, 0 - первый равен второму.</returns>
		public int CompareTo(object obj)
		{
			// Anything that is not a CIntString, null included, compares as equal (0), so sorting
			// a mixed list does not throw.
			if( ! (obj is CIntString) )
				return 0;
			// Ordering uses Id only; Name never affects the sort order.
			return m_Id.CompareTo((obj as CIntString).Id);
		}

		/// <summary>
		/// Перегрузка ToString.
		/// Переопределяет выдачу для m_Name.
		/// </summary>
		/// <returns>Значение m_Name</returns>
		public override string ToString()
		{
			return m_Name;
		}
		#endregion

		#region ICloneable Members

		/// <summary>
		/// Реализация интерфейса <see cref="ICloneable"></see>.
		/// Создает и возвращает новый объект с теми же значениями m_Id и m_Name
		/// </summary>
		/// <returns>Новый объект CIntString с теми же значениями m_Id и m_Name</returns>
		public object Clone()
		{
			return new CIntString(m_Id, m_Name);
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Перегружает метод Equals
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>Результат сравнения. 
		/// Если параметр типа CIntString, устанавнивает результат равным результату InttagEquals с данным параметром
		/// Иначе если параметр типа int, устанавнивает результат равным результату InttagEquals с данным параметром
		/// Иначе если параметр типа CIntString, устанавнивает результат равным результату InttagEquals с данным параметром
		/// Иначе если параметр типа int, устанавнивает результат равным результату InttagEquals с данным параметром
		/// </returns>
		public override bool Equals(object obj)
		{
			// Equality depends on Id alone. A CIntString equals another with the same Id whatever
			// its Name, and also equals a boxed int holding that Id.
			if (obj is CIntString)
			{
				CIntString cint = obj as CIntString;
				return this.m_Id.Equals(cint.Id);
			}
			else if (obj is int)
			{
				return this.m_Id.Equals((int)obj);
			}
			else if (obj is CIntString)
				return m_Id.Equals((obj as CIntString).Id);
			else if (obj is int)
				return m_Id.Equals((int)obj);
			return false;
		}

		/// <summary>
		/// Перегружает метод GetHashCode
		/// </summary>
		/// <returns>Hash код объекта</returns>
		public override int GetHashCode()
		{
			// The hash comes from Id only, which keeps it consistent with Equals. Items that share
			// an Id but differ in Name count as one Hashtable key.
			return m_Id.GetHashCode();
		}
		#endregion

		#region ICopyInProps Members

		/// <summary>
		/// Подготавливает объект для копирования значений из стандартной переменной
		/// Если defaultvalue типа CIntString, то будут скопированы значения id и name
		/// Иначе если defaultvalue типа int, то в id будет записано значение defaultvalue
		/// Иначе в id будут записано значение если метод IsNullInt(defaultvalue, min) не вернет значение min, 
		///  иначе записывается значение 0 в id
		/// </summary>
		/// <param name="defaultvalue">Параметр с которым будет производиться сравнение</param>
		/// <returns>Объект со значениями скопированными либо из CIntString, либо записанными в id int.
		/// Если не удалось скопировать, id принимает значение 0 а name ""</returns>
		/// <example>
		/// CIntString t=new CIntString(); 
		/// t.PrepareDefaultValue(defaultvalue);
		/// </example>
		public object PrepareDefaultValue(object defaultvalue)
		{
			// Reset first so that input matching no branch leaves Id 0 and Name "", not the
			// previous values.
			Id = 0; Name = "";
			if (defaultvalue is CIntString)
			{
				Id = (defaultvalue as CIntString).Id;
				Name = (defaultvalue as CIntString).Name;
			}
			else if (defaultvalue is int)
			{
				Id = (int)defaultvalue;
				Name = "";
			}
			else
			{
				// int.MinValue marks "not convertible". A result equal to it leaves Id at 0.
				int tmpid = Utils.IsNullInt(defaultvalue, int.MinValue);
				if (tmpid != int.MinValue)
				{
					Id = tmpid;
					Name = "";
				}
			}
			// Returns this same instance, changed in place, not a copy.
			return this;
		}
		#endregion

		#region IScriptProperty Members
		/// <summary>
		/// Возвращает объект с тем же значением Id
		/// </summary>
		/// <returns>Значение Id</returns>
		public object GetAnotherExample()
		{
			return new CIntString(Id, Name);
		}

		/// <summary>
		/// Возвращает объект в котором хранится значение Id
		/// </summary>
		/// <returns>Объект хранящий значение Id</returns>
		public object GetDependValue()
		{
			return m_Id;
		}
		#endregion

		#region IJSON Members

		/// <summary>
		/// Возвращает JSON-строку ставя отступы по параметру useindentsIdent.
		/// </summary>
		/// <param name="useindents">Указывает использовать ли отступы</param>
		/// <param name="identchar">Cимвол для отступа</param>
		/// <param name="level">Уровень отступа</param>
		/// <returns></returns>
		public string ToJSON(bool useindents, bool useuhex, char identchar, int level)
		{
			// Keys are lower-case "id" and "name"; whatever reads this JSON must use the same
			// spelling.
			Hashtable ht = new Hashtable();
			ht["id"] = m_Id;
			ht["name"] = m_Name;
			return ParserJSON.GetString(ht, level, useindents, useuhex);
		}
		#endregion
	}

	/// <summary>
	/// Turns an image file into a one-bit-per-pixel image, optionally resizing each page to a
	/// target width first.
	/// </summary>
	public class CBitmapConverter
	{
		private CBitmapConverter() { }
		/// <summary>
		/// Returns false when the source is missing or cannot be read; other errors are logged and
		/// also give false. For TIFF output every source page becomes a page of filedst; any other
		/// format saves only the first page.
		/// </summary>
		public static bool ConvertToBitBmpMaxWidth
		(
			string filesrc,
			string filedst,
			System.Drawing.Imaging.ImageFormat imgfmt,
			int maxwidth,
			EConvertToBitBmp ctype,
			float cval,
			EFaxStretchType stretch,
			System.Drawing.Point pixperinch
		)
		{

			// Checked before loading, so a missing file returns false without an exception being
			// logged.
			if (!System.IO.File.Exists(filesrc))
				return false;
			System.Drawing.Bitmap bmsrc = null;
			System.Drawing.Bitmap bmsrc2 = null;
			System.Drawing.Bitmap bmpsrc = null;
			System.Drawing.Bitmap bmdst = null;

			bool tiffenc = false;

			try
			{
				bmsrc = (System.Drawing.Bitmap)System.Drawing.Image.FromFile(filesrc);

				if (bmsrc == null)
					return false;

				int frc = bmsrc.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);

				for (int ifr = 0; ifr < frc; ifr++)
				{
					bmsrc.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, ifr);
					bmsrc2 = bmsrc;

					// w2 keeps the original width for the source rectangle after w is changed to
					// maxwidth.
					int h = bmsrc.Height; int w = bmsrc.Width; int w2 = w;
					bmsrc2 = bmsrc;
					switch (stretch)
					{
						case EFaxStretchType.EnlargeCanvasToMaxWidth:
							if (bmsrc.Width < maxwidth)
							{
								w = maxwidth;
								bmsrc2 = new System.Drawing.Bitmap(w, h);
								using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmsrc2))
								{
									gr.FillRectangle(System.Drawing.Brushes.White, 0, 0, w, h);
									// Centres the original on a white canvas. Width 800 with
									// maxwidth 1728 gives an offset of (1728 - 800) / 2 = 464
									// pixels; height is unchanged.
									System.Drawing.Rectangle destRect = new System.Drawing.Rectangle((bmsrc2.Width - bmsrc.Width) / 2, 0, bmsrc.Width, h);
									System.Drawing.Rectangle srcRect = new System.Drawing.Rectangle(0, 0, w2, h);
									gr.DrawImage(bmsrc, destRect, srcRect, System.Drawing.GraphicsUnit.Pixel);

								}
							}
							break;
						// "ByX" modes stretch the width and keep the height; "ByXY" modes also
						// scale the height to keep the aspect ratio.
						case EFaxStretchType.FitMaxWidthByX:
							if (bmsrc.Width != maxwidth)
							{
								w = maxwidth;
								bmsrc2 = new System.Drawing.Bitmap(w, h);
								using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmsrc2))
								{
									gr.DrawImage(bmsrc, 0, 0, w, h);
								}
							}
							break;
						case EFaxStretchType.FitMaxWidthByXY:
							if (bmsrc.Width != maxwidth)
							{
								w = maxwidth;
								// Integer arithmetic, multiplying before dividing. 800x600 to
								// maxwidth 1728 gives h = 1728 * 600 / 800 = 1296.
								h = (maxwidth * bmsrc.Height / bmsrc.Width);
								bmsrc2 = new System.Drawing.Bitmap(w, h);
								using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmsrc2))
								{
									gr.DrawImage(bmsrc, 0, 0, w, h);
								}
							}
							break;

						case EFaxStretchType.OnlyEnlargeToMaxWidthByX:
							if (bmsrc.Width < maxwidth)
							{
								w = maxwidth;
								bmsrc2 = new System.Drawing.Bitmap(w, h);
								using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmsrc2))
								{
									gr.DrawImage(bmsrc, 0, 0, w, h);
								}
							}
							break;
						case EFaxStretchType.OnlyEnlargeToMaxWidthByXY:
							if (bmsrc.Width < maxwidth)
							{
								w = maxwidth;
								h = (maxwidth * bmsrc.Height / bmsrc.Width);
								bmsrc2 = new System.Drawing.Bitmap(w, h);
								using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmsrc2))
								{
									gr.DrawImage(bmsrc, 0, 0, w, h);
								}
							}
							break;

						case EFaxStretchType.OnlySmallerToMaxWidthByX:
							if (bmsrc.Width > maxwidth)
							{
								w = maxwidth;
								bmsrc2 = new System.Drawing.Bitmap(w, h);
								using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmsrc2))
								{
									gr.DrawImage(bmsrc, 0, 0, w, h);
								}
							}
							break;
						case EFaxStretchType.OnlySmallerToMaxWidthByXY:
							if (bmsrc.Width > maxwidth)
							{
								w = maxwidth;
								h = (maxwidth * bmsrc.Height / bmsrc.Width);
								bmsrc2 = new System.Drawing.Bitmap(w, h);
								using (System.Drawing.Graphics gr = System.Drawing.Graphics.FromImage(bmsrc2))
								{
									gr.DrawImage(bmsrc, 0, 0, w, h);
								}
							}
							break;


						case EFaxStretchType.Nothing:
							break;
					} // switch(stretch)

					bmpsrc = new System.Drawing.Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

					// A source that is already 1bpp is copied byte for byte, and ctype and cval
					// are ignored. Both bitmaps are locked at the same size and format, so their
					// strides match.
					if (bmsrc2.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed)
					{
						System.Drawing.Imaging.BitmapData data = bmsrc2.LockBits(new System.Drawing.Rectangle(0, 0, w, h),
							System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
						System.Drawing.Imaging.BitmapData bitmapout = bmpsrc.LockBits(new System.Drawing.Rectangle(0, 0, w, h),
							System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

						CopyIndexedData(bitmapout, data);

						bmsrc2.UnlockBits(data);
						bmpsrc.UnlockBits(bitmapout);
					}
					else
					{
						// Brightness runs from 0 to 1. The default 0.5 stays in effect when ctype
						// matches no case, or when FillValue finds no bucket.
						float thresval = 0.5f;
						System.Drawing.Imaging.BitmapData bitmapout = bmpsrc.LockBits(new System.Drawing.Rectangle(0, 0, bmpsrc.Width, bmpsrc.Height),
							System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
						float maxbright = 0;
						float minbright = 1;
						float diffbright = 0;

						switch (ctype)
						{
							case EConvertToBitBmp.ContrastValue:
								// cval is used directly as the threshold; a pixel brighter than it
								// gets its bit set.
								thresval = cval;
								for (int y = 0; y < h; y++)
								{
									for (int x = 0; x < w; x++)
									{
										SetIndexedPixel(x, y, bitmapout, bmsrc2.GetPixel(x, y).GetBrightness() > thresval);
									}
								}
								break;
							case EConvertToBitBmp.PercentValue:
								for (int y = 0; y < h; y++)
								{
									for (int x = 0; x < w; x++)
									{
										float v = bmsrc2.GetPixel(x, y).GetBrightness();
										maxbright = Math.Max(v, maxbright);
										minbright = Math.Min(v, minbright);
									}
								}
								// The threshold sits at fraction cval between the darkest and
								// brightest pixels. With min 0.2, max 0.8 and cval 0.5 it is 0.5.
								thresval = minbright + (maxbright - minbright) * cval;
								for (int y = 0; y < h; y++)
								{
									for (int x = 0; x < w; x++)
									{
										SetIndexedPixel(x, y, bitmapout, bmsrc2.GetPixel(x, y).GetBrightness() > thresval);
									}
								}
								break;
							case EConvertToBitBmp.FillValue:
								// A 100-bucket brightness histogram picks the threshold so that
								// about fraction cval of the pixels fall at or below it.
								int[] bright2 = new int[100];
								for (int i = 0; i < 100; i++)
									bright2[i] = 0;

								for (int y = 0; y < h; y++)
								{
									for (int x = 0; x < w; x++)
									{
										float v = bmsrc2.GetPixel(x, y).GetBrightness();
										int iv2 = (int)(v * 100);
										// Brightness 1.0 would give index 100, past the end, so it
										// is folded into the top bucket.
										if (iv2 == 100) iv2 = 99;
										bright2[iv2]++;
									}
								}
								int cntsummary = 0;
								// For example, 1000 pixels with cval 0.3 give cntwanted 300. The
								// first bucket whose running total passes 300 sets the threshold.
								int cntwanted = (int)(w * h * cval);
								int cnthalf = w * h / 2;
								for (int i = 0; i < 100; i++)
								{
									cntsummary += bright2[i];
									if (cntsummary > cntwanted)
									{
										// Below half the pixels, the threshold is that bucket's
										// lower edge. At or past half it drops one bucket, giving
										// -0.01 when i is 0, so every pixel then counts as
										// brighter.
										if (cntsummary < cnthalf)
										{
											thresval = i / 100f;
											break;
										}
										else
										{
											thresval = (i - 1) / 100f;
											break;
										}
									}
								}
								for (int y = 0; y < h; y++)
								{
									for (int x = 0; x < w; x++)
									{
										SetIndexedPixel(x, y, bitmapout, bmsrc2.GetPixel(x, y).GetBrightness() > thresval);
									}
								}

								break;
							case EConvertToBitBmp.Random:
								// find max min
								for (int y = 0; y < h; y++)
								{
									for (int x = 0; x < w; x++)
									{
										float v = bmsrc2.GetPixel(x, y).GetBrightness();
										maxbright = Math.Max(v, maxbright);
										minbright = Math.Min(v, minbright);
									}
								}
								// Each pixel is compared with a random level between the darkest
								// and brightest brightness, so mid-tones become a scatter of set
								// and cleared bits.
								diffbright = (maxbright - minbright);

								// set value
								System.Random r = new System.Random();
								float colval = 0;
								int rndval = 0;
								for (int y = 0; y < h; y++)
								{
									for (int x = 0; x < w; x++)
									{
										colval = bmsrc2.GetPixel(x, y).GetBrightness();
										// Random is seeded per call, so output differs between
										// runs. Next(0) returns 0, so in a uniform image every
										// pixel is compared with minbright alone.
										rndval = r.Next((int)(diffbright * 100));
										SetIndexedPixel(x, y, bitmapout, (colval * 100f) > (rndval + minbright * 100f));
									}
								}
								break;
						}


						bmpsrc.UnlockBits(bitmapout);

					}

					// The first page's bitmap becomes bmdst, the TIFF object that later pages are
					// added to. It must stay alive until the final flush.
					if (ifr == 0)
					{
						bmdst = bmpsrc;
						if (System.IO.File.Exists(filedst))
						{
							// Attributes are reset first because a read-only file cannot be
							// deleted.
							System.IO.File.SetAttributes(filedst, System.IO.FileAttributes.Normal);
							System.IO.File.Delete(filedst);
						}
					}
					// Runs for every page; CreateDirectory does nothing when the folder already
					// exists.
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filedst));
					if (imgfmt.Equals(System.Drawing.Imaging.ImageFormat.Tiff))
					{
						// pixperinch is the default. A TIFF source whose rounded resolution is one
						// of the pairs listed below keeps its own resolution instead.
						bmpsrc.SetResolution(pixperinch.X, pixperinch.Y);
						if (bmsrc.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Tiff))
						{
							float horres = (float)Math.Round(bmsrc.HorizontalResolution);
							float vertres = (float)Math.Round(bmsrc.VerticalResolution);
							if (
								(
									horres == 204f &&
									(
										vertres == 196f ||
										vertres == 98f
									)
								)
								||
								(
									horres == 200f &&
									(
										vertres == 200f ||
										vertres == 100f
									)
								)
							)
							{
								bmpsrc.SetResolution(horres, vertres);
							}
						}
						// encode image
						System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
						if (encoders != null)
						{
							System.Drawing.Imaging.ImageCodecInfo tifEncoder = null;
							foreach (System.Drawing.Imaging.ImageCodecInfo ici in encoders)
							{
								if (ici.MimeType.Equals("image/tiff"))
								{
									tifEncoder = ici;
									break;
								}
							}

							if (tifEncoder != null)
							{

								// save tiff
								System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters(2);

								System.Drawing.Imaging.Encoder enc = System.Drawing.Imaging.Encoder.Compression;
								// CCITT Group 4 compression takes only 1bpp images, which is why
								// every page is converted first.
								ep.Param[0] = new System.Drawing.Imaging.EncoderParameter(enc, (long)System.Drawing.Imaging.EncoderValue.CompressionCCITT4);

								System.Drawing.Imaging.Encoder saveFlag = System.Drawing.Imaging.Encoder.SaveFlag;
								// The first page starts the file with MultiFrame, later pages are
								// appended with FrameDimensionPage, and Flush after the last page
								// closes the file. The TIFF is complete only if this order holds.
								if (ifr == 0)
								{
									ep.Param[1] = new System.Drawing.Imaging.EncoderParameter(saveFlag, (long)System.Drawing.Imaging.EncoderValue.MultiFrame);
									bmdst.Save(filedst, tifEncoder, ep);
								}
								else
								{
									ep.Param[1] = new System.Drawing.Imaging.EncoderParameter(saveFlag, (long)System.Drawing.Imaging.EncoderValue.FrameDimensionPage);
									bmdst.SaveAdd(bmpsrc, ep);
								}

								if (ifr == frc - 1)
								{
									ep.Param[1] = new System.Drawing.Imaging.EncoderParameter(saveFlag, (long)System.Drawing.Imaging.EncoderValue.Flush);
									bmdst.SaveAdd(ep);
								}
							}
						}
						// From here on, per-page bitmaps are not disposed inside the loop, and the
						// loop continues to the next page.
						tiffenc = true;

					}
					else
						bmpsrc.Save(filedst, imgfmt);


					// Resized copies are disposed here. Without resizing, bmsrc2 is bmsrc itself,
					// which must survive for the next page.
					if (bmsrc != bmsrc2) bmsrc2.Dispose();
					if (!tiffenc)
						bmpsrc.Dispose();
					bmpsrc = null;
					// Non-TIFF output holds a single page, so the loop stops after the first.
					if (!tiffenc)
						break;
				}
				// In the non-TIFF case bmdst was the first page's bitmap and was already disposed
				// above.
				if (tiffenc)
					bmdst.Dispose();
				bmdst = null;
				bmsrc.Dispose();
				bmsrc = null;
				return true;
			}
			catch (System.OutOfMemoryException ex)
			{
				// Image.FromFile reports an unrecognised image format as OutOfMemoryException,
				// hence the separate message.
				lanvaria.LogServer.Log.Write(String.Format("Invalid file format: {0}. {1}", System.IO.Path.GetFileName(filesrc), ex.ToString()));
				return false;
			}
			catch (Exception ex)
			{
				lanvaria.LogServer.Log.Write(ex.ToString());
				return false;
			}
			finally
			{
				// Covers early returns and exceptions; bmsrc and bmpsrc are nulled on success so
				// they are not disposed here again.
				if (bmsrc != bmsrc2 && bmsrc2 != null) bmsrc2.Dispose();
				if (bmsrc != null) bmsrc.Dispose();
				if (bmpsrc != null) bmpsrc.Dispose();
			}
		}

		/// <summary>
		/// Copies Height * Stride bytes of bms into bmd one at a time. bmd must hold at least as
		/// many bytes, as it does when both share size and pixel format.
		/// </summary>
		protected static void CopyIndexedData(System.Drawing.Imaging.BitmapData bmd, System.Drawing.Imaging.BitmapData bms)
		{
			IntPtr dataout = bmd.Scan0;
			IntPtr data = bms.Scan0;
			for (int i = 0; i < bms.Height * bms.Stride; i++)
			{
				byte b = System.Runtime.InteropServices.Marshal.ReadByte(data, i);
				System.Runtime.InteropServices.Marshal.WriteByte(dataout, i, b);
			}
		}

		protected static void SetIndexedPixel(int x, int y, System.Drawing.Imaging.BitmapData bmd, bool pixel)
		{
			IntPtr ptr = bmd.Scan0;
			// Eight pixels per byte, with the leftmost pixel in the high bit. x = 10 is byte 1 of
			// the row, with mask 0x80 >> 2 = 0x20.
			int offset = y * bmd.Stride + (x >> 3);
			byte bt = (byte)(0x80 >> (x & 0x7));
			// Read-modify-write keeps the other seven pixels in the byte unchanged.
			byte bt2 = System.Runtime.InteropServices.Marshal.ReadByte(ptr, offset);

			if (pixel)
				bt2 |= bt;
			else
				bt2 &= (byte)(bt ^ 0xff);

			System.Runtime.InteropServices.Marshal.WriteByte(ptr, offset, bt2);

		}


	}
}
