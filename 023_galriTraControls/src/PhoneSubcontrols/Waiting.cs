/*
 * Shows the "waiting for a connection" state of a call: the left column holds a header and the
 * caller's text, and the right column holds a header and the elapsed waiting time as mm:ss above a
 * single command button. ResizeControls sizes and places the buttons and sets m_MiddleX, the x at
 * which Waiting_Paint splits the two columns. StartTime sets the reference tick, and each
 * SecondTick repaints so the timer advances. VisualMode decides which of the two stacked buttons
 * is visible, and a click raises OnButtonClicked with its ECmdButtons value. SecondTick and
 * LightenBtn run directly on a thread with a message loop and otherwise are queued through the
 * parent control's BeginInvoke.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using lanvaria;
using lanvaria.Objects;
using galriTra;


namespace galriTra.Controls.PhoneSubcontrols
{
	/// <summary>
	/// Ожидание ответа/инициации разговора
	/// </summary>
	public class Waiting : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Команды, на которые реагирует компонент
		/// </summary>
		public enum ECmdButtons
		{
            /// <summary>
            /// Нажатие кнопки трубки (сброс разговора)
            /// </summary>
            Hookdown = 1,
			/// <summary>
			/// Нажатие кнопки сброса
			/// </summary>
			Stop = 2
		}

        /// <summary>
        /// Режимы работы визуального представления
        /// </summary>
        public enum EVisualMode
        {
            /// <summary>
            /// Обычное
            /// </summary>
            Simple = 1,
            /// <summary>
            /// Мигание с хендсетом и красной трубкой (приход обратного вызова)
            /// </summary>
            Flashing = 2
        }


        /// <summary>
        /// Both buttons get the same size and position in ResizeControls, so they share one slot
        /// and UpdateView keeps only one of them visible.
        /// </summary>
        private lanvariaButtonImage btnHookdown;
        private lanvariaButtonImage btnStop;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Время начала отсчета времени ожидания
		/// </summary>
		private uint m_StartTick;
		/// <summary>
		/// Вызывающий
		/// </summary>
		private lanvaria.Objects.CAbonentInfo m_Caller;
		/// <summary>
		/// Уровень сжатости отступов
		/// </summary>
		private int m_LowIndentsLevel;
        /// <summary>
        /// Событие нажания кнопки
        /// </summary>
		public event WaitingButtonPressedInvoker OnButtonClicked;

		/// <summary>
		/// The button LightenBtn currently shows as pressed; KeyLightenTimer_Tick releases it and
		/// resets this to null.
		/// </summary>
		private lanvariaButton m_LightBtn = null;
		private Timer KeyLightenTimer;

        /// <summary>
        /// Prefix for the Lang.Get keys in SetLanguage; the three header strings start empty and
        /// are filled there.
        /// </summary>
        private string m_LangPref = "cli.modules.phone.waiting.";
		private string m_TxtHeaderAbonent = "";
		private string m_TxtHeaderTime = "";
		private string m_TxtNA = "";

        private int m_BtnLeftOffset = 48;
        private EVisualMode m_VisualMode = EVisualMode.Simple;


        // rect для области абонента в которую поставили фокус (текст - полный номер), чтоб можно было увеличить
        Rectangle m_AbonentRect = new Rectangle(0, 0, 0, 0);
        /// <summary>
        /// Recomputed on every paint; Waiting_MouseDown shows whatever text was painted last.
        /// </summary>
        string m_AbonentText = "";


        /// <summary>
        /// Left edge of the command button and start of the right column; it stays 0 until
        /// ResizeControls first runs.
        /// </summary>
        private int m_MiddleX;

		/// <summary>
		/// Opaque means the base class paints no background, so Waiting_Paint fills the clip
		/// rectangle itself.
		/// </summary>
		public Waiting()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// Для подавление мигания параноидального формы
			this.SetStyle( 
				ControlStyles.Opaque | 
				ControlStyles.ResizeRedraw |
				ControlStyles.AllPaintingInWmPaint |
				ControlStyles.DoubleBuffer, true );

            // Replaces the designer's "#Завершить" placeholder texts and loads the header strings
            // before any paint.
            SetLanguage();

			//Все кнопки
			btnHookdown.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
			// The designer sets ResourceImage to an empty string; the icons are assigned only
			// here.
			btnHookdown.ResourceImage = "ICON_phone_hangup";
            btnStop.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
            btnStop.ResourceImage = "ICON_phone_stop";
			
			// Цвета кнопок
			btnHookdown.BackColor = ClientColors.c_PhoneBtnCmd1;
			// These ClientColors values override the designer colours; SetColors can replace them
			// again later.
			btnHookdown.BackColor2 = ClientColors.c_PhoneBtnCmd2;
			btnHookdown.BackColor3 = ClientColors.c_PhoneBtnCmd3;
			btnHookdown.BorderColor = ClientColors.c_PhoneBtnCmdBorder;
			btnHookdown.ForeColor = ClientColors.c_PhoneBtnCmdFore;

            btnStop.BackColor = ClientColors.c_PhoneBtnCmd1;
            btnStop.BackColor2 = ClientColors.c_PhoneBtnCmd2;
            btnStop.BackColor3 = ClientColors.c_PhoneBtnCmd3;
            btnStop.BorderColor = ClientColors.c_PhoneBtnCmdBorder;
            btnStop.ForeColor = ClientColors.c_PhoneBtnCmdFore;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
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
            this.btnHookdown = new lanvariaButtonImage();
            this.btnStop = new lanvariaButtonImage();
            this.SuspendLayout();
            // 
            // btnHookdown
            // 
            this.btnHookdown.BackColor2 = System.Drawing.Color.FromArgb(((int) (((byte) (250)))), ((int) (((byte) (240)))), ((int) (((byte) (220)))));
            this.btnHookdown.BackColor3 = System.Drawing.Color.FromArgb(((int) (((byte) (230)))), ((int) (((byte) (220)))), ((int) (((byte) (200)))));
            this.btnHookdown.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            this.btnHookdown.ColorGroup = EColorGroup.Red;
            this.btnHookdown.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnHookdown.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnHookdown.Image = null;
            this.btnHookdown.Location = new System.Drawing.Point(228, 36);
            this.btnHookdown.Name = "btnHookdown";
            this.btnHookdown.ResourceImage = "";
            this.btnHookdown.ResourceImageHeight = 0;
            this.btnHookdown.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
            this.btnHookdown.ResourceImageWidth = 0;
            this.btnHookdown.Size = new System.Drawing.Size(84, 24);
            this.btnHookdown.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnHookdown.TabIndex = 32;
            this.btnHookdown.Text = "#Завершить";
            this.btnHookdown.UseColorGroup = false;
            this.btnHookdown.Click += new System.EventHandler(this.btnHookdown_Click);
            // 
            // btnStop
            // 
            this.btnStop.BackColor = System.Drawing.Color.FromArgb(((int) (((byte) (250)))), ((int) (((byte) (246)))), ((int) (((byte) (231)))));
            this.btnStop.BackColor2 = System.Drawing.Color.FromArgb(((int) (((byte) (250)))), ((int) (((byte) (240)))), ((int) (((byte) (220)))));
            this.btnStop.BackColor3 = System.Drawing.Color.FromArgb(((int) (((byte) (230)))), ((int) (((byte) (220)))), ((int) (((byte) (200)))));
            this.btnStop.BorderColor = System.Drawing.Color.FromArgb(((int) (((byte) (152)))), ((int) (((byte) (192)))), ((int) (((byte) (109)))));
            this.btnStop.ColorGroup = EColorGroup.Red;
            this.btnStop.DialogResult = System.Windows.Forms.DialogResult.None;
            this.btnStop.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.btnStop.Image = null;
            this.btnStop.Location = new System.Drawing.Point(136, 36);
            this.btnStop.Name = "btnStop";
            this.btnStop.ResourceImage = "";
            this.btnStop.ResourceImageHeight = 0;
            this.btnStop.ResourceImagePlace = lanvariaButtonImage.EImagePlace.Left;
            this.btnStop.ResourceImageWidth = 0;
            this.btnStop.Size = new System.Drawing.Size(84, 24);
            this.btnStop.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            this.btnStop.TabIndex = 32;
            this.btnStop.Text = "#Завершить";
            this.btnStop.UseColorGroup = false;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // Waiting
            // 
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.btnHookdown);
            this.Controls.Add(this.btnStop);
            this.Name = "Waiting";
            this.Size = new System.Drawing.Size(320, 64);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Waiting_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Waiting_MouseMove);
            this.SizeChanged += new System.EventHandler(this.Waiting_SizeChanged);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Waiting_Paint);
            this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// btnStop reads the key "btnflashback"; both buttons share the same default caption.
		/// </summary>
		private void SetLanguage()
		{
			btnHookdown.Text = lanvaria.Objects.Lang.Get( m_LangPref + "btnhookdown", "Завершить" );
			btnStop.Text = lanvaria.Objects.Lang.Get( m_LangPref + "btnflashback", "Завершить" );
            m_TxtHeaderAbonent = lanvaria.Objects.Lang.Get( m_LangPref + "headerwaitabonent", "Ожидание соединения:" );
            m_TxtHeaderTime = lanvaria.Objects.Lang.Get( m_LangPref + "headerwaittime", "В ожидании:" );
            m_TxtNA = lanvaria.Objects.Lang.Get( m_LangPref + "textna", "нет информации" );
		}

		/// <summary>
		/// Установка цветов компонента
		/// </summary>
		/// <param name="back"></param>
		/// <param name="bcborder">Цвет рамки кнопок</param>
		/// <param name="bcfore">Цвет текста кнопок</param>
		/// <param name="bcb1">Цвет первого градиента кнопки</param>
		/// <param name="bcb2">Цвет второго градиента кнопки</param>
		/// <param name="bcb3">Цвет третьего градиента кнопки</param>
		public void SetColors( Color back, Color bcborder, Color bcfore, Color bcb1, Color bcb2, Color bcb3)
		{
			// Color.Empty means "keep the current colour", so passing Empty for everything except
			// bcfore changes only the text colour of both buttons.
			if( back != Color.Empty )
				this.BackColor = back;
			// Цвета кнопок
			if( bcb1 != Color.Empty )
                btnHookdown.BackColor = btnStop.BackColor = bcb1;
			if( bcb2 != Color.Empty )
                btnHookdown.BackColor2 = btnStop.BackColor2 = bcb2;
			if( bcb3 != Color.Empty )
                btnHookdown.BackColor3 = btnStop.BackColor3 = bcb3;
			if( bcborder != Color.Empty )
                btnHookdown.BorderColor = btnStop.BorderColor = bcborder;
			if( bcfore != Color.Empty )
                btnHookdown.ForeColor = btnStop.ForeColor = bcfore;
		}



		/// <summary>
		/// Подготавливает компонент к работе с новыми данными
		/// </summary>
		public void Prepare()
		{
			// Only re-enables both buttons; the caller and the start tick are left as they were.
			EnableButtons();
		}

		/// <summary>
		/// Вызывающий
		/// </summary>
		public CAbonentInfo Caller
		{
			get{ return m_Caller;}
			set{ m_Caller = value;}
		}

		/// <summary>
		/// Однократный вызов начала отсчета времени ожидания
		/// </summary>
		public void StartTime()
		{
			// The cast keeps the tick as a uint, so the unsigned subtraction in Waiting_Paint
			// still gives the right difference after Environment.TickCount wraps negative. Moving
			// the start back 200 ms means a repaint 800 ms after this call already shows 00:01.
			m_StartTick = (uint)( Environment.TickCount - 200 );
			// Сразу перерисовываем
			this.Refresh();
		}

        /// <summary>
        /// Смещение блока кнопок от правого края компонента
        /// </summary>
        public int BtnLeftOffset
        {
            get{ return m_BtnLeftOffset;}
            set{ m_BtnLeftOffset = value; ResizeControls();}
        }


        /// <summary>
        /// Текущий режим работы визуального представления
        /// </summary>
        public EVisualMode VisualMode
        {
            get { return m_VisualMode; }
            set { m_VisualMode = value; UpdateView(); }
        }


        /// <summary>
        /// Получение оповещения о секунде
        /// </summary>
        public void SecondTick()
        {
            // On a thread with a message loop this repaints synchronously. Otherwise the repaint
            // is queued on the parent's thread, and it is dropped if the parent handle does not
            // exist yet.
            if (Application.MessageLoop)
                this.Refresh();
            else
            if (ClientStatic.GetParentCtrl(this).IsHandleCreated)
                ClientStatic.GetParentCtrl(this).BeginInvoke( new MethodInvoker( this.Refresh ) );
        }


		private void DisableButtons()
		{
            btnStop.Enabled = false;
            btnHookdown.Enabled = false;
		}
		private void EnableButtons()
		{
            btnStop.Enabled = true;
            btnHookdown.Enabled = true;
		}


        /// <summary>
        /// Перевычисление
        /// </summary>
        public void UpdateView()
        {
            // Simple shows the hang-up button and Flashing shows the stop button, both at height
            // 64. Any other value changes nothing.
            switch (m_VisualMode)
            {
                case EVisualMode.Simple:
                    btnHookdown.Visible = true;
                    btnStop.Visible = false;
                    this.Height = 64;
                    break;
                case EVisualMode.Flashing:
                    btnHookdown.Visible = false;
                    btnStop.Visible = true;
                    this.Height = 64;
                    break;
                default:
                    break;
            }
        }


        /// <summary>
        /// Щелчок на панели абонента
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Waiting_MouseDown(object sender, MouseEventArgs e)
        {
            // m_AbonentRect is empty until the first paint that draws caller text, so clicks
            // before that do nothing.
            Point pt = new Point(e.X, e.Y);
            if (m_AbonentRect.Contains(pt))
            {
                // The previous notification is hidden through the GUID stored on
                // PhoneVisualControl, so repeated clicks replace it instead of stacking
                // notifications.
                ClientStatic.Notify.Hide(PhoneVisualControl.GuidNotifyAbonentText);
                Guid guid = ClientStatic.Notify.ShowInfo(m_TxtHeaderAbonent + "\n" + m_AbonentText);
                PhoneVisualControl.GuidNotifyAbonentText = guid;
            }
        }
        /// <summary>
        /// Наведение на компонент
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Waiting_MouseMove(object sender, MouseEventArgs e)
        {
            // The help cursor marks the same inflated rectangle that Waiting_MouseDown reacts to.
            Point pt = new Point(e.X, e.Y);
            if (m_AbonentRect.Contains(pt))
                System.Windows.Forms.Cursor.Current = Cursors.Help;
            else
                System.Windows.Forms.Cursor.Current = Cursors.Default;
        }
		/// <summary>
		/// Прорисовка компонента
		/// </summary>
		private void Waiting_Paint(object sender, PaintEventArgs e)
		{
			try
			{
				// Only the clip rectangle is filled, because the Opaque style leaves the
				// background to this handler.
				Brush bk = new SolidBrush( this.BackColor );
				e.Graphics.FillRectangle( bk, e.ClipRectangle);
				bk.Dispose();

				e.Graphics.TextRenderingHint= System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;

                string headerAbonent = m_TxtHeaderAbonent;
                string headerTime = m_TxtHeaderTime;

                Rectangle r;
                int leftDx = PhoneVisualControl.LeftMargin;
                int top = PhoneVisualControl.TopMargin;
                int rightDx = PhoneVisualControl.RightMargin;
                int h = 0;

                // время

                uint sub = (uint)Environment.TickCount - m_StartTick;
                // Worked example: 125400 ms gives 125 s, which is 2 min 5 s and is shown as
                // "02:05". From 100 minutes on, the minutes show three digits.
                sub = sub / 1000;		// Через сколько секунд
                uint minsWait = sub / 60;
                uint secsWait = sub % 60;
                string waitingTime = minsWait.ToString( "00" ) + ":" + secsWait.ToString( "00" );

                int topRight = top;
                int leftRight = m_MiddleX;
                int widthRight = this.Width - top - m_MiddleX;
                // The left column ends 8 px before m_MiddleX, which leaves a gap between the
                // caller text and the timer column.
                int rightRight = m_MiddleX - 8;

                if (headerTime != "")
                {
                    h = PhoneVisualControl.SizeHeader;
                    Font fnt = CGraphic.GetFontInPixel(h);
                    r = new Rectangle(leftRight, topRight, widthRight, h + 2);
                    e.Graphics.DrawString(headerTime, fnt, Brushes.Gray, r, ClientStatic.SF_NearNear_dots);
                    topRight += h + PhoneVisualControl.OffsetHeaderAbonent;
                    fnt.Dispose();
                }
                if (waitingTime != "")
                {
                    int sizeTimer = PhoneVisualControl.SizeAbonent;
                    Font fnt = CGraphic.GetFontInPixel(sizeTimer);
                    Brush br = new SolidBrush(Color.DimGray);
                    r = new Rectangle(leftRight, topRight, widthRight, sizeTimer + 2);
                    e.Graphics.DrawString(waitingTime, fnt, br, r, ClientStatic.SF_NearNear);
                    topRight += sizeTimer + 4;
                    fnt.Dispose();
                    br.Dispose();
                }


                // абонент

				int topLeft = top;
				int leftLeft = leftDx;
                // This width depends on m_MiddleX, so it is only meaningful after ResizeControls
                // has run.
                int widthLeft = rightRight - leftLeft;

				if( headerAbonent != "" )
				{
                    h = PhoneVisualControl.SizeHeader;
                    Font fnt = CGraphic.GetFontInPixel(h);
					r = new Rectangle( leftLeft, topLeft, widthLeft, h + 2);
                    e.Graphics.DrawString(headerAbonent, fnt, Brushes.Gray, r, ClientStatic.SF_NearNear_dots);
                    topLeft += h + PhoneVisualControl.OffsetHeaderAbonent;
					fnt.Dispose();
				}

                // The text is rebuilt on each paint. A null caller, or a caller whose text comes
                // back empty, falls back to m_TxtNA.
                m_AbonentText = "";
                if( m_Caller != null)
                    m_AbonentText = PhoneVisualControl.GetAbonentText( m_Caller );
                if (m_AbonentText == "")
                    m_AbonentText = m_TxtNA;
                if (m_AbonentText != "")
				{
                    int sizeAbonentText = PhoneVisualControl.SizeAbonent;
                    Font fnt = CGraphic.GetFontInPixel(sizeAbonentText);
                    // The hit rectangle is first the text box and is then inflated by 4 px on
                    // every side, so it ends up 8 px wider and 8 px taller than the drawn text.
                    m_AbonentRect = new Rectangle(leftLeft, topLeft, widthLeft, sizeAbonentText + 2);
                    e.Graphics.DrawString( m_AbonentText, fnt, Brushes.Black, m_AbonentRect, ClientStatic.SF_NearNear_dots);
                    m_AbonentRect.Inflate( 4, 4);
                    topLeft += sizeAbonentText + 4;

                    fnt.Dispose();
				}
			}
			catch( Exception ex )
			{
				// Exceptions are logged and swallowed, so a failed paint leaves whatever was drawn
				// up to that point.
				ClientStatic.Log( ex );
			}
		}


        private void Waiting_SizeChanged(object sender, EventArgs e)
        {
            ResizeControls();
        }
        /// <summary>
        /// Recomputes the layout from the current width and always moves both buttons together,
        /// whichever one is visible.
        /// </summary>
        private void ResizeControls()
        {
            int leftOffset = PhoneVisualControl.OffsetBtnLeft;
            int horDx = 8;                                  // Отступа между кнопками
            int cmdHorDx = 12;                            // Отступ кнопки команды от кнопок цифр


            int rightOffset = PhoneVisualControl.RightMargin;                             // отступ блока кнопок от правого края формы

            m_LowIndentsLevel = 0;

            // Level 2 is checked first. Below WidthToLowIndents1 but not below WidthToLowIndents2
            // gives level 1, and wider controls keep level 0.
            if (this.Width < PhoneVisualControl.WidthToLowIndents2)
                m_LowIndentsLevel = 2;
            else
            {
                if (this.Width < PhoneVisualControl.WidthToLowIndents1)
                    m_LowIndentsLevel = 1;
            }
            if (m_LowIndentsLevel > 0)
            {
                horDx = 4;                                  // Отступа между кнопками 4
                cmdHorDx = 8;                               // Отступ кнопки команды от кнопок цифр 8
            }
            if (m_LowIndentsLevel == 2)
                leftOffset = 8;                             // Отступы

            // The indents subtracted next assume one command button and three digit buttons in a
            // row, although only the command button is placed here.
            int btnsWidth = this.Width - leftOffset - rightOffset;               // Общая ширина
            int btnsWidthWithoutInd = btnsWidth - cmdHorDx - horDx * 2;          // Ширина без отступов

            // Ширина кнопок команд и кнопок цифр
            int cmdWidth = (btnsWidthWithoutInd * PhoneVisualControl.BtnCmdSizeCoef / 
                           (PhoneVisualControl.BtnCmdSizeCoef + PhoneVisualControl.BtnDigitSizeCoef * 3));
            
            // With coefficients 2 and 1 and 301 px available: cmd = 301*2/5 = 120 and digit =
            // 181/3 = 60. The line below then sets cmd = 301-180 = 121, so the integer-division
            // remainder goes to the command button.
            int digitWidth = (btnsWidthWithoutInd - cmdWidth) / 3;

            // Пересчетать размер кнопки команды с учетом округлений
            cmdWidth = btnsWidthWithoutInd - digitWidth * 3;
            // This equals the buttons' Left, so the timer column starts exactly above the command
            // button.
            m_MiddleX = this.Width - rightOffset - cmdWidth;

            this.SuspendLayout();

            // Ширина кнопок
            btnHookdown.Width = btnStop.Width = cmdWidth;

            // Расположение кнопок
            btnHookdown.Left = btnStop.Left = this.Width - rightOffset - cmdWidth;
            // The top is fixed at 36 and does not follow the height, which UpdateView also fixes
            // at 64.
            btnHookdown.Top = btnStop.Top = 36;

            this.ResumeLayout();
        }



		/// <summary>
		/// With no subscriber the click is silently ignored.
		/// </summary>
		private void btnHookdown_Click(object sender, EventArgs e)
		{
			if( OnButtonClicked != null)
				OnButtonClicked( ECmdButtons.Hookdown );
		}
		private void btnStop_Click(object sender, EventArgs e)
		{
			if( OnButtonClicked != null)
				OnButtonClicked( ECmdButtons.Stop);
		}


		/// <summary>
		/// Works like SecondTick. Off the message-loop thread the command is passed through
		/// BeginInvoke, and it is dropped if the parent has no handle.
		/// </summary>
		public void LightenBtn( string command )
		{
			Action<string> act = LightenBtn_thread;

			if( Application.MessageLoop )
				LightenBtn_thread( command );
			else
				if (ClientStatic.GetParentCtrl(this ).IsHandleCreated)
				ClientStatic.GetParentCtrl(this).BeginInvoke( act, new object[]{ command } );
		}

		/// <summary>
		/// Only "hookdown" and "flash" map to a button; the other listed commands and any unknown
		/// string light nothing. A hidden button is never lit, so in Simple mode "flash" has no
		/// effect.
		/// </summary>
		private void LightenBtn_thread( string command )
		{
            lanvariaButton btn = null;

			switch( command )
			{
                case "hookup":
                case "call":
                case "decline":
                case "answer":
                    break;
                case "hookdown":
                    btn = btnHookdown;
                    break;
                case "flash":
                    btn = btnStop;
                    break;
			}
            if (btn != null && btn.Visible)
                SetLightenButton(btn);
        }


		private void SetLightenButton( lanvariaButton btn )
		{
			// If a highlight is still running, the timer is stopped and the old button is released
			// before the new one is taken. A null argument just clears any current highlight.
			if( KeyLightenTimer != null && KeyLightenTimer.Enabled )
			{
				KeyLightenTimer.Stop();
				if( m_LightBtn != null )
					m_LightBtn.ShowPressed(false);
			}

			m_LightBtn = btn;

			if( m_LightBtn == null )
				return;

			// The timer is created once, on first use, so the Tick handler is attached only once.
			if( KeyLightenTimer == null )
			{
				KeyLightenTimer = new Timer();
				KeyLightenTimer.Tick += new EventHandler(KeyLightenTimer_Tick);
				KeyLightenTimer.Interval = 200;
			}

			btn.ShowPressed(true);
			KeyLightenTimer.Start();
		}

		/// <summary>
		/// Stopping the timer on its first tick makes each highlight last about 200 ms.
		/// </summary>
		private void KeyLightenTimer_Tick(object sender, EventArgs e)
		{
			(sender as Timer).Stop();
			if( m_LightBtn != null )
				m_LightBtn.ShowPressed(false);
			m_LightBtn = null;
		}


	}
}
