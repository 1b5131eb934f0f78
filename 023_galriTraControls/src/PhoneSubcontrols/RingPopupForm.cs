/*
 * Shows a borderless, topmost incoming-call popup with a caller picture or a fallback phone image,
 * a header, the formatted number and name or a free text, and Answer and Decline buttons. Callers
 * set the display properties, call Prepare to reset size and buttons, then Show and StartAppear; a
 * button click raises OnButtonClicked with the chosen command and disables both buttons. Opacity
 * is animated by GlobalTimer callbacks that TimerFunc sends to the UI thread into
 * OpacityTimer_Tick, whose stage lives in timerpart (1 fade in, 2 hold or pulse, 3 fade out). A
 * close request is cancelled and turned into hiding, so the form can be shown again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using lanvaria;
using lanvaria.Classes;
using lanvaria.Objects;
using lanvaria.Service;
using MethodInvokerSimple = Lanvaria.Common.Utils.MethodInvokerSimple;

using galriTra;

namespace galriTra.Controls.PhoneSubcontrols
{
	public class RingPopupForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Backed by the bp delegate; handlers receive Answer or Decline from the two button click
		/// handlers.
		/// </summary>
		public event RingingButtonPressedInvoker OnButtonClicked
		{
			add { bp += value; }
			remove { bp -= value; }
		}
		RingingButtonPressedInvoker bp;

		#region vars...

		private string m_LangPref = "cli.modules.phone.";

		StringFormat sfDots = new StringFormat();
		/// <summary>
		/// Area for the caller picture; text starts 16 px to its right at x = 132 and 2 px above
		/// its top at y = 18.
		/// </summary>
		Rectangle rectImage = new Rectangle(20, 20, 112, 88);
		Rectangle CrossRectangle = Rectangle.Empty;
		/// <summary>
		/// Size restored by Prepare; the paint-time enlargement never goes below its height of 128.
		/// </summary>
		Size m_DefaultFormSize = new Size(376, 128);
		int m_EnlargedFormWidth = 450;
		int m_MaxFormHeight = 300;

		string m_UserNumber = "";
		string m_UserName = "";
		string m_UserText = "";
		string m_Header = "";
		
		private System.ComponentModel.Container components;
		Bitmap m_Bitmap;
		byte[] m_StreamBytes;

		private static Bitmap m_texture;

		public enum EPhoneType
		{
			Phone,
			Headphone
		}

		Font font1;
		Font font2;
		Font font3;

		lanvariaButtonImage btnAnswer;
		lanvariaButtonImage btnDecline;
		
		bool topdown;
		Point topdownPos;
		
		/// <summary>
		/// Set once OnPaint has chosen the smaller font and fitted the form size, so later paints
		/// neither grow the form again nor return to the large font; Prepare clears it.
		/// </summary>
		bool m_IsResized;

		System.Windows.Forms.Control m_ParentControl;

		#endregion vars

		#region NativeMethods
		private class User32
		{
			[DllImport("User32.dll")]
			public static extern IntPtr GetDC(IntPtr hWnd);
			[DllImport("User32.dll")]
			public static extern int GetWindowLong(IntPtr hWnd, int dwStyle);
			[DllImport("User32.dll")]
			public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
			[DllImport("User32.dll")]
			public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
			[DllImport("User32.dll")]
			public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
		}

		private class WinUser
		{
			public const int WS_EX_LAYERED = 0x00080000;
			public const int WS_EX_TRANSPARENT = 0x00000020;
			public const int WS_EX_TOPMOST = 0x00000008;
			public const int SW_SHOWNA = 8;
			public const int ULW_COLORKEY = 0x00000001;
			public const int ULW_ALPHA = 0x00000002;
			public const int ULW_OPAQUE = 0x00000004;
			public const int GWL_EXSTYLE = -20;
			public const int GWL_STYLE = -16;
			public const int WM_ACTIVATEAPP = 0x001C;
			public const int WM_CAPTURECHANGED = 0x0213;
			public const int WM_NCCALCSIZE = 0x0083;
			public const int WM_MOUSEACTIVATE = 0x21;
			public const int MA_NOACTIVATE = 3;
			public const int WVR_ALIGNTOP = 0x0010;
			public const int WVR_ALIGNLEFT = 0x0020;
			public const int WVR_ALIGNBOTTOM = 0x0040;
			public const int WVR_ALIGNRIGHT = 0x0080;
		}
		#endregion NativeMethods
		
		public RingPopupForm(Control parent)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			ShowInTaskbar = false;
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			
			sfDots.Trimming = StringTrimming.EllipsisCharacter;

			btnAnswer = new lanvariaButtonImage();
			btnAnswer.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			btnAnswer.Size = new Size(88, 24);
			// Height here is 128 from InitializeComponent, so the buttons start at y = 84, 20 px
			// above the bottom; the bottom anchor keeps that 44 px gap as the form grows, and
			// later layout uses it as Height - btnAnswer.Top.
			btnAnswer.Location = new Point(rectImage.Right + 16, this.Height - 20 - btnAnswer.Height);
			btnAnswer.ResourceImage = "ICON_phone_call";
			btnAnswer.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			btnAnswer.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			btnAnswer.Text = "";
			btnAnswer.Click += new EventHandler(btnAnswer_Click);
			
			btnDecline = new lanvariaButtonImage();
			btnDecline.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
			btnDecline.Size = new Size(88, 24);
			btnDecline.Location = new Point(btnAnswer.Right + 16, this.Height - 20 - btnAnswer.Height);
			btnDecline.ResourceImage = "ICON_phone_hangup";
			btnDecline.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			btnDecline.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			btnDecline.Text = "";
			btnDecline.Click += new EventHandler(btnDecline_Click);
			this.Controls.Add(btnDecline);
			this.Controls.Add(btnAnswer);

			// Needs both buttons to exist, since it writes their Text.
			SetLanguage();
			font1 = CGraphic.GetFont(11f);
			font2 = CGraphic.GetFont(13f);
			font3 = CGraphic.GetFont(17f);

			btnAnswer.UseColorGroup = true;
			btnAnswer.ColorGroup = EColorGroup.Green;
			btnDecline.UseColorGroup = true;
			btnDecline.ColorGroup = EColorGroup.Green;

			m_ParentControl = parent;
			// Owner is set only when the setting is exactly "1" and a parent exists; the parent is
			// kept either way as the fallback invoke target in TimerFunc.
			if (AppConfiguration.AppSettings["SetOwnerToRingForm"] == "1" && parent != null)
				this.Owner = parent.FindForm();

			// Both delegates are built once and reused for every timer tick.
			m_TimerInvoker = new MethodInvokerSimple(this.TimerFunc);
			m_TimerInvokerWnd = new EventHandler(OpacityTimer_Tick);

		}

		#region Disposal

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.AutoScaleBaseSize = new System.Drawing.Size(11, 25);
			this.ClientSize = new System.Drawing.Size(376, 128);
			this.Font = new System.Drawing.Font("Century Gothic", 15F, System.Drawing.FontStyle.Bold);
			this.FormBorderStyle = FormBorderStyle.None;
			this.Name = "RingPopupForm";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "lanvaria";
			this.TopLevel = true;
			this.TopMost = true;
		}
		#endregion
		
		void SetLanguage()
		{
			btnAnswer.Text = Lang.Get(m_LangPref + "ringing.btnanswercall", "Ответить");
			btnDecline.Text = Lang.Get(m_LangPref + "ringing.btndecline", "Отклонить");
		}
		
		#region Свойства

		public byte[] StreamBytes
		{
			get
			{
				return m_StreamBytes;
			}

			// Null or undecodable bytes leave m_Bitmap null, so OnPaint draws the fallback phone
			// image instead.
			set
			{
				m_StreamBytes = value;
				if (m_Bitmap != null)
					m_Bitmap.Dispose();
				m_Bitmap = null;

				if (m_StreamBytes != null)
				{
					System.IO.MemoryStream ms = new System.IO.MemoryStream(m_StreamBytes);
					try
					{
						// Copying into a second Bitmap detaches the image from the stream, which
						// GDI+ otherwise needs open for the bitmap's lifetime, so closing ms below
						// is allowed.
						using (Bitmap loaded = new Bitmap(ms))
							m_Bitmap = new Bitmap(loaded);
					}
					catch
					{ }
					ms.Close();
				}
				this.Invalidate();
			}
		}
		
		public string UserNumber
		{
			get
			{ return m_UserNumber; }
			
			set
			{
				m_UserNumber = value;
				this.Invalidate();
			}
		}
		
		public string UserName
		{
			get
			{ return m_UserName; }
			
			set
			{
				m_UserName = value;
				this.Invalidate();
			}
		}
		
		public string UserText
		{
			get
			{ return m_UserText; }
			
			set
			{
				// Measures the text with font2 in the width right of the picture and resizes the
				// form to fit, clamped to 128..500. Example: a measured height of 40 with ypos 18
				// and the 44 px button gap gives 18 + 18 + 40 + 44 + 20 = 140.
				m_UserText = value;

				float ypos = rectImage.Top - 2;
				float xpos = rectImage.Right + 16;

				// A 1x1 bitmap supplies a Graphics for measuring without using the form's own
				// handle.
				Bitmap bitmapualdumy = new Bitmap(1,1); 
				Graphics gua = Graphics.FromImage(bitmapualdumy);
				gua.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

				SizeF sizeua =  gua.MeasureString(m_UserText, font2, (int)(this.Width - xpos), sfDots);

				gua.Dispose();
				bitmapualdumy.Dispose();

				this.Height = Math.Max(128, Math.Min(500, (int)(ypos + 18 + sizeua.Height + this.Height - btnAnswer.Top) + 20));
				this.Invalidate();
			}
		}
		
		public string Header
		{
			get
			{ return m_Header; }
			
			set
			{
				m_Header = value;
				this.Invalidate();
			}
		}
		
		static Bitmap texture
		{
			get
			{
				// Built once and shared by all instances: a 50x50 opaque gray-noise bitmap,
				// identical every time because of the fixed seed 100. Each pixel takes 4 bytes,
				// the same random value in the first three and 255 in the fourth.
				if (m_texture == null)
				{
					System.Random rand = new Random(100);
					int w = 50, h = 50;
					byte[] data = new byte[w * h * 4];
					for (int i = 0; i < data.Length; i += 4)
					{
						data[i + 3] = 255;
						data[i] = data[i + 1] = data[i + 2] = (byte)rand.Next(256);
					}
					m_texture = CGraphic.ArrayToBmp(data, w, h);
				}
				return m_texture;
			}
		}
		
		#endregion Свойства

		#region Отрисовка

		protected override void OnPaint(PaintEventArgs e)
		{
			// Paints background, close cross, picture and text in that order, and may resize the
			// form once per Prepare when the number and name do not fit.
			e.Graphics.SmoothingMode = SmoothingMode.None;
			
			// белый фон
			using (TextureBrush br = new TextureBrush(texture))
			{
				e.Graphics.FillRectangle(br, ClientRectangle);
			}
			
			// The nearly opaque gradient (alpha 247) lets the noise texture show through only
			// faintly.
			using (LinearGradientBrush br = new LinearGradientBrush(new Point(0, 0), new Point(0, Height), Color.FromArgb(247, 236, 240, 243), Color.FromArgb(247, 250, 253, 255)))
			{
				e.Graphics.FillRectangle(br, ClientRectangle);
			}


			e.Graphics.DrawRectangle(Pens.Gray, 0, 0, Width - 1, Height - 1);
			
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			{
				int recSize = 13;
				float thickness = 1f;
				float margin = 2.5f;
				int recMargin = 5;
				int x = Width - recSize - recMargin;
				int y = recMargin;
				
				// Stored on every paint so OnClick hit-tests the cross where it was last drawn, 5
				// px from the top-right corner.
				CrossRectangle = new Rectangle(x, y, recSize, recSize);
				
				// w is the horizontal and vertical offset of a 1 px stroke turned 45 degrees,
				// about 0.71; the path traces the outline of the whole X as one filled polygon.
				float w = thickness / (float)Math.Sqrt(2);
				float m = margin + w / 2f;
				
				// крестик - закрыть окно
				GraphicsPath cross = new GraphicsPath();
				cross.Reset();
				cross.AddLine(x + m - w / 2, y + m + w / 2, x + m + w / 2, y + m - w / 2);
				cross.AddLine(x + m + w / 2, y + m - w / 2, x + m + w / 2 + (recSize - 2 * m - w) / 2, y + m - w / 2 + (recSize - 2 * m - w) / 2);
				cross.AddLine(x + recSize - m - w / 2, y + m - w / 2, x + recSize - m + w / 2, y + m + w / 2);
				cross.AddLine(x + recSize - m + w / 2, y + m + w / 2, x + recSize - m + w / 2 - (recSize - 2 * m - w) / 2, y + m + w / 2 + (recSize - 2 * m - w) / 2);
				cross.AddLine(x + recSize - m + w / 2, y + recSize - m - w / 2, x + recSize - m - w / 2, y + recSize - m + w / 2);
				cross.AddLine(x + recSize - m - w / 2, y + recSize - m + w / 2, x + m + w / 2 + (recSize - 2 * m - w) / 2, y + recSize - m + w / 2 - (recSize - 2 * m - w) / 2);
				cross.AddLine(x + m + w / 2, y + recSize - m + w / 2, x + m - w / 2, y + recSize - m - w / 2);
				cross.AddLine(x + m - w / 2, y + recSize - m - w / 2, x + m - w / 2 + (recSize - 2 * m - w) / 2, y + m + w / 2 + (recSize - 2 * m - w) / 2);
				cross.CloseFigure();
				
				e.Graphics.FillPath(Brushes.Black, cross);
				cross.Dispose();
				
				// draw image
				if (m_Bitmap != null)
				{
					int width = m_Bitmap.Width, height = m_Bitmap.Height;
					// Only shrinks, never enlarges, keeping aspect ratio by comparing cross
					// products. Example: a 224x88 image in the 112x88 area gives 224*88 > 88*112,
					// so width 112 and height 44, centered at (20, 42).
					if (width > rectImage.Width || height > rectImage.Height)
					{
						if (width * rectImage.Height > height * rectImage.Width)
						{
							width = rectImage.Width;
							height = width * m_Bitmap.Height / m_Bitmap.Width;
						}
						else
						{
							height = rectImage.Height;
							width = height * m_Bitmap.Width / m_Bitmap.Height;
						}
					}
					int left = rectImage.Left + (rectImage.Width - width) / 2;
					int top = rectImage.Top + (rectImage.Height - height) / 2;

					e.Graphics.DrawImage(m_Bitmap, left, top, width, height);
				}
				else
				{
					Bitmap bmpSmallPhone = XmlResource.GetImageByName("ALERT_big_phone");
					if (bmpSmallPhone != null)
					{
						// The fallback image is drawn 8% taller than the picture area, its width
						// scaled by its aspect ratio and centered horizontally.
						int h = (int)(rectImage.Height * 1.08f);
						int w2 = h * bmpSmallPhone.Width / bmpSmallPhone.Height;
						int x2 = rectImage.Left + (rectImage.Width - w2) / 2;
						int y2 = rectImage.Top;
						
						CGraphic.DrawResourceImage(e.Graphics, bmpSmallPhone, new Rectangle(x2, y2, w2, h));
					}
				}

				// и текст ...
				{
					string ln = FormatNumber(UserNumber);
					string name = UserName;
					// Joins with a comma only when both parts are non-empty, otherwise uses
					// whichever part exists.
					string ln_name = (ln != "" && name != "") ? ln + ", " + name : ln + name;

					float xpos = rectImage.Right + 16;
					float ypos = rectImage.Top - 2;
					
					e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
					e.Graphics.DrawString(m_Header, font1, Brushes.DarkGray, xpos, ypos);
					// Without UserText the number and name are shown, tried first in the large
					// font3; with UserText only that text is drawn, ellipsized.
					if (UserText == "")
					{
						ypos += 16;

						int maxw = this.Width - (int)xpos - 8;
						int height = btnAnswer.Top - 4 - (int)ypos;

						SizeF sizeln =  e.Graphics.MeasureString(ln_name, font3, maxw, ClientStatic.SF_NearNear);

						// The large font is used only when the text fits above the buttons and no
						// resize has happened since Prepare.
						if (sizeln.Height < height && !m_IsResized)
							e.Graphics.DrawString(ln_name, font3, Brushes.DimGray, new RectangleF(xpos, ypos, maxw, height));
						else
						{
							ypos += 2;
							height = btnAnswer.Top - (int)ypos - 8;
							// First overflow since Prepare: keep the width and compute the height
							// needed with font2; if that stays below 300 and the text is under 80
							// px tall, grow only in height, otherwise widen to 450 and measure
							// again. Both paths clamp the height to 128..300.
							if (!m_IsResized)
							{
								int maxheight = 0, maxwidth = 0;

								//increase height
								maxwidth = this.Width;
								
								maxw = maxwidth - (int)xpos - 8;
								sizeln = e.Graphics.MeasureString(ln_name, font2, maxw, ClientStatic.SF_NearNear);
								maxheight = (int)Math.Ceiling(sizeln.Height) + (int)ypos + 8 + (this.Height - btnAnswer.Top);
								
								if (maxheight < m_MaxFormHeight && sizeln.Height < 80)
								{
									maxheight = Math.Min(m_MaxFormHeight, maxheight);
									maxheight = Math.Max(m_DefaultFormSize.Height, maxheight);
									height = maxheight - ((int)ypos + 8 + (this.Height - btnAnswer.Top)) + 1; // +1 -- на всякий случай, для округления
								}
								else
								{
									maxwidth = m_EnlargedFormWidth;
									maxw = maxwidth - (int)xpos - 8;
									sizeln = e.Graphics.MeasureString(ln_name, font2, maxw, ClientStatic.SF_NearNear);
									maxheight = (int)Math.Ceiling(sizeln.Height) + (int)ypos + 8 + (this.Height - btnAnswer.Top);
									maxheight = Math.Min(m_MaxFormHeight, maxheight);
									maxheight = Math.Max(m_DefaultFormSize.Height, maxheight);
									height = maxheight - ((int)ypos + 8 + (this.Height - btnAnswer.Top)) + 1; // +1 -- на всякий случай, для округления
								}
								Size maxsize = new Size(maxwidth, maxheight);
								// Changing Size triggers another paint through ResizeRedraw;
								// m_IsResized keeps that paint out of this branch.
								if (this.Size != maxsize)
									this.Size = maxsize;
								
								m_IsResized = true;
							}

							e.Graphics.DrawString(ln_name, font2, Brushes.DimGray, new RectangleF(xpos, ypos, maxw, height));
						}
					}
					else
					{
						ypos += 18;
						e.Graphics.DrawString(UserText, font2, Brushes.DimGray, new RectangleF(xpos, ypos, (int)(this.Width - xpos), btnAnswer.Top - ypos - 20), sfDots);
					}
					
					base.OnPaint (e);
				}
			}
		}

		#endregion Отрисовка

		#region MouseDown, etc.

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A left press starts a drag; topdownPos holds the press point in client coordinates
			// so OnMouseMove keeps that point under the cursor while the form moves.
			if (e.Button == MouseButtons.Left)
			{
				topdown = true;
				topdownPos = new Point(e.X, e.Y);
			}
			base.OnMouseDown(e);
		}
		
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				topdown = false;
			}
			base.OnMouseUp(e);
		}
		
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (topdown)
			{
				Point location = new Point(this.Left + e.X - topdownPos.X, this.Top + e.Y - topdownPos.Y);
				if (this.Location != location)
					this.Location = location;
			}
			base.OnMouseMove(e);
		}

		#endregion MouseDown, etc.
		
		#region Обработчики кнопок контрола
		
		private void btnAnswer_Click(object sender, EventArgs e)
		{
			// Raises the command, then disables both buttons so further clicks send nothing until
			// Prepare enables them again.
			if(bp != null)
				bp(Ringing.ECmdButtons.Answer);
			DisableButtons();
		}

		private void btnDecline_Click(object sender, EventArgs e)
		{
			if(bp != null)
				bp(Ringing.ECmdButtons.Decline);
			DisableButtons();
		}
		
		protected override void OnClick(EventArgs e)
		{
			// EventArgs has no coordinates, so the current cursor position is converted to client
			// space and tested against the cross from the last paint.
			Point mousePositionOnForm = this.PointToClient(Control.MousePosition);
			if (CrossRectangle.Contains(mousePositionOnForm))
				this.Hide();
			
			base.OnClick(e);
		}
		
		#endregion Обработчики кнопок контрола

		#region Методы

		static string FormatNumber(string number)
		{
			// Groups trailing digits from the right so earlier insert positions stay valid.
			// Example: "4951234567" becomes "49512345-67", "495123-45-67", "495) 123-45-67", "
			// (495) 123-45-67", and TrimStart gives "(495) 123-45-67". Six trailing digits such as
			// "123456" give "12-34-56". Null or blank input returns an empty string; other input
			// is returned unchanged.
			if (number != null && number.Trim() != "")
			{
				string ln = number.TrimEnd();

				if (Regex.IsMatch(ln, "[0-9]{10}$"))
				{
					// номер в формате 'X (XXX) XXX-XX-XX'
					int n = ln.Length;
					ln = ln.Insert(n - 2, "-");
					ln = ln.Insert(n - 4, "-");
					ln = ln.Insert(n - 7, ") ");
					ln = ln.Insert(n - 10, " (");
					return ln.TrimStart();
				}
				
				if (Regex.IsMatch(ln, "[0-9]{6}$"))
				{
					// номер в формате 'XXX-XX-XX'
					int n = ln.Length;
					ln = ln.Insert(n - 2, "-");
					ln = ln.Insert(n - 4, "-");
					return ln.TrimStart();
				}
				
				return number;
			}
			return "";
		}
		
		void DisableButtons()
		{
			btnAnswer.Enabled = false;
			btnDecline.Enabled = false;
			
			// Refresh repaints the disabled look at once instead of waiting for the next paint
			// message.
			btnAnswer.Refresh();
			btnDecline.Refresh();
		}
		
		void EnableButtons()
		{
			btnAnswer.Enabled = true;
			btnDecline.Enabled = true;
		}
		
		public virtual void Show()
		{
			// SW_SHOWNA makes the form visible without activating it, so focus stays in the window
			// the user was working in.
			User32.ShowWindow(this.Handle, WinUser.SW_SHOWNA);
		}
		
		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is cancelled and becomes stopping the animation and hiding, so the instance
			// stays usable.
			e.Cancel = true;
			StopShowing();
		}

		protected override void WndProc(ref Message m)
		{
			switch (m.Msg)
			{
				case WinUser.WM_MOUSEACTIVATE:
					// Answering MA_NOACTIVATE keeps a click on the popup from activating it; the
					// click itself is still processed.
					m.Result = (IntPtr)WinUser.MA_NOACTIVATE;
					return;
				default:
					break;
			}
			
			base.WndProc(ref m);
		}

		public void Prepare()
		{
			// Runs before each showing: restores the default size and large-font layout,
			// re-enables the buttons and picks which buttons appear. AutoSelectButtonsInRingForm
			// is read with true as the fallback argument; when off, the form itself gets
			// selection.
			Size = m_DefaultFormSize;
			m_IsResized = false;
			EnableButtons();

			bool autoButtonSelect = Utils.IsNullBool(AppConfiguration.AppSettings["AutoSelectButtonsInRingForm"], true);
			if(!autoButtonSelect)
				this.Select();

			// Headset and SIP phone lines show both buttons; any other line hides Answer and moves
			// Decline into its slot, leaving only Decline to select.
			if (PhoneActionBase.IsHeadset)
			{
				btnAnswer.Visible = true;
				btnDecline.Left = btnAnswer.Right + 16;
				if(autoButtonSelect)
					btnAnswer.Select();
			}
			else if (ClientStatic.LocalLineType == lanvaria.Objects.Enums.ELineType.SIPPhone)
			{
				btnAnswer.Visible = true;
				btnDecline.Left = btnAnswer.Right + 16;
				if(autoButtonSelect)
					btnAnswer.Select();
			}
			else
			{
				btnAnswer.Visible = false;
				btnDecline.Left = btnAnswer.Left;
				if(autoButtonSelect)	
					btnDecline.Select();
			}
		}
		#endregion Методы

		#region Таймер

		// timers
		public void StartAppear(double timea, double timeb, double timec)
		{
			try
			{
				// Starts fade-in at stage 1, raising opacity by 0.05 per tick, so 20 ticks reach
				// full opacity. The interval uses integer division: timea 1000 gives 1000 / 100 *
				// 5 = 50 ms, about 1 s in total. timeB is kept for the pulse stage and timeC for
				// StartClosing.
				timerpart = 0;
				timeA = timea;
				timeB = timeb;
				timeC = timec;
				step = 5;
				timerpart = 1;
				int n = (int)timeA / maxopacity * step;
				GlobalTimer.StartTimer(this, n, m_TimerInvoker, false);
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		public void StartClosing()
		{
			try
			{
				// Acts only before stage 3, so a second call during fade-out does not restart it.
				// Example: timec 500 gives 500 / 100 * 5 = 25 ms per 0.05 step.
				if (timerpart < 3)
				{
					GlobalTimer.StopTimer(this);
					timerpart = 3;
					step = 5;
					int n = (int)timeC / maxopacity * step;
					GlobalTimer.StartTimer(this, n, m_TimerInvoker, false);
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		public void StopShowing()
		{
			try
			{
				// Stops the animation timer, then hides; reached from OnClosing and from the end
				// of fade-out.
				GlobalTimer.StopTimer(this);
				this.Hide();
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		MethodInvokerSimple m_TimerInvoker;
		EventHandler m_TimerInvokerWnd;
		void TimerFunc()
		{
			// Runs the tick via BeginInvoke on the thread owning the form's handle, or the
			// parent's when the form has none yet; if neither handle exists the tick is dropped.
			// The two null arguments become sender and e.
			Control invokeTarget = this;
			if (!invokeTarget.IsHandleCreated)
				invokeTarget = m_ParentControl;
			if(invokeTarget.IsHandleCreated)
				invokeTarget.BeginInvoke(m_TimerInvokerWnd, new object[2]);
		}

		/// <summary>
		/// Animation stage: 0 idle, 1 fade in, 2 hold or pulse, 3 fade out; any other value stops
		/// the timer on the next tick.
		/// </summary>
		private int timerpart = 0;
		private double timeA = 0;
		private double timeB = 0;
		private double timeC = 0;
		private bool jiggle = false;
		private int jigglepart = 0;
		
		private int maxopacity = 100;
		private int jiggleopacity = 85;
		private int step = 5;
		
		private void OpacityTimer_Tick(object sender, System.EventArgs e)
		{
			try
			{
				switch (timerpart)
				{
				case 1:
					// Opacity runs 0..1 while maxopacity is a percentage, hence the factor 0.01
					// and the *100 comparisons.
					this.Opacity += 0.01*step;
					if (this.Opacity*100 >= maxopacity)
					{
						timerpart = 2;
						jigglepart = 0;
						step = 2;
						// With jiggle the timer restarts at the pulse rate, e.g. timeB 1500 gives
						// 1500 / 15 * 2 = 200 ms per 0.02 step; otherwise the timer stops at full
						// opacity and the form is brought to front.
						if (jiggle)
						{
							int n = (int)timeB / (maxopacity - this.jiggleopacity) * step;
							GlobalTimer.StopTimer(this);
							GlobalTimer.StartTimer(this, n, m_TimerInvoker, false);
						}
						else
						{
							GlobalTimer.StopTimer(this);
							this.BringToFront();
						}
					}
					break;

				case 2:
					// Pulses between 85% and 100% opacity, reversing direction at each bound.
					switch (jigglepart)
					{
						case 0:
							this.Opacity -= 0.01 * step;
							if (this.Opacity * 100 <= jiggleopacity)
								jigglepart = 1;
							break;
						case 1:
							this.Opacity += 0.01 * step;
							if (this.Opacity * 100 >= maxopacity)
								jigglepart = 0;
							break;
					}
					break;

				case 3:
					this.Opacity -= 0.01 * step;
					// Below 1% the form counts as faded out and is hidden.
					if (this.Opacity < 0.01)
						StopShowing();
					break;

				default:
					GlobalTimer.StopTimer(this);
					break;
				}
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
				ClientStatic.Log("RingPopupForm. Stop timer");
				// Ticks delivered through TimerFunc carry a null sender, so those stop
				// GlobalTimer; a non-null sender is treated as a WinForms Timer.
				if (sender != null)
					(sender as  System.Windows.Forms.Timer).Stop();
				else
					GlobalTimer.StopTimer(this);
			}
		}

		#endregion Таймер
	}
}
