/*
 * Incoming-call panel with Answer and Decline buttons. Above the buttons it paints the caller
 * details, stacked upward: task text, or the name with the number above it, and then a grey header
 * on top. ResizeButtons positions the buttons from the control width, and hides Answer unless a
 * headset is set or the line type is SIPPhone. A button click raises OnButtonClicked and disables
 * both buttons until Prepare enables them again. SetupProperties and LightenBtn may be called from
 * threads without a message loop. In that case they marshal the work to the parent control through
 * BeginInvoke.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Text;

using lanvaria.Objects;

namespace galriTra.Controls.PhoneSubcontrols
{
	public class Ringing : UserControl
	{
		private lanvariaButtonImage btnDecline;
		private lanvariaButtonImage btnAnswer;

		public enum ECmdButtons
		{
			Answer=1,
			Decline=2,
		}

		private System.ComponentModel.Container components = null;

		lanvaria.Objects.CRingCallerInfo m_Caller=null;		
        /// <summary>
        /// Set only through SetupProperties. m_IsHeadset decides whether ResizeButtons shows the
        /// Answer button.
        /// </summary>
        private bool m_IsHeadset=false;
        private bool m_IsLocalDevice=false;
		private bool m_IsHoldState=false;

		#region Обработчик нажатия кнопки
		/// <summary>
		/// Created on first use by SetLightenButton. m_LightBtn holds the button currently shown
		/// pressed by a highlight.
		/// </summary>
		private System.Windows.Forms.Timer KeyLightenTimer;
		private lanvariaButton m_LightBtn=null;

		/// <summary>
		/// Raised with the clicked ECmdButtons value before both buttons are disabled.
		/// </summary>
		public event RingingButtonPressedInvoker OnButtonClicked;
		#endregion

		#region Языковые константы
		string m_LangPref="cli.modules.phone.ringing.";
		/// <summary>
		/// Filled by SetLanguage. The Caller setter and the paint header read these texts, so
		/// SetLanguage must run before a caller is assigned.
		/// </summary>
		string m_TxtEnterConference="";
		string m_TxtAnswerCall="";
		string m_TxtConfInvite="";
		string m_TxtIncomingCall="";
		#endregion

		public Ringing()
		{
			InitializeComponent();						
			
			// Opaque and AllPaintingInWmPaint stop the system from erasing the background, so
			// Ringing_Paint fills it itself. ResizeRedraw repaints the whole panel so the text
			// stacked above the buttons follows size changes.
			this.SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,true);
			
			SetLanguage();

			// Icons are placed at the right of each button. The ClientColors values that follow
			// override the colours set in InitializeComponent.
			btnAnswer.ResourceImagePlace=lanvariaButtonImage.EImagePlace.Right;
			btnAnswer.ResourceImage="ICON_phone_call";
			btnDecline.ResourceImagePlace=lanvariaButtonImage.EImagePlace.Right;
			btnDecline.ResourceImage="ICON_phone_hangup";

				btnAnswer.BorderColor=galriTra.ClientColors.c_PhoneBtnCmdBorder;
				btnAnswer.BackColor=galriTra.ClientColors.c_PhoneBtnCmd1;
				btnAnswer.BackColor2=galriTra.ClientColors.c_PhoneBtnCmd2;
				btnAnswer.BackColor3=galriTra.ClientColors.c_PhoneBtnCmd3;
				btnAnswer.ForeColor=galriTra.ClientColors.c_PhoneBtnCmdFore;

				btnDecline.BorderColor=galriTra.ClientColors.c_PhoneBtnCmdBorder;
				btnDecline.BackColor=galriTra.ClientColors.c_PhoneBtnCmd1;
				btnDecline.BackColor2=galriTra.ClientColors.c_PhoneBtnCmd2;
				btnDecline.BackColor3=galriTra.ClientColors.c_PhoneBtnCmd3;
				btnDecline.ForeColor=galriTra.ClientColors.c_PhoneBtnCmdFore;			
		}
		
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
		void InitializeComponent()
		{
			this.btnDecline = new lanvariaButtonImage();
			this.btnAnswer = new lanvariaButtonImage();
			this.SuspendLayout();
			// 
			// btnDecline
			// 
				this.btnDecline.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
				this.btnDecline.BackColor3 = System.Drawing.Color.FromArgb(230, 220, 200);
				this.btnDecline.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
				this.btnDecline.ColorGroup = EColorGroup.Group1;
				this.btnDecline.DialogResult = System.Windows.Forms.DialogResult.None;
				this.btnDecline.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
				this.btnDecline.Image = null;
				this.btnDecline.Location = new System.Drawing.Point(120, 104);
				this.btnDecline.Name = "btnDecline";
				this.btnDecline.ResourceImage = "";
				this.btnDecline.ResourceImageHeight = 0;
				this.btnDecline.ResourceImageWidth = 0;
				this.btnDecline.Size = new System.Drawing.Size(78, 24);
				this.btnDecline.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
				this.btnDecline.TabIndex = 3;
				this.btnDecline.Text = "#Отклонить";
				this.btnDecline.UseColorGroup = false;
				this.btnDecline.Click += new System.EventHandler(this.btnDecline_Click);
			// 
			// btnAnswer
			// 
			this.btnAnswer.BackColor2 = System.Drawing.Color.FromArgb(250, 240, 220);
			this.btnAnswer.BackColor3 = System.Drawing.Color.FromArgb(230, 220, 200);
			this.btnAnswer.BorderColor = System.Drawing.Color.FromArgb(152, 192, 109);
			this.btnAnswer.ColorGroup = EColorGroup.Group1;
			this.btnAnswer.DialogResult = System.Windows.Forms.DialogResult.None;
			this.btnAnswer.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
			this.btnAnswer.Image = null;
			this.btnAnswer.Location = new System.Drawing.Point(32, 104);
			this.btnAnswer.Name = "btnAnswer";
			this.btnAnswer.ResourceImage = "";
			this.btnAnswer.ResourceImageHeight = 0;
			this.btnAnswer.ResourceImageWidth = 0;
			this.btnAnswer.Size = new System.Drawing.Size(78, 24);
			this.btnAnswer.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnAnswer.TabIndex = 2;
			this.btnAnswer.Text = "#Ответить";
			this.btnAnswer.UseColorGroup = false;
			this.btnAnswer.Click += new System.EventHandler(this.btnAnswer_Click);
			// 
			// Ringing
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.btnDecline);
			this.Controls.Add(this.btnAnswer);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((System.Byte)(204)));
			this.Name = "Ringing";
			this.Size = new System.Drawing.Size(232, 136);
			this.SizeChanged += new System.EventHandler(this.Ringing_SizeChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.Ringing_Paint);
			this.ResumeLayout(false);

		}
		#endregion

		#region Методы для смены параметров компонента		
		void SetLanguage()
		{	
			// Each text is looked up with a key built from m_LangPref plus a Russian fallback. The
			// Answer button starts with the answer text, and the Caller setter swaps it for the
			// conference text when needed.
			btnDecline.Text=Lang.Get(m_LangPref+"btndecline","Отклонить");
			btnAnswer.Text=Lang.Get(m_LangPref+"btnanswercall","Ответить");
			m_TxtAnswerCall=Lang.Get(m_LangPref+"btnanswercall","Ответить");
			m_TxtEnterConference=Lang.Get(m_LangPref+"btnenterconference","Войти");			
			m_TxtConfInvite=Lang.Get(m_LangPref+"headerconference","Приглашение в конференцию");
			m_TxtIncomingCall=Lang.Get(m_LangPref+"headerincomingcall","Входящий вызов");
		}

		/// <summary>
		/// Each argument equal to Color.Empty leaves that colour unchanged. Button colours apply to
		/// both buttons together.
		/// </summary>
		public void SetColors(Color back, Color bcborder, Color bcfore, Color bcb1, Color bcb2, Color bcb3)
		{
			if(back!=Color.Empty)
			{
				this.BackColor=back;
			}

			if(bcb1!=Color.Empty)
			{
				btnAnswer.BackColor=btnDecline.BackColor=bcb1;
			}

			if(bcb2!=Color.Empty)
			{
				btnAnswer.BackColor2=btnDecline.BackColor2=bcb2;
			}

			if(bcb3!=Color.Empty)
			{
				btnAnswer.BackColor3=btnDecline.BackColor3=bcb3;
			}

			if(bcborder!=Color.Empty)
			{
				btnAnswer.BorderColor=btnDecline.BorderColor=bcborder;
			}

			if(bcfore!=Color.Empty)
			{
				btnAnswer.ForeColor=btnDecline.ForeColor=bcfore;
			}		
		}
		#endregion
			
		#region Методы для вызова контролом его функций

		/// <summary>
		/// Функции, запускаемые после установки всех параметов
		/// </summary>
		public void Prepare()
		{
			// Re-enables the buttons that a previous click disabled.
			EnableButtons();
		}

		public lanvaria.Objects.CRingCallerInfo Caller
		{
			get { return m_Caller; }
			set
			{
				// A null caller is stored without touching the button text, and Ringing_Paint then
				// draws no caller details.
				m_Caller=value;
				if(m_Caller==null) return;

				if(m_Caller.isconference)
				{					
					btnAnswer.Text=m_TxtEnterConference;
				}
				else
				{					
					btnAnswer.Text=m_TxtAnswerCall;
				}
			}
        }

        public bool IsHeadset
        {
            get { return m_IsHeadset; }
        }

        public bool IsLocalDevice
        {
            get { return m_IsLocalDevice; }
        }        

        public void SetupProperties(bool isheadset, bool islocaldevice, bool isholdstate)
        {
            // Records the device flags. m_IsHeadset feeds the Answer visibility in ResizeButtons.
            m_IsHeadset=isheadset;
            m_IsLocalDevice=islocaldevice;
			m_IsHoldState=isholdstate;

			//Вызвать перераспределение контролов            
			if(System.Windows.Forms.Application.MessageLoop)
			{
				// On a thread with a running message loop, the layout runs directly. Otherwise it
				// is posted to the parent control once that control has a handle, and it is
				// skipped if there is no handle.
				ResizeButtons();
			}
			else if(ClientStatic.GetParentCtrl(this).IsHandleCreated)
			{
				ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvoker(ResizeButtons));
			}
		}
		    
		public string GetCallerHeaderInfo(CRingCallerInfo caller)
		{
			// Picks the header from m_Caller.isconference: the incoming-call text for ordinary
			// calls, the conference-invite text otherwise.
			if(!m_Caller.isconference)
			{
				return m_TxtIncomingCall;
			}
			else
			{
				return m_TxtConfInvite;
			}
		}

		private void DisableButtons()
		{
			btnAnswer.Enabled=false;
			btnDecline.Enabled=false;
			
			// Repaints at once so the disabled look shows straight after a click.
			btnAnswer.Refresh();
			btnDecline.Refresh();			
		}

		private void EnableButtons()
		{			
			btnAnswer.Enabled=true;
			btnDecline.Enabled=true;			
		}		
		#endregion
		#region Методы, для обработки событий

		private void Ringing_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// Needed because the Opaque style suppresses background erasing. Without it, old
				// pixels would remain.
				Brush bkbrush=new SolidBrush(this.BackColor);
				e.Graphics.FillRectangle(bkbrush,e.ClipRectangle);
				bkbrush.Dispose();

				//TRP сглаживания
				e.Graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

				//Рисовать информацию о вызывающем
				if(m_Caller==null) return;
				
				//Ввыесли текст заголовка
				string calling_header=GetCallerHeaderInfo(m_Caller);

				//Вычислить размер отрисовки								
				int top=btnAnswer.Top-20;

				// Every text block is laid out bottom-up from top, which starts 20 px above
				// btnAnswer. A block of font size s occupies y = top−s with height s+5, and then
				// top drops by s+4 (s+8 after the number and after the header).
				int SIDE_OFFSET=5;

				//Если это задача, то рисовать только информацию по задаче
				if(m_Caller.istask)
				{
					if(m_Caller.callerinfo!="")
					{
						int callinfo_font_size=PhoneVisualControl.SizeCallingInfo;
						Font callinfo_font=CGraphic.GetFontInPixel(callinfo_font_size);

						//Предположим, что однострочными наименованиями никогда не обойдемся - вычислим нужный размер
						SizeF callinfo_oldsize=e.Graphics.MeasureString(m_Caller.callerinfo,callinfo_font,this.Width-16,ClientStatic.SF_CenterCenter);
						// The text is measured at the control width minus 16. If the wrapped
						// height exceeds a single line (size+2), the whole wrapped block is drawn
						// centred above top. Otherwise a one-line rectangle is used.
						if(callinfo_oldsize.Height>callinfo_font_size+2)
						{
							Rectangle cr=new Rectangle(8,top-(int)callinfo_oldsize.Height-1,this.Width-16,(int)callinfo_oldsize.Height+1);
							e.Graphics.DrawString(m_Caller.callerinfo,callinfo_font,Brushes.Black,cr,ClientStatic.SF_CenterCenter);
							top-=cr.Height+4;
						}
						else
						{
							Rectangle cr=new Rectangle(8,top-callinfo_font_size,this.Width-16,callinfo_font_size+SIDE_OFFSET);
							e.Graphics.DrawString(m_Caller.callerinfo,callinfo_font,Brushes.Black,cr,ClientStatic.SF_CenterNear_dots);
							top-=callinfo_font_size+4;
						}

						callinfo_font.Dispose();
					}
				}
				else
				{
					//Имя пользователя нарисовать
					if(m_Caller.callername!="" && m_Caller.callername!=m_Caller.callerid)
					{
						int callername_font_size=PhoneVisualControl.SizeCallingInfo;
						Font callername_font=CGraphic.GetFontInPixel(callername_font_size);
						Rectangle cr=new Rectangle(8,top-callername_font_size,this.Width-16,callername_font_size+SIDE_OFFSET);

						e.Graphics.DrawString(m_Caller.callername,callername_font,Brushes.Black,cr,ClientStatic.SF_CenterNear_dots);
						top-=callername_font_size+4;

						callername_font.Dispose();
					}

					//Номер пользователя
					if(m_Caller.callerid!="")
					{						
                        int callerid_font_size= PhoneVisualControl.SizeCallingNumber;
                        // The number is drawn in bold at the separate number size, above the name.
                        Font callerid_font=CGraphic.GetFontInPixel(callerid_font_size,System.Drawing.FontStyle.Bold);
						Rectangle cr=new Rectangle(8,top-callerid_font_size,this.Width-16,callerid_font_size+SIDE_OFFSET);

						e.Graphics.DrawString(m_Caller.callerid,callerid_font,Brushes.Black,cr,ClientStatic.SF_CenterNear_dots);
						top-=callerid_font_size+8;

						callerid_font.Dispose();
					}
				}		

				//Нарисовать заголовок (входящий, конференция и проч.)
				if(calling_header!="")
				{
					// The grey header is drawn last, so it sits topmost, above the caller details.
					int header_font_size=PhoneVisualControl.SizeCallingInfo;
					Font header_font=CGraphic.GetFontInPixel(header_font_size);
					Rectangle cr=new Rectangle(8,top-header_font_size,this.Width-16,header_font_size+SIDE_OFFSET);					
					e.Graphics.DrawString
						(
							calling_header,
							header_font,
							Brushes.Gray,
							cr,
							ClientStatic.SF_CenterNear_dots
						);			
					top-=header_font_size+8;
					header_font.Dispose();
				}				
			}
			catch(Exception exc)
			{
				// Paint errors are logged, and the rest of the drawing is skipped.
				ClientStatic.Log(exc);
			}
		}

		private void Ringing_SizeChanged(object sender, System.EventArgs e)
		{
			ResizeButtons();
		}

		private void ResizeButtons()
		{	
			this.SuspendLayout();
			
			int btn_space=12;
			int btn_defsize=88;

			// Answer shows only with a headset, except that a SIPPhone line type forces it
			// visible.
			bool showcmde=m_IsHeadset;
			//Для линии ForStaff всегда показывать кнопку ответа
			if(ClientStatic.LocalLineType==lanvaria.Objects.Enums.ELineType.SIPPhone) showcmde=true;
			
			if(showcmde)
			{
				btnAnswer.Visible=true;

				// Example for two buttons at the default width 88: at width 232 they need
				// 8+176+12+8 = 204, which fits. Answer sits at (232−188)/2 = 22 and Decline at
				// 122. At width 180 the buttons shrink to (180−24)/2 = 78, with Answer at 8 and
				// Decline at 94.
				if(this.Width>8+btn_defsize*2+btn_space+8)
				{
					// Ширина кнопок
					btnAnswer.Width=btn_defsize;
					btnDecline.Width=btn_defsize;

					// Координаты кнопок
					btnAnswer.Left=(this.Width-(btn_defsize*2+btn_space))/2;
					btnDecline.Left=btnAnswer.Right+btn_space;

				}                
				else
				{									
					// Пересчитать ширину кнопок
					btnAnswer.Width=btnDecline.Width=(this.Width-8-16)/2;	

					btnAnswer.Left=8;
					btnDecline.Left=btnAnswer.Right+8;
				}
			}
			else
			{
				btnAnswer.Visible=false;
				// A single Decline button is centred at width 88 when the control is wider than
				// 104. Otherwise it fills the width minus 8 px on each side.
				if(this.Width>8+btn_defsize+8)
				{
					// Координаты кнопок
					btnDecline.Width=btn_defsize;
					btnDecline.Left=(this.Width-btn_defsize)/2;
				}                
				else
				{					
					btnDecline.Width=(this.Width-16);
					btnDecline.Left=8;
				}
			}

			this.ResumeLayout();
		}

		/// <summary>
		/// The event fires first, then both buttons are disabled until Prepare runs.
		/// </summary>
		private void btnAnswer_Click(object sender, System.EventArgs e)
		{
			//Пойман вызов ответа
			if(OnButtonClicked!=null)
			{
				OnButtonClicked(Ringing.ECmdButtons.Answer);
			}
			DisableButtons();
		}

		private void btnDecline_Click(object sender, System.EventArgs e)
		{
			if(OnButtonClicked!=null)
			{
				OnButtonClicked(Ringing.ECmdButtons.Decline);
			}
			DisableButtons();
		}
		#endregion
		#region Подсветка кнопок приняьием по шине

		/// <param name="command">Команда, призводящая подсветку</param>
		public void LightenBtn(string command)
		{			
			// Uses the same threading choice as SetupProperties: a direct call on a message-loop
			// thread, otherwise BeginInvoke on the parent, and nothing if the parent has no
			// handle.
			if(System.Windows.Forms.Application.MessageLoop)
			{
				LightenBtn_thread(command);
			}
			else if(ClientStatic.GetParentCtrl(this).IsHandleCreated)
			{
				ClientStatic.GetParentCtrl(this).BeginInvoke(new Action<string>(LightenBtn_thread),new object[]{command});
			}
		}

		private void LightenBtn_thread(string command)
		{
			lanvariaButton btn=null;

			switch(command)
			{
				// Hook, flash and call commands are recognised but light nothing. Unknown commands
				// also leave btn null.
				case "hookdown":
				case "hookup":
				case "flash":
				case "call": break;

				case "decline": btn=btnDecline; break;
				case "answer": btn=btnAnswer; break;
			}

			// A hidden button, for example Answer without a headset, is never highlighted.
			if(btn!=null && btn.Visible) SetLightenButton(btn);
		}

		private void SetLightenButton(lanvariaButton btn)
		{
			//Выключить ранее назначенную кнопку
			if(KeyLightenTimer!=null && KeyLightenTimer.Enabled)
			{
				// Ends any highlight in progress, so only one button shows pressed. Example:
				// "answer" followed by "decline" 100 ms later unpresses Answer, presses Decline
				// and restarts the 200 ms timer.
				KeyLightenTimer.Stop();
				if(m_LightBtn!=null) m_LightBtn.ShowPressed(false);
			}

			m_LightBtn=btn;
			if(m_LightBtn==null) return;

			//Создать таймер, если нет
			if(KeyLightenTimer==null)
			{
				KeyLightenTimer=new Timer();
				KeyLightenTimer.Tick+=new EventHandler(KeyLightenTimer_Tick);
				// The interval is 200 ms. The Tick handler stops the timer, making each highlight
				// a single pulse.
				KeyLightenTimer.Interval=200;				
			}

			//Включить подсветку кнопки
			btn.ShowPressed(true);
			KeyLightenTimer.Start();
		}

		private void KeyLightenTimer_Tick(object sender, EventArgs e)
		{
			(sender as Timer).Stop();
			if(m_LightBtn!=null) m_LightBtn.ShowPressed(false);
			m_LightBtn=null;
		}

		#endregion		
	}
}
