/*
 * Shows one notification popup as a borderless, topmost window that is not activated when shown or
 * clicked, fades in, stays for a while, then fades out. A caller sets the text, sender, time,
 * color and type, calls ShowNoActive, then Start with three phase durations and a placement slot.
 * One WinForms timer drives the phase kept in timerpart through fade-in, hold and fade-out.
 * Clicks, the context menu and resizing either move that phase forward or freeze it, and
 * PopupManager is told when the occupied screen area changes or is released. Painting draws an
 * icon, link-aware text and a timestamp, or a logo screen for ControlServer messages.
 */
#region Using директивы

using System;
using System.Drawing;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms.VisualStyles;

using lanvaria.Objects;
using lanvaria.Classes;
using galriTra.Controls;

#endregion

namespace galriTra.Controls.PopupMessaging
{
	public class lanvariaPopupForm : lanvariaResizableFormByFrame
	{
		[DllImport("user32.dll",SetLastError=true)]
		public static extern bool ShowWindow(
			IntPtr hWnd, //Handle to window
			int nCmdShow // Show state
		);

		private class WinUser
		{
			public const int CS_DROPSHADOW=0x00020000;  // win XP
			public const int MA_NOACTIVATE = 3;
			public const int WM_ACTIVATEAPP = 0x1C;
			public const int WM_MOUSEACTIVATE = 0x21;
			public const int WM_CAPTURECHANGED = 0x0215;  
			public const int WS_EX_TOPMOST = 8;
			public const int SW_SHOWNA=8;
		}

		private System.ComponentModel.Container components;
		private System.Windows.Forms.Timer timer;
		
		/// <summary>
		/// Animation phase read by timer_Tick: 0 idle, 1 fading in, 2 holding, 3 fading out;
		/// StartClosing acts only while it is below 3.
		/// </summary>
		private int timerpart=0;
		/// <summary>
		/// Durations in milliseconds of fade-in (A), hold (B) and fade-out (C), as passed to Start.
		/// </summary>
		private double timeA, timeB, timeC;
		/// <summary>
		/// Placement slot handed back to PopupManager when the area is changed or freed.
		/// </summary>
		private int position;
		private int maxopacity = 80;
		private int minopacity = 0;
		/// <summary>
		/// Opacity change per tick, in percent; Start and StartClosing also scale the tick interval
		/// by it.
		/// </summary>
		private int step = 5;

		CNotifyLogRecord m_LogRecord = null;
		private ENotifyLogType m_InnerType;

		/// <summary>
		/// The full text is kept for copying, while the painted copy is cut to 5000 characters plus
		/// "...".
		/// </summary>
		public string InnerText { set{
										m_InnerTextFull = value;
										m_InnerText = value;
										if (m_InnerText.Length > 5000)
											m_InnerText = m_InnerText.Substring(0, 5000) + "...";
									}}
		public string SenderName { set{m_SenderName = value;}}
		public DateTime InnerDT { set{m_InnerDT = value;}}
		public CNotifyLogRecord LogRecord { get{return m_LogRecord;} set{m_LogRecord = value;}}
		/// <summary>
		/// An Alert only stays an Alert if InnerColor was set earlier, so InnerColor must be
		/// assigned before InnerType. Other types take their back color and icon from the
		/// ClientColors tables, with entry 0 used when the index is past the end. An Alert keeps
		/// whatever color InnerColor applied.
		/// </summary>
		public ENotifyLogType InnerType { set{
												m_InnerType = value;
												if (m_InnerType == ENotifyLogType.Alert && m_InnerColor == Color.Empty)
													m_InnerType = ENotifyLogType.New;
				
												m_ImgName = "";
				
												int colorindex = NotifyTypeMapper.GetColorIndex(m_InnerType);

												if (m_InnerType != ENotifyLogType.Alert)
												{
													Color backcolor = Color.Empty;
													string imgname = "";

													if (colorindex < ClientColors.c_PopupMessageTypes.Length)
													{
														backcolor = ClientColors.c_PopupMessageTypes[colorindex];
														imgname = ClientColors.s_PopupMessageTypes[colorindex];
													}
													else
													{
														backcolor = ClientColors.c_PopupMessageTypes[0];
														imgname = ClientColors.s_PopupMessageTypes[0];
													}
							
													m_ImgName = imgname;
													ChangeBackColor(backcolor);
												}
												else
													m_ImgName = "ALERT_lamp";
											}}
		/// <summary>
		/// Color.Empty leaves the current back color untouched and lets InnerType downgrade an
		/// Alert to New.
		/// </summary>
		public Color InnerColor{set{
									m_InnerColor = value;
									if (m_InnerColor != Color.Empty)
										ChangeBackColor(value);
								}}
		public bool AutoHide{get{return m_AutoHide;} set{m_AutoHide = value;}}
		public int Number{get{return m_FormNumber;}}

		private string m_InnerTextFull = "";
		private string m_InnerText = "";
		private string m_SenderName = "";
		private DateTime m_InnerDT = DateTime.Now;
		private string m_ImgName = "";
		private Color m_InnerColor = Color.Empty;
		private int m_FormNumber;
		private bool m_AutoHide = true;
		private string m_LangPref="cli.controls.popup.";
		private int xoffs=6;
		private int yoffs=2;
		private int xicon=24;
		private int yicon=24;

		private ContextMenu popupMenu;
		private System.Windows.Forms.MenuItem miCopy;
		private System.Windows.Forms.MenuItem miHide;
		private System.Windows.Forms.MenuItem miHideType;
		private System.Windows.Forms.MenuItem miHideAll;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem miLock;

		private Rectangle m_HashedRect;
		private System.Windows.Forms.ToolTip hint=new System.Windows.Forms.ToolTip();
		UInt32 m_LangLoaded = 0;

		private bool m_Disposing = false;
		private bool m_LockedWindow = false;
		private bool m_TimerFuncActive = false;

		private static FontFamily m_family = null;
		private static float m_sizecoef = 1.0f;

		/// <summary>
		/// Static, so it affects every popup whose Font is assigned afterwards; a coefficient of
		/// zero or below is treated as 1.
		/// </summary>
		public static void SetLongFont(FontFamily family, float sizecoef)
		{
			m_sizecoef = (sizecoef > 0) ? sizecoef : 1.0f;
			m_family = family;
		}
		[DefaultValue(typeof(Font), "Microsoft Sans Serif, 11px")]
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				// With a family set, the requested size is scaled; for example, 11 px with a
				// coefficient of 1.2 gives a 13.2 px font in m_family, keeping style and unit.
				if (m_family != null && value != null)
				{
					base.Font = new Font(m_family, m_sizecoef * value.Size, value.Style, value.Unit);
				}
				else
				{
					base.Font = value;
				}
			}
		}

		public Rectangle HashedRect { get {return m_HashedRect;} set {m_HashedRect = value;} }



		public lanvariaPopupForm(int formnumber)
		{
			try
			{
				//
				// Required for Windows Form Designer support
				//
				InitializeComponent();
				SetLanguage();

				MinimumSize = new Size(170, 40);
				
				BorderWidth = 2;
				ShowResizeFrame = false;
				ResizeDirection = EResizeDirection.Vertical;
				DrawBorder = true;
				Font = new Font("Microsoft Sans Serif", 11, FontStyle.Regular, GraphicsUnit.Pixel);

				m_FormNumber = formnumber;
				CornerSize = 2;

				//timer
				timer = new System.Windows.Forms.Timer();
				timer.Tick += new System.EventHandler(this.timer_Tick);
				
				// Configured bounds are clamped, max to 50..100 and min to 0..100, and swapped if
				// inverted. For example, min 90 and max 60 become min 60 and max 90.
				maxopacity = Math.Min(100, Math.Max(50, Utils.IsNullInt(AppConfiguration.AppSettings["DEBUG_NotifyMaxOpacity"], 80)));
				minopacity = Math.Min(100, Math.Max(0, Utils.IsNullInt(AppConfiguration.AppSettings["DEBUG_NotifyMinOpacity"], 0)));
				if (maxopacity < minopacity)
				{
					int tmp = maxopacity;
					maxopacity = minopacity;
					minopacity = tmp;
				}

				Opacity = minopacity;
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex);
			}
		}

		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					if (components != null) 
					{
						components.Dispose();
					}
				}
				base.Dispose( disposing );
			}
			catch (Exception ex)
			{
				ClientStatic.Log(ex.ToString());
			}
		}
		#region Код, автоматически созданный конструктором форм
		/// <summary> 
		/// Требуемый метод для поддержки конструктора - не изменяйте 
		/// содержимое этого метода с помощью редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.popupMenu = new System.Windows.Forms.ContextMenu();
			this.miCopy = new System.Windows.Forms.MenuItem();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.miLock = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.miHide = new System.Windows.Forms.MenuItem();
			this.miHideType = new System.Windows.Forms.MenuItem();
			this.miHideAll = new System.Windows.Forms.MenuItem();
			// 
			// FormPanelMain
			// 
			this.FormPanelMain.Name = "FormPanelMain";
			this.FormPanelMain.Size = new System.Drawing.Size(0, 0);
			this.FormPanelMain.Click += new System.EventHandler(this.FormPanelMain_Click);
			this.FormPanelMain.Paint += new System.Windows.Forms.PaintEventHandler(this.FormPanelMain_Paint);
			this.FormPanelMain.MouseDown += new System.Windows.Forms.MouseEventHandler(this.FormPanelMain_MouseDown);
			// 
			// popupMenu
			// 
			this.popupMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
			this.miCopy,
			this.menuItem1,
			this.miLock,
			this.menuItem2,
			this.miHide,
			this.miHideType,
			this.miHideAll});
			// 
			// miCopy
			// 
			this.miCopy.Index = 0;
			this.miCopy.Text = "#Скопировать текст";
			this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
			// 
			// menuItem1
			// 
			this.menuItem1.Index = 1;
			this.menuItem1.Text = "-";
			// 
			// miLock
			// 
			this.miLock.Index = 2;
			this.miLock.Text = "#Закрепить";
			this.miLock.Visible = false;
			this.miLock.Click += new System.EventHandler(this.miLock_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.Text = "-";
			this.menuItem2.Visible = false;
			// 
			// miHide
			// 
			this.miHide.Index = 4;
			this.miHide.Text = "#Скрыть";
			this.miHide.Click += new System.EventHandler(this.miHide_Click);
			// 
			// miHideType
			// 
			this.miHideType.Index = 5;
			this.miHideType.Text = "#Скрыть похожие";
			this.miHideType.Click += new System.EventHandler(this.miHideType_Click);
			// 
			// miHideAll
			// 
			this.miHideAll.Index = 6;
			this.miHideAll.Text = "#Скрыть все";
			this.miHideAll.Click += new System.EventHandler(this.miHideAll_Click);
			// 
			// lanvariaPopupForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.MediumSeaGreen;
			this.ClientSize = new System.Drawing.Size(328, 208);
			this.ControlBox = false;
			this.DrawBorder = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "lanvariaPopupForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.Click += new System.EventHandler(this.PopupForm_Click);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PopupForm_Closing);
			this.SizeChanged += new System.EventHandler(this.lanvariaPopupForm_SizeChanged);
			this.Load += new System.EventHandler(this.PopupForm_Load);

		}
		#endregion

		/// <summary>
		/// Records the language load tick so that Prepare can tell whether the menu texts need
		/// reloading.
		/// </summary>
		private void SetLanguage()
		{
			m_LangLoaded = Lang.LoadedTick;

			miCopy.Text=Lang.Get(m_LangPref+"menucopy", "Скопировать текст");
			miLock.Text=Lang.Get(m_LangPref+"menufix", "Закрепить");
			miHide.Text=Lang.Get(m_LangPref+"menuhide", "Скрыть");
			miHideType.Text = Lang.Get(m_LangPref+"menuhidetype", "Скрыть похожие");
			miHideAll.Text=Lang.Get(m_LangPref+"menuhideall", "Скрыть все");
		}

		/// <summary>
		/// Call before reusing a popup so that menu captions follow a language reload that happened
		/// since the last SetLanguage.
		/// </summary>
		public void Prepare()
		{
			if (Lang.LoadedTick != m_LangLoaded)
				SetLanguage();
		}

		protected override CreateParams CreateParams 
		{
			get 
			{
				// WS_EX_TOPMOST  |  WS_EX_NOACTIVATE  или не ставить. Лучше оставить, т.к. будет странное поведение формы.
				EWindowStyle windowStyleEx = EWindowStyle.WS_EX_TOPMOST | EWindowStyle.WS_EX_TOOLWINDOW | EWindowStyle.WS_EX_LAYERED | EWindowStyle.WS_EX_NOACTIVATE;
				
				// Get the current create parameters.
				CreateParams crtPrms = base.CreateParams; 
				// Assigning rather than OR-ing replaces every extended style the base produced
				// with exactly this set.
				crtPrms.ExStyle = (int)windowStyleEx;

				return crtPrms;
			}
		}

		protected override void WndProc(ref Message m) 
		{
			switch (m.Msg) 
			{
				// The click is still delivered; only activation is refused, so focus stays in
				// whatever window had it.
				case WinUser.WM_MOUSEACTIVATE:
					// Do not activate the form when the mouse is clicked.
					m.Result = (IntPtr) WinUser.MA_NOACTIVATE;
					return;
			}
			base.WndProc (ref m);
		}

		/// <summary>
		/// Resets the phase to idle and shows the window without activating it. A popup without
		/// AutoHide is marked locked, so the corner marker is drawn.
		/// </summary>
		public void ShowNoActive()
		{
			timerpart = 0;
			m_LockedWindow = !m_AutoHide;
			int showstate = 4; // SW_SHOWNOACTIVATE
			ShowWindow(this.Handle, showstate);
		}


		private void PopupForm_Load(object sender, System.EventArgs e)
		{
		}
				
		//-----------
		

		public void  Start(double timea, double timeb, double timec, int pos)
		{
			try
			{
				timerpart = 0;

				timeA=timea;
				timeB=timeb;
				timeC=timec;
				position=pos;

				timerpart = 1;

				timer.Interval=(int)timeA/(maxopacity-minopacity)*step;
				timer.Start();    
			}
			catch(Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}     

		/// <summary>
		/// Switches to fade-out unless fade-out is already running. When called from the UI rather
		/// than the tick, it waits up to 20 times 5 ms for a tick handler still inside timer_Tick
		/// before restarting the timer with the timeC-based interval.
		/// </summary>
		private void StartClosing(bool fromtimer)
		{
			try
			{
				if (timerpart < 3)
				{
					if (timer.Enabled)
					{
						timer.Stop();
						if (!fromtimer)
						{
							int c = 0;
							while (m_TimerFuncActive && c++ < 20)
								ClientStatic.Timeout(5);
						}
					}
					timerpart = 3;
					timer.Interval=(int)timeC/(maxopacity-minopacity)*step;
					timer.Start();
				}
			}
			catch(Exception exc)
			{
				ClientStatic.Log(exc);
			}        
		}

		/// <summary>
		/// Hides the form rather than closing it, so the object can be shown again, and releases
		/// its slot through PopupManager.
		/// </summary>
		private void StopShowing()
		{
			try
			{
				if (timer != null)
					timer.Stop();
             
				// Освободим занимаемую ранее область
				PopupManager.FreePlace(position, m_HashedRect, this);

				this.Hide();
			}
			catch(Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		/// <summary>
		/// Sets m_Disposing before Close, so PopupForm_Closing lets the close go ahead instead of
		/// turning it into a hide.
		/// </summary>
		public void StopToDispose()
		{
			try
			{
				if (timer != null)
					timer.Stop();

				m_Disposing = true;

				// Освобождение занимаемой ранее области будет после проявления Closing события.
				this.Close();
			}
			catch (Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		/// <summary>
		/// During session end the close always proceeds. Otherwise, unless StopToDispose started
		/// it, the close is cancelled and the popup is only hidden and its area freed.
		/// </summary>
		private void PopupForm_Closing(object sender, CancelEventArgs e)
		{
			if (ClientStatic.SessionEnding)
				return;

			if (!m_Disposing)
			{
				e.Cancel = true;
				StopShowing();
			}
		}

		private void PopupForm_Paint(object sender, PaintEventArgs e)
		{
			PaintBack(sender, e);
		}

		private void FormPanelMain_Paint(object sender, PaintEventArgs e)
		{
			PaintBack(sender, e);
		}

		/// <summary>
		/// Darkens and then lightens the color, giving a shade between the original and its dark
		/// form; used for the border and the lock marker.
		/// </summary>
		private Color GetDarkerColor(Color c)
		{
			return ControlPaint.Light(ControlPaint.Dark(c));
		}

		/// <summary>
		/// Sets the panel color, the base resize-frame color and a darker border color together, so
		/// all three stay matched.
		/// </summary>
		private void ChangeBackColor(Color c)
		{
			MainControl.BackColor = c;
			cResize = c;
			cBorder = GetDarkerColor(c);
		}

		/// <summary>
		/// Predicts the form height for a text at a given width without painting. The text width
		/// matches PaintBack, so 328 gives 328-18-24 = 286 px. The result is the measured height
		/// plus 12, a fixed 110 for ControlServer, and 500 if measuring throws.
		/// </summary>
		public int GetHeightByText(int formwidth, string text, ENotifyLogType type)
		{
			if (type == ENotifyLogType.ControlServer)
				return 110;

			int hwidth = formwidth - xoffs*3 - xicon;
			
			try
			{
				CGraphic.LinkText linktext = new CGraphic.LinkText();
				linktext.Rectangle = new Rectangle(0,0,hwidth,10);
				linktext.Font = Font;
				linktext.Text = text;
				
				int h = (int)Math.Ceiling(linktext.TextHeight())+12;
				
				return h;
			}
			catch(Exception ee)
			{
				ClientStatic.Log(ee);
				return 500;
			}
		}

		private Control MainControl
		{
			get
			{
				return FormPanelMain;
			}
		}
		
		object hintControl = null;

		/// <summary>
		/// Tick of the last link click, compared in panel_Click to drop quick repeats.
		/// </summary>
		volatile uint m_LastClickTick;
		object m_LockLinkClick = new object();

		/// <summary>
		/// The panel Tag holds the LinkText set by PaintBack. The tooltip is set again only when
		/// the hovered control or hint changes, and the cursor is swapped only when it differs from
		/// the current one.
		/// </summary>
		void panel_MouseMove(object sender, MouseEventArgs e)
		{
			System.Windows.Forms.Panel ctrl = sender as Panel;
			if (ctrl == null) 
				return;

			CGraphic.LinkText lt = ctrl.Tag as CGraphic.LinkText;			
			if (lt == null) 
				return;

			string href = "", hint = "";
			Cursor newcursor;
			if (lt.IsLink(e.X, e.Y, ref href, ref hint)) 
			{
				if (hint!="" && !(hintControl==sender && hintTitle==hint))
				{
					hintControl = sender;
					hintTitle = hint;
					this.hint.ShowAlways = true;
					this.hint.SetToolTip(ctrl, hint);						
					this.hint.Active = true;
				}
				newcursor = Cursors.Hand;
			} 
			else 
			{
				hintControl = null;
				hintTitle = "";
				newcursor = Cursors.Default;
				this.hint.Active = false;
			}
			if(!ClientStatic.CursorCheckControl(newcursor, ctrl))
				ClientStatic.CursorSetToControl(newcursor, ctrl);
		}

		private string hintTitle = "";

		void panel_Click(object sender, EventArgs e)
		{
			lock (m_LockLinkClick)
			{
				uint tick = (uint)Environment.TickCount;
				// Unsigned subtraction stays correct when TickCount wraps. Clicks within 300 ms of
				// the previous one are dropped.
				uint diff = tick - m_LastClickTick;
				m_LastClickTick = tick;

				if (diff < 300)
					return;
			}

			Panel ctrl = sender as Panel;
			if (ctrl == null) 
				return;

			CGraphic.LinkText lt = ctrl.Tag as CGraphic.LinkText;	
			if (lt == null) 
				return;

			Point p = ctrl.PointToClient(Cursor.Position);

			string href = "", hint = "";
			if (lt.IsLink(p.X, p.Y, ref href, ref hint)) 
			{
				hintTitle = "";
				this.hint.Active = false;

				string prefix = "";
				int ipref = href.IndexOf(":");
				if (ipref != -1)
				{
					prefix = href.Substring(0, ipref).ToLower();
				}
				switch(prefix)
				{
					// Web and mail links go to the shell with the "open" verb; if starting fails,
					// a localized error box is shown.
					case "http":
					case "https":
					case "mailto":
						try
						{
							Process extProc = new Process();
							extProc.StartInfo = new ProcessStartInfo(href);
							extProc.StartInfo.Verb = "open";
							extProc.Start();
							ClientStatic.LogCommon("popup link", "clicked href = " + href);
						}
						catch
						{
							string txt="Не удалось открыть указанную страницу!";
							txt = Lang.Get(m_LangPref+"TxtUnableOpen", txt);
							lanvariaMB.ShowError(txt);
						}
						break;

					// Any other link target is just shown as text in a message box.
					default:
						MessageBox.Show(href);
						break;
				}

			}
		}

		/// <summary>
		/// Paints either the normal message (icon, vertically centred text, timestamp, lock marker)
		/// or, for ControlServer, the logo screen.
		/// </summary>
		private void PaintBack(object sender, PaintEventArgs e)
		{
			try
			{
				if (m_InnerType != ENotifyLogType.ControlServer)
				{
					e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;

					Brush tBrush = Brushes.Black;
					// On dark backgrounds (brightness under 0.4) text and timestamp use light gray
					// instead of black.
					if (MainControl.BackColor.GetBrightness() < 0.4f)
					{
						tBrush = Brushes.LightGray;
					}

					// The text area starts after the icon and two gaps (6*2+24 = 36 px) and is
					// 18+24 px narrower than the panel.
					Rectangle rText = new Rectangle(xoffs * 2 + xicon, yoffs, MainControl.ClientRectangle.Width - xoffs * 3 - xicon, MainControl.ClientRectangle.Height - yoffs * 2);

					Image img = XmlResource.GetImageByName(m_ImgName);

					CGraphic.DrawResourceImage(e.Graphics, img, new Rectangle(xoffs, (MainControl.Height - yicon) / 2, xicon, yicon));

					CGraphic.LinkText linktext = new CGraphic.LinkText();
					linktext.Graphics = e.Graphics;
					linktext.Font = Font;
					linktext.Text = m_InnerText;
					linktext.Rectangle = rText;
					int h = (int)Math.Ceiling(linktext.TextHeight());
					// Text taller than the area is drawn from the top. Otherwise it is centred;
					// for example, height 36 and text 20 give a top offset of (1+36-20)/2 = 8.
					if (h > rText.Height)
						linktext.Rectangle = new Rectangle(rText.Left, rText.Top, rText.Width, rText.Height);
					else
						linktext.Rectangle = new Rectangle(rText.Left, rText.Top + (1 + rText.Height - h) / 2, rText.Width, rText.Height);

					linktext.Draw();

					Panel ctrl = sender as Panel;
					// Handlers are removed before being added on every paint, so MouseMove and
					// Click stay subscribed once.
					ctrl.Tag = linktext;
					ctrl.MouseMove -= new MouseEventHandler(panel_MouseMove);
					ctrl.MouseMove += new MouseEventHandler(panel_MouseMove);
					ctrl.Click -= new EventHandler(panel_Click);
					ctrl.Click += new EventHandler(panel_Click);

					// Messages from today show only the time, and older ones show the date as
					// well.
					string dt = "";
					if (m_InnerDT.Date == DateTime.Now.Date)
						dt = m_InnerDT.ToString("HH:mm:ss");
					else
						dt = m_InnerDT.ToString("dd.MM.yy HH:mm");

					System.Drawing.Font fondt = CGraphic.GetFont(6);
					SizeF sizedt = e.Graphics.MeasureString(dt, fondt, 70, ClientStatic.SF_FarNear_dots);
					Rectangle rDT = new Rectangle(MainControl.Width - (int)Math.Ceiling(sizedt.Width), 0, (int)Math.Ceiling(sizedt.Width), (int)Math.Ceiling(sizedt.Height));
					Brush dtBack = new SolidBrush(Color.FromArgb(150, MainControl.BackColor));
					e.Graphics.FillRectangle(dtBack, rDT);
					dtBack.Dispose();
					e.Graphics.DrawString(dt, fondt, tBrush, rDT, ClientStatic.SF_FarNear_dots);
					fondt.Dispose();

					// Locked popups get a small triangle in the top-left corner in the darker
					// shade.
					if (m_LockedWindow)
					{
						Point[] lPoly = new Point[3];
						lPoly[0] = new Point(0, 0);
						lPoly[1] = new Point(5, 0);
						lPoly[2] = new Point(0, 5);

						Brush lBrush = new SolidBrush(GetDarkerColor(MainControl.BackColor));
						e.Graphics.FillPolygon(lBrush, lPoly);
						lBrush.Dispose();
					}
				}
				else
				{
					// Painting this type stretches the hold to 60 s, which takes effect when
					// fade-in completes after this paint.
					timeB = 60000;
					ChangeBackColor(Color.White);
					
					e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
					e.Graphics.TextRenderingHint = CGraphic.TextRenderingHint;
					e.Graphics.FillRectangle(Brushes.White, MainControl.ClientRectangle);

					Rectangle rLogo = new Rectangle(2, 6, MainControl.ClientRectangle.Width / 2 + 16, MainControl.ClientRectangle.Height);
					Bitmap img = XmlResource.GetImageByName("LOGO_largewhite_oktellreflect");
					int h, w;
					lock (img)
					{
						h = img.Height;
						w = img.Width;
					}
					// The logo height is scaled to keep the image's aspect ratio at the chosen
					// width.
					int proportionH = h * rLogo.Width / w;
					rLogo.Height = proportionH;
					CGraphic.DrawResourceImage(e.Graphics, img, rLogo);

					Color fc = Color.FromArgb(30, Color.White);
					Brush backFade = new SolidBrush(fc);
					e.Graphics.FillRectangle(backFade, MainControl.ClientRectangle);
					backFade.Dispose();

					rLogo = MainControl.ClientRectangle;
					rLogo.Inflate(-4, -4);

					string version = "";

					if (Lang.CurrentLanguage == Lang.ELanguage.Rus)
					{
						string tlxt = "";
						// The credit text depends on the "Author" setting 0, 1 or 2; any other
						// value leaves the caption empty.
						switch (Utils.IsNullInt(AppConfiguration.AppSettings["Author"], 0))
						{
							case 0:
								tlxt = "Авторы программы:";
								tlxt += "\r\n";
								tlxt += "Иванов А., Петров Б., Сидоров В., Кузнецов Г., Смирнов Д.";
								break;
							case 1:
								tlxt = "Contoso Systems";
								break;
							case 2:
								tlxt = "Автор программы: Б.Петров";
								break;
						}
						version += tlxt;
					}
					else
					{
						string txtenglish = "";

						switch (Utils.IsNullInt(AppConfiguration.AppSettings["Author"], 0))
						{
							case 0:
								txtenglish += "Alexey Ivanov, Boris Petrov, Vadim Sidorov, Gleb Kuznetsov, Dmitry Smirnov";
								break;
							case 1:
								txtenglish = "Contoso Systems";
								break;
							case 2:
								txtenglish = "Boris Petrov";
								break;
						}
						version += txtenglish;
					}

					StringFormat sf = new StringFormat();
					sf.Alignment = StringAlignment.Center;
					sf.LineAlignment = StringAlignment.Far;

					e.Graphics.DrawString(version, Font, Brushes.Black, rLogo, sf);
					sf.Dispose();
				}
			}
			catch(Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		
		private void timer_Tick(object sender, System.EventArgs e)
		{
			// Flag read by StartClosing to wait until this handler has finished.
			m_TimerFuncActive = true;
			try
			{
				switch (timerpart)
				{
					case 1:
						// Fade-in adds step percent per tick until maxopacity is reached. The hold
						// timer then starts only with AutoHide, so other popups stay until closed.
						if (Opacity < 1)
							Opacity += 0.01*step;

						if (Opacity*100 >= maxopacity)
						{
							timer.Stop();
							timerpart = 2;
							if (m_AutoHide)
							{
								timer.Interval = (int)timeB;
								timer.Start();
							} 
						}
						break;

					case 2:
						StartClosing(true);
						break;

					// Fade-out subtracts step percent per tick and hides the form once opacity is
					// at or below minopacity.
					case 3:
						if (Opacity*100 <= minopacity)
						{
							StopShowing();
						}
						else
						{
							if (Opacity > 0) 
								Opacity -= 0.01*step;
						}
						break;
					default:
						timer.Stop();
						break;
				}
			}
			catch (Exception exc)
			{
				// Any failure stops the timer that raised the tick, so a broken popup does not
				// keep throwing on every tick.
				ClientStatic.Log(exc);
				ClientStatic.Log("Popup messaging. Stop timer");
				(sender as System.Windows.Forms.Timer).Stop();
			}
			finally
			{
				m_TimerFuncActive = false;
			}
		}

		private void PopupForm_Click(object sender, EventArgs e)
		{
			StartClosing(false);
		}

		/// <summary>
		/// Locking before the menu opens keeps the popup from fading away while the menu is in use.
		/// </summary>
		private void FormPanelMain_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				if (timer != null)
					LockWindow();
				popupMenu.Show(FormPanelMain, new Point(e.X, e.Y));
			}
		}

		private void FormPanelMain_Click(object sender, EventArgs e)
		{
			StartClosing(false);
		}

		/// <summary>
		/// Has no effect before Start. Otherwise it freezes the popup at full configured opacity in
		/// the hold phase with no timer running, so it stays until unlocked or closed.
		/// </summary>
		private void LockWindow()
		{
			if (timerpart > 0)
			{
				timer.Stop();
				timerpart = 2;
				Opacity = maxopacity/100.0;
				m_LockedWindow = true;

				this.Invalidate();
				this.Update();
			}
		}

		/// <summary>
		/// Restarts the hold at the timeB interval; its next tick goes through StartClosing into
		/// fade-out.
		/// </summary>
		private void UnlockWindow()
		{
			timerpart = 2;
			timer.Interval = (int)timeB;
			timer.Start();
			m_LockedWindow = false;

			this.Invalidate();
			this.Update();
		}

		/// <summary>
		/// Any resize locks the popup. While visible, PopupManager receives the old area and the
		/// new bounds, and the new bounds become the stored area for the next change or release.
		/// </summary>
		private void lanvariaPopupForm_SizeChanged(object sender, EventArgs e)
		{
			if (timer != null)
				LockWindow();

			if (this.Visible)
			{
				PopupManager.ChangePlace(position, m_HashedRect, Bounds, this);
				m_HashedRect = this.Bounds;
			}
		}

		private void miCopy_Click(object sender, EventArgs e)
		{
			try
			{
				// Uses the full text rather than the 5000-character display copy, with the date
				// always shown in full. The copy flag of SetDataObject keeps the data on the
				// clipboard after the application exits.
				string copyStr = string.Format("{0} ({1})\r\n{2}", m_SenderName, m_InnerDT.ToString("dd.MM.yyyy HH:mm:ss"), m_InnerTextFull);
				Clipboard.SetDataObject(copyStr, true);
			}
			catch(Exception exc)
			{
				ClientStatic.Log(exc);
			}
		}

		/// <summary>
		/// Toggles the check mark first, then locks or unlocks according to its new state.
		/// </summary>
		private void miLock_Click(object sender, EventArgs e)
		{
			miLock.Checked = !miLock.Checked;
			if (miLock.Checked)
				LockWindow();
			else
				UnlockWindow();
		}

		private void miHide_Click(object sender, EventArgs e)
		{
			StartClosing(false);
		}

		private void miHideType_Click(object sender, EventArgs e)
		{
			PopupManager.Hide(LogRecord);
		}

		private void miHideAll_Click(object sender, EventArgs e)
		{
			PopupManager.Hide();
		}


	}
}
