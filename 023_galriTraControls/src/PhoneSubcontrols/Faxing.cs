/*
 * A WinForms strip that shows a fax session: a header for the direction and a running mm:ss timer
 * are painted on the left, and a cancel button sits on the right. Start records the start tick and
 * chooses the header text. SecondTick is called from outside to repaint, and Faxing_Paint works
 * out the elapsed time from the stored tick on every repaint. ResizeControls places the button and
 * sets m_MiddleX, which bounds the painted text width. Clicking the button raises OnButtonClicked.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace galriTra.Controls.PhoneSubcontrols
{
	/// <summary>
	/// Summary description for Faxing.
	/// </summary>
	public class Faxing : System.Windows.Forms.UserControl
	{
		private lanvariaButtonImage btnCancel;

		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Environment.TickCount in milliseconds at Start, stored as uint so the subtraction in
		/// Faxing_Paint still gives the right difference after TickCount wraps.
		/// </summary>
		private uint m_StartTick;
		private lanvaria.Objects.CAbonentInfo m_Caller=null;
		private String m_LangPref="cli.modules.phone.fax.";
		private int m_BtnLeftOffset=48;
		/// <summary>
		/// X coordinate of the cancel button's left edge, set by ResizeControls; painted text ends
		/// 8 px before it.
		/// </summary>
		private int m_MiddleX=0;
		/// <summary>
		/// Set on each resize: 0 for normal gaps, 1 for narrower gaps, 2 for narrower gaps and an 8
		/// px left margin.
		/// </summary>
		private int m_LowIndentsLevel=0;
		//................................................
		public enum EFaxDirection
		{
			Transmit=1,Receive=2
		}
		/// <summary>
		/// Stays empty until Start sets it; Faxing_Paint draws the header only when it is not
		/// empty.
		/// </summary>
		private String m_TextDirection="";
		//................................................
		public Faxing()
		{
			InitializeComponent();

			// With Opaque and AllPaintingInWmPaint the background is not erased for the control,
			// so Faxing_Paint fills the clip rectangle itself; double buffering prevents flicker
			// on the once-a-second repaints.
			this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw | ControlStyles.Opaque,true);

			// Must run after InitializeComponent, which creates btnCancel; it replaces the
			// designer placeholder text with the localized caption.
			SetLanguage();
			//............................................
			this.btnCancel.ResourceImagePlace=lanvariaButtonImage.EImagePlace.Left ;
			this.btnCancel.ResourceImage="ICON_phone_stop";
			//............................................
			this.BackColor=Color.FromArgb(240,246,232);
			this.btnCancel.BackColor=ClientColors.c_PhoneBtnCmd1;
			this.btnCancel.BackColor2=ClientColors.c_PhoneBtnCmd2;
			this.btnCancel.BackColor3=ClientColors.c_PhoneBtnCmd3;
			this.btnCancel.BorderColor=ClientColors.c_PhoneBtnCmdBorder;
			this.btnCancel.ForeColor=ClientColors.c_PhoneBtnCmdFore;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
          this.btnCancel = new lanvariaButtonImage();
          this.SuspendLayout();
          // 
          // btnCancel
          // 
          this.btnCancel.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(240)))), ((int)(((byte)(220)))));
          this.btnCancel.BackColor3 = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(220)))), ((int)(((byte)(200)))));
          this.btnCancel.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(152)))), ((int)(((byte)(192)))), ((int)(((byte)(109)))));
          this.btnCancel.ColorGroup = EColorGroup.Blue;
          this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.None;
          this.btnCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
          this.btnCancel.Image = null;
          this.btnCancel.Location = new System.Drawing.Point(296, 6);
          this.btnCancel.Name = "btnCancel";
          this.btnCancel.ResourceImage = "";
          this.btnCancel.ResourceImageHeight = 0;
          this.btnCancel.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
          this.btnCancel.ResourceImageWidth = 0;
          this.btnCancel.Size = new System.Drawing.Size(84, 24);
          this.btnCancel.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
          this.btnCancel.TabIndex = 33;
          this.btnCancel.Text = "#Отменить";
          this.btnCancel.UseColorGroup = false;
          this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
          // 
          // Faxing
          // 
          this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(246)))), ((int)(((byte)(232)))));
          this.Controls.Add(this.btnCancel);
          this.Name = "Faxing";
          this.Size = new System.Drawing.Size(392, 36);
          this.SizeChanged += new System.EventHandler(this.Faxing_SizeChanged);
          this.Paint += new System.Windows.Forms.PaintEventHandler(this.Faxing_Paint);
          this.ResumeLayout(false);

		}
		#endregion
		//............................................
		private void SetLanguage()
		{
			this.btnCancel.Text=lanvaria.Objects.Lang.Get(m_LangPref+"btncancel","Отменить");
		}
		/// <summary>
		/// Passing Color.Empty for any argument leaves that colour unchanged; bcb1, bcb2 and bcb3
		/// map to the button's three background colours.
		/// </summary>
		public void SetColors(Color back,Color bcborder
			,Color bcfore,Color bcb1,Color bcb2
			,Color bcb3)
		{
			if(back!=Color.Empty)
				this.BackColor=back;
			if(bcb1!=Color.Empty)
				this.btnCancel.BackColor=bcb1;
			if(bcb2!=Color.Empty)
				this.btnCancel.BackColor2=bcb2;
			if(bcb3!=Color.Empty)
				this.btnCancel.BackColor3=bcb3;
			if(bcborder!=Color.Empty)
				this.btnCancel.BorderColor=bcborder;
			if(bcfore!=Color.Empty)
				this.btnCancel.ForeColor=bcfore;
		}
		//............................................
		public lanvaria.Objects.CAbonentInfo Caller
		{
			get
			{
				return this.m_Caller;
			}
			set
			{
				this.m_Caller=value;
			}
		}
		public int BtnLeftOffset
		{
			get
			{
				return this.m_BtnLeftOffset;
			}
			set
			{
				this.m_BtnLeftOffset=value;
				this.ResizeControls ();
			}
		}
		//............................................
		public void Start(EFaxDirection dir)
		{
			// Back-dates the start by 200 ms, so every elapsed reading is 200 ms ahead of the real
			// time.
			this.m_StartTick=(uint)Environment .TickCount -200;
			// Any other value leaves the previous header text in place.
			switch (dir)
			{
				case EFaxDirection .Receive:
					this.m_TextDirection=lanvaria.Objects.Lang.Get(m_LangPref+"headerreceive","Прием факса:") ;
					break;
				case EFaxDirection .Transmit:
					this.m_TextDirection=lanvaria.Objects.Lang.Get(m_LangPref+"headersend","Отправка факса:") ;
					break;
			}
			this.Refresh ();
		}//Start+++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
		public void SetFocus()
		{
			this.btnCancel.Focus ();
			this.ActiveControl=this.btnCancel;
		}
		//............................................
		public void SecondTick()
		{
			// Application.MessageLoop is true when the calling thread runs a message loop, so it
			// may repaint directly. Otherwise Refresh is posted through the parent's BeginInvoke,
			// and the tick is dropped if that handle is not yet created.
			if (Application .MessageLoop)
			{
				this.Refresh ();
			}
			else
			{
				if (ClientStatic .GetParentCtrl (this).IsHandleCreated)
					ClientStatic .GetParentCtrl (this).BeginInvoke(new MethodInvoker (this.Refresh));
			}
		}//SecondTick++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++
		//............................................
		public event MethodInvoker OnButtonClicked;
		private void Faxing_SizeChanged(object sender, System.EventArgs e)
		{
			this.ResizeControls ();
		}
		private void ResizeControls()
		{
			int lbtnleft=PhoneVisualControl .OffsetBtnLeft;
			//Размер отступа между кнопками
			int lbtnoffset=8;
			int lbtnoffset2=12;
			int lbtnright=PhoneVisualControl .RightMargin ;
			// The level is recomputed from scratch, and the 2 check comes first, so a width below
			// WidthToLowIndents2 never gets level 1.
			m_LowIndentsLevel=0;
			if (this.Width<PhoneVisualControl .WidthToLowIndents2)
			{
				this.m_LowIndentsLevel=2;
			}
			else if (this.Width<PhoneVisualControl .WidthToLowIndents1)
			{
				this.m_LowIndentsLevel=1;
			}
			if (this.m_LowIndentsLevel>0)
			{
				//меняем размер отступов
				lbtnoffset=4;
				lbtnoffset2=8;
			}
			if (this.m_LowIndentsLevel==2)
			{
				lbtnleft=8;
			}
			//..........

			int lbtnwidthall=this.Width-lbtnleft-lbtnright;
			//без пробелов между кнопками
			int lbtnwidthall2=lbtnwidthall-lbtnoffset2-lbtnoffset*2;
			//Длина кнопки команды
			int lbtnwidthmenu=lbtnwidthall2*PhoneVisualControl.BtnCmdSizeCoef/(PhoneVisualControl.BtnCmdSizeCoef+PhoneVisualControl.BtnDigitSizeCoef *3);
			//Длина цифровой кнопки
			int lbtnwidth2=(lbtnwidthall2-lbtnwidthmenu)/3;
			//Длина кнопки команды
			lbtnwidthmenu=lbtnwidthall2-lbtnwidth2*3;

			this.m_MiddleX=this.Width-lbtnright-lbtnwidthmenu;
			this.SuspendLayout ();

			this.btnCancel.Width=lbtnwidthmenu;
			this.btnCancel.Left=this.Width-lbtnright-lbtnwidthmenu;
			this.btnCancel.Top=PhoneVisualControl .TopButtonMargin ;
			this.ResumeLayout ();
		}//ResizeControls-----------------------------------------------------

		//............................................
		private void Faxing_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				Brush lBackBrush=new SolidBrush (this.BackColor);
				e.Graphics.FillRectangle(lBackBrush,e.ClipRectangle );
				lBackBrush.Dispose ();

				e.Graphics.TextRenderingHint =System.Drawing.Text.TextRenderingHint.ClearTypeGridFit; 
				e.Graphics.SmoothingMode = System .Drawing .Drawing2D.SmoothingMode.AntiAlias;

				int lleftpos=PhoneVisualControl.LeftMargin;
				int ltoppos=PhoneVisualControl.TopMargin;

				// Unsigned subtraction keeps the elapsed time right across TickCount wraparound.
				// For example, 125,000 ms gives 125 s, 2 min and 5 s, shown as "02:05"; the "00"
				// format widens past 99 minutes.
				uint ltimems=((uint)Environment .TickCount -m_StartTick);
				ltimems=ltimems/1000;
				uint ltimem=ltimems/60;
				uint ltimes=ltimems%60;

				String lcallingtime=ltimem .ToString("00")+":"+ltimes .ToString("00");
				int lleftpostext=lleftpos;
				int ltoppostext=ltoppos;
				int lwidthtext=this.m_MiddleX-8-lleftpostext;
				//............................................
				if(this.m_TextDirection!="")
				{
					int lsizeheadertext=PhoneVisualControl.SizeHeader;
					Font lheadfont=CGraphic.GetFontInPixel(lsizeheadertext);

					Rectangle lrectname=new Rectangle(lleftpostext,ltoppostext,lwidthtext,lsizeheadertext+2);
					e.Graphics.DrawString(this.m_TextDirection,lheadfont,Brushes.Gray,lrectname,ClientStatic.SF_NearNear_dots);
					// Moves the timer line below the header; without a header the timer is drawn
					// at the top margin.
					ltoppostext=ltoppostext+lsizeheadertext+PhoneVisualControl.OffsetHeaderAbonent;
					lheadfont.Dispose();
				}
				//............................................
				if(lcallingtime!="")
				{
					int lsizeabonenttext=PhoneVisualControl.SizeAbonent;
					//Title Text
					Font lTextFont=CGraphic.GetFontInPixel(lsizeabonenttext);
					Brush lForeBrush=new SolidBrush (Color.FromArgb (140,175,99));
					Rectangle lrectphone=new Rectangle(lleftpostext,ltoppostext,lwidthtext,lsizeabonenttext+2);
					e.Graphics.DrawString (lcallingtime,lTextFont,lForeBrush,lrectphone,ClientStatic.SF_NearNear);
					ltoppostext=ltoppostext+lsizeabonenttext+4;
					lTextFont.Dispose ();lForeBrush.Dispose ();

				}
			}
			catch (Exception lexc)
			{
				ClientStatic .Log (lexc );
				return;
			}
		}
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// With no subscribers, a click does nothing.
			if(this.OnButtonClicked!=null)
				this.OnButtonClicked();
		}

	}
}
