using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls.PhoneSubcontrols
{
	using RMumiy = System.Windows.Forms.DialogResult;

	public class Flashing : UserControl
	{
		public enum ECmdButtons: int
		{
			Connect = 1,
			Togather = 2,
			SwitchBetween = 3,
		}
		public enum EVisualMode: int
		{
			/// <summary>
			/// Только отображение, Обычный звонок
			/// </summary>
			Simple = 1,
			/// <summary>
			/// Только отображение, Конференция
			/// </summary>
			SimpleConference = 2,
			/// <summary>
			/// Коммутированный. Обычный звонок, две кнопки
			/// </summary>
			Commutated = 3,
			/// <summary>
			/// Коммутированный. Конференция, три кнопки
			/// </summary>
			CommConf = 4,
			/// <summary>
			/// Коммутированный в режиме конференции, удержание в конференции (без Пригласить), три кнопки
			/// </summary>
			CommConfFlash = 5,
		}
		private lanvariaButtonImage btnConnect;
		private lanvariaButtonImage btnTogather;
		private lanvariaButtonImage btnSwitchBetween;
		private System.ComponentModel.Container components = null;
		// Инициализация элементов

		#region Членыы

		/// <summary>
		/// Под существование контрола
		/// </summary>
		string m_LangPref = "cli.modules.phone.flashing.";

		/// <summary>
		/// Надпись о удерживаемом абоненте
		/// </summary>
		string m_TxtOnFlash = "";

		/// <summary>
		/// Надпись время в удержании
		/// </summary>
		string m_TxtInFlash = "";

		/// <summary>Надпись время в обработке</summary>
		string m_TxtInTask = "";

		/// <summary>
		/// Надпись нет информации
		/// </summary>
		string m_TxtNA = "";

		/// <summary>
		/// Смещение кнопок относительно правого края
		/// </summary>
		int m_BtnLeftOffset = 48;

		/// <summary>
		/// Режим отображения контрола
		/// </summary>
		EVisualMode m_VisualMode = EVisualMode.Simple;

		/// <summary>
		/// Стартовый тик
		/// </summary>
		uint m_StartTick;

		/// <summary>
		/// Для отображения номера на удержании
		/// </summary>
		System.Drawing.Rectangle m_AbonentRect = new System.Drawing.Rectangle(0, 0, 0, 0);

		/// <summary>
		/// Текст для отображения номера
		/// </summary>
		string m_AbonentText = "";

		/// <summary>
		/// Вызывающийся
		/// </summary>
		lanvaria.Objects.CAbonentInfo m_Caller;

		/// <summary>
		/// Срабатывает при нажатии кнопки
		/// </summary>
		FlashingButtonPressedInvoker m_ButtonClicked;

		/// <summary>
		/// Срабатывает при нажатии кнопки
		/// </summary>
		public event FlashingButtonPressedInvoker OnButtonClicked
		{
			add { m_ButtonClicked = (FlashingButtonPressedInvoker)Delegate.Combine(m_ButtonClicked, value); }
			remove { m_ButtonClicked = (FlashingButtonPressedInvoker)Delegate.Remove(m_ButtonClicked, value); }
		}

		/// <summary>
		/// Сигнал с координатами разделения
		/// </summary>
		int m_MiddleX;

		/// <summary>
		/// Понижать ли отступы на визуальном элементе.
		/// Дабы не заезжал за пределы своего контрола
		/// </summary>
		int m_LowIndentsLevel;

		#endregion

		public Flashing()
		{
			InitializeComponent();
			SetStyle(ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			SetLanguage();
			btnConnect.ResourceImagePlace = galriTra.Controls.lanvariaButtonImage.EImagePlace.Left;
			btnConnect.ResourceImage = "ICON_phone_refer";
			btnTogather.ResourceImagePlace = galriTra.Controls.lanvariaButtonImage.EImagePlace.Left;
			btnTogather.ResourceImage = "ICON_phone_invite";
			btnSwitchBetween.ResourceImagePlace = galriTra.Controls.lanvariaButtonImage.EImagePlace.Left;
			btnSwitchBetween.ResourceImage = "ICON_phone_switchbetween";
			#region Установка цветов
			btnConnect.BackColor = galriTra.ClientColors.c_PhoneBtnCmd1;
			btnConnect.BackColor2 = galriTra.ClientColors.c_PhoneBtnCmd2;
			btnConnect.BackColor3 = galriTra.ClientColors.c_PhoneBtnCmd3;
			btnConnect.BorderColor = galriTra.ClientColors.c_PhoneBtnCmdBorder;
			btnConnect.ForeColor = galriTra.ClientColors.c_PhoneBtnCmdFore;
			btnTogather.BackColor = galriTra.ClientColors.c_PhoneBtnCmd1;
			btnTogather.BackColor2 = galriTra.ClientColors.c_PhoneBtnCmd2;
			btnTogather.BackColor3 = galriTra.ClientColors.c_PhoneBtnCmd3;
			btnTogather.BorderColor = galriTra.ClientColors.c_PhoneBtnCmdBorder;
			btnTogather.ForeColor = galriTra.ClientColors.c_PhoneBtnCmdFore;
			btnSwitchBetween.BackColor = galriTra.ClientColors.c_PhoneBtnCmd1;
			btnSwitchBetween.BackColor2 = galriTra.ClientColors.c_PhoneBtnCmd2;
			btnSwitchBetween.BackColor3 = galriTra.ClientColors.c_PhoneBtnCmd3;
			btnSwitchBetween.BorderColor = galriTra.ClientColors.c_PhoneBtnCmdBorder;
			btnSwitchBetween.ForeColor = galriTra.ClientColors.c_PhoneBtnCmdFore;
			BackColor = System.Drawing.Color.FromArgb(248, 244, 234); 
			#endregion
		}

		/// <summary>
		/// Освободить все используемые ресурсы.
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

		/// <summary>
		/// Обязательный метод для поддержки конструктора - не изменяйте 
		/// содержимое данного метода при помощи редактора кода.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnConnect = new galriTra.Controls.lanvariaButtonImage();
			this.btnTogather = new galriTra.Controls.lanvariaButtonImage();
			this.btnSwitchBetween = new galriTra.Controls.lanvariaButtonImage();
			this.SuspendLayout();
			// 
			// btnConnect
			// 
			this.btnConnect.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnConnect.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(220)), ((System.Byte)(200)));
			this.btnConnect.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnConnect.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnConnect.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnConnect.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnConnect.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.btnConnect.DialogResult = RMumiy.None;
			this.btnConnect.Image = null;
			this.btnConnect.Location = new System.Drawing.Point(228, 36);
			this.btnConnect.Name = "btnConnect";
			this.btnConnect.ResourceImage = "";
			this.btnConnect.ResourceImageHeight = 0;
			this.btnConnect.ResourceImagePlace = galriTra.Controls.lanvariaButtonImage.EImagePlace.Left;
			this.btnConnect.ResourceImageWidth = 0;
			this.btnConnect.ShowFocusRect = true;
			this.btnConnect.Size = new System.Drawing.Size(84, 24);
			this.btnConnect.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnConnect.TabIndex = 32;
			this.btnConnect.Text = "#Соединить";
			this.btnConnect.UseColorGroup = false;
			this.btnConnect.Click += new System.EventHandler(btnConnect_Click);
			// 
			// btnTogather
			// 
			this.btnTogather.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(246)), ((System.Byte)(231)));
			this.btnTogather.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnTogather.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(220)), ((System.Byte)(200)));
			this.btnTogather.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnTogather.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnTogather.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnTogather.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnTogather.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.btnTogather.DialogResult = RMumiy.None;
			this.btnTogather.Image = null;
			this.btnTogather.Location = new System.Drawing.Point(44, 36);
			this.btnTogather.Name = "btnTogather";
			this.btnTogather.ResourceImage = "";
			this.btnTogather.ResourceImageHeight = 0;
			this.btnTogather.ResourceImagePlace = galriTra.Controls.lanvariaButtonImage.EImagePlace.Left;
			this.btnTogather.ResourceImageWidth = 0;
			this.btnTogather.ShowFocusRect = true;
			this.btnTogather.Size = new System.Drawing.Size(84, 24);
			this.btnTogather.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnTogather.TabIndex = 31;
			this.btnTogather.Text = "#Пригласить";
			this.btnTogather.UseColorGroup = false;
			this.btnTogather.Click += new System.EventHandler(btnTogather_Click);
			// 
			// btnSwitchBetween
			// 
			this.btnSwitchBetween.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(246)), ((System.Byte)(231)));
			this.btnSwitchBetween.BackColor2 = System.Drawing.Color.FromArgb(((System.Byte)(250)), ((System.Byte)(240)), ((System.Byte)(220)));
			this.btnSwitchBetween.BackColor3 = System.Drawing.Color.FromArgb(((System.Byte)(230)), ((System.Byte)(220)), ((System.Byte)(200)));
			this.btnSwitchBetween.BackColorPressedBorder = System.Drawing.Color.Empty;
			this.btnSwitchBetween.BackColorPressedBottom = System.Drawing.Color.Empty;
			this.btnSwitchBetween.BackColorPressedTop = System.Drawing.Color.Empty;
			this.btnSwitchBetween.BorderColor = System.Drawing.Color.FromArgb(((System.Byte)(152)), ((System.Byte)(192)), ((System.Byte)(109)));
			this.btnSwitchBetween.ColorGroup = galriTra.Controls.EColorGroup.Gray;
			this.btnSwitchBetween.DialogResult = RMumiy.None;
			this.btnSwitchBetween.Image = null;
			this.btnSwitchBetween.Location = new System.Drawing.Point(136, 36);
			this.btnSwitchBetween.Name = "btnSwitchBetween";
			this.btnSwitchBetween.ResourceImage = "";
			this.btnSwitchBetween.ResourceImageHeight = 0;
			this.btnSwitchBetween.ResourceImagePlace = galriTra.Controls.lanvariaButtonImage.EImagePlace.Left;
			this.btnSwitchBetween.ResourceImageWidth = 0;
			this.btnSwitchBetween.ShowFocusRect = true;
			this.btnSwitchBetween.Size = new System.Drawing.Size(84, 24);
			this.btnSwitchBetween.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
			this.btnSwitchBetween.TabIndex = 33;
			this.btnSwitchBetween.Text = "#Переключиться";
			this.btnSwitchBetween.UseColorGroup = true;
			this.btnSwitchBetween.Click += new System.EventHandler(btnSwitchBetween_Click);
			// 
			// Flashing
			// 
			this.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(248)), ((System.Byte)(244)), ((System.Byte)(234)));
			this.Controls.Add(this.btnSwitchBetween);
			this.Controls.Add(this.btnConnect);
			this.Controls.Add(this.btnTogather);
			this.Name = "Flashing";
			this.Size = new System.Drawing.Size(320, 64);
			this.SizeChanged += new System.EventHandler(Flashing_SizeChanged);
			this.VisibleChanged += new System.EventHandler(Flashing_VisibleChanged);
			this.Paint += new System.Windows.Forms.PaintEventHandler(Flashing_Paint);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(Flashing_MouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(Flashing_MouseMove);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Установить языковые значения
		/// </summary>
		void SetLanguage()
		{
			btnConnect.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnleaveconnected", "Соединить");
			btnTogather.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btntogatherinconf", "Пригласить");
			btnSwitchBetween.Text = lanvaria.Objects.Lang.Get(m_LangPref + "btnswitchbetween", "Переключиться");
			m_TxtOnFlash = lanvaria.Objects.Lang.Get(m_LangPref + "headerflashedabonent", "На удержании:");
			m_TxtInFlash = lanvaria.Objects.Lang.Get(m_LangPref + "headerflashedtime", "В удержании:");
			m_TxtInTask = lanvaria.Objects.Lang.Get(m_LangPref + "headerintask", "В обработке:");
			m_TxtNA = lanvaria.Objects.Lang.Get(m_LangPref + "textna", "нет информации");
		}

		/// <summary>
		/// Установка цветовой схемы (для цветных кнопок)
		/// </summary>
		public void SetColors(System.Drawing.Color back, System.Drawing.Color bcborder, System.Drawing.Color bcfore, System.Drawing.Color bcb1, System.Drawing.Color bcb2, System.Drawing.Color bcb3)
		{
			if (back != Color.Empty)
				BackColor = back;
			if (bcb1 != Color.Empty)
				btnConnect.BackColor = btnTogather.BackColor = btnSwitchBetween.BackColor = bcb1;
			if (bcb2 != Color.Empty)
				btnConnect.BackColor2 = btnTogather.BackColor2 = btnSwitchBetween.BackColor2 = bcb2;
			if (bcb3 != Color.Empty)
				btnConnect.BackColor3 = btnTogather.BackColor3 = btnSwitchBetween.BackColor3 = bcb3;
			if (bcborder != Color.Empty)
				btnConnect.BorderColor = btnTogather.BorderColor = btnSwitchBetween.BorderColor = bcborder;
			if (bcfore != Color.Empty)
				btnConnect.ForeColor = btnTogather.ForeColor = btnSwitchBetween.ForeColor = bcfore;
		}

		/// <summary>
		/// Вызывающийся
		/// </summary>
		public lanvaria.Objects.CAbonentInfo Caller
		{
			get { return m_Caller; }
			set { m_Caller = value; }
		}

		/// <summary>
		/// Запустить время (для удержания)
		/// </summary>
		public void StartTime(lanvaria.Objects.CAbonentInfo caller)
		{
			if (caller.istask && caller.tasktalklimitsec > 0)
			{
				m_StartTick = caller.activestarttick;
			}
			else
			{
				m_StartTick = (uint)System.Environment.TickCount - 200;
			}
			this.Refresh();
		}

		/// <summary>
		/// Смешение кнопок справа
		/// </summary>
		public int BtnLeftOffset
		{
			get { return m_BtnLeftOffset; }
			set { m_BtnLeftOffset = value; ResizeControls(); }
		}

		/// <summary>
		/// Режим отображения контрола
		/// </summary>
		public EVisualMode VisualMode
		{
			get { return m_VisualMode; }
			set { m_VisualMode = value; UpdateView(); }
		}

		/// <summary>
		/// Поддержка таймера
		/// </summary>
		public void SecondTick()
		{
			if (Application.MessageLoop)
				Refresh();
			else if (galriTra.ClientStatic.GetParentCtrl(this).IsHandleCreated)
				galriTra.ClientStatic.GetParentCtrl(this).BeginInvoke(new MethodInvoker(Refresh));
		}

		/// <summary>
		/// Обновить визуализацию контрола
		/// </summary>
		public void UpdateView()
		{
			switch (m_VisualMode)
			{
				case EVisualMode.Simple:
				case EVisualMode.SimpleConference:
					{
						btnConnect.Visible = false;
						btnTogather.Visible = false;
						btnSwitchBetween.Visible = false;
						this.Height = 36;
						break;
					}
				case EVisualMode.Commutated:
					{
						btnConnect.Visible = true;
						btnTogather.Visible = false;
						btnSwitchBetween.Visible = true;
						this.Height = 64;
						break;
					}
				case EVisualMode.CommConf:
					{
						btnConnect.Visible = true;
						btnTogather.Visible = !(PhoneActionBase.LineType == lanvaria.Objects.Enums.ELineType.TAPI);
						btnSwitchBetween.Visible = true;
						this.Height = 64 + (btnTogather.Visible ? 28 : 0);
						break;
					}
				case EVisualMode.CommConfFlash:
					{
						btnConnect.Visible = true;
						btnTogather.Visible = !(PhoneActionBase.LineType == lanvaria.Objects.Enums.ELineType.TAPI);
						btnSwitchBetween.Visible = true;
						this.Height = 64 + (btnTogather.Visible ? 28 : 0);
						break;
					}
			}
		}

		private void Flashing_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Drawing.Point pnt = new System.Drawing.Point(e.X, e.Y);
			if (m_AbonentRect.Contains(pnt))
			{
				galriTra.ClientStatic.Notify.Hide(PhoneVisualControl.GuidNotifyAbonentText);
				Guid g = galriTra.ClientStatic.Notify.ShowInfo(m_TxtOnFlash + "\n" + m_AbonentText);
				PhoneVisualControl.GuidNotifyAbonentText = g;
			}
		}

		private void Flashing_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Drawing.Point pnt = new System.Drawing.Point(e.X, e.Y);
			if (m_AbonentRect.Contains(pnt))
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Help;
			else
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		private void Flashing_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			try
			{
				Brush s = new SolidBrush(this.BackColor);
				e.Graphics.FillRectangle(s, e.ClipRectangle);
				s.Dispose();
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				bool bIsTask = (m_Caller.istask && m_Caller.tasktalklimitsec > 0);
				bool bIsOverClocked = bIsTask && (((uint)Environment.TickCount) > m_Caller.maxoverclockedtick);
				string s1 = m_TxtOnFlash;
				string s2 = m_TxtInFlash;
				string s2Task = m_TxtInTask;
				string s2Now = bIsTask ? s2Task : s2;
				int nLeftMargin = PhoneVisualControl.LeftMargin;
				int nTopMargin = PhoneVisualControl.TopMargin;
				int nOffsetRight = PhoneVisualControl.RightMargin;
				// Лавлю длину секунд
				uint nSecs = (uint)Environment.TickCount - m_StartTick;
				nSecs /= 1000;// переход в секунды
				uint nH = nSecs / 60; // кол-во минут
				uint nSS = nSecs % 60; // кол-во секунд
				string sLen = nH.ToString("00") + ":" + nSS.ToString("00");
				// Рассчётные значения отступов
				int nTtlTop = nTopMargin;
				int nTtlLeft = m_MiddleX;
				int nTtlWidth = this.Width - nTopMargin - m_MiddleX;
				int iHeader = m_MiddleX - 8;
				// Рисование информации о длине
				if (s2Now != "")
				{
					int szHeader = PhoneVisualControl.SizeHeader;
					Font fontHeader = CGraphic.GetFontInPixel(szHeader);
					Brush brushHeader;
					if (bIsOverClocked)
						brushHeader = new SolidBrush(Color.Red);
					else
						brushHeader = new SolidBrush(Color.Gray);
					Rectangle rect = new Rectangle(nTtlLeft, nTtlTop, nTtlWidth, szHeader + 2);
					e.Graphics.DrawString(s2Now, fontHeader, brushHeader, rect, galriTra.ClientStatic.SF_NearNear_dots);
					nTtlTop += szHeader + PhoneVisualControl.OffsetHeaderAbonent;
					fontHeader.Dispose();
					brushHeader.Dispose();
				}
				if (sLen != "")
				{
					int szAbonent = PhoneVisualControl.SizeAbonent;
					Font fontAbonent = CGraphic.GetFontInPixel(szAbonent);
					Brush brushAbonent;
					if (bIsOverClocked)
						brushAbonent = new SolidBrush(Color.Red);
					else
						brushAbonent = new SolidBrush(Color.FromArgb(170, 166, 99));
					Rectangle rect = new Rectangle(nTtlLeft, nTtlTop, nTtlWidth, szAbonent + 2);
					e.Graphics.DrawString(sLen, fontAbonent, brushAbonent, rect, galriTra.ClientStatic.SF_NearNear);
					nTtlTop += szAbonent + 4;
					fontAbonent.Dispose();
					brushAbonent.Dispose();
				}
				// До сюда: Рисование информации о длине
				// Рисование информации об удерживаемом абоненте
				nTtlTop = nTopMargin;
				nTtlLeft = nLeftMargin;
				nTtlWidth = iHeader - nTtlLeft;
				if (s1 != "")
				{
					int szHeader = PhoneVisualControl.SizeHeader;
					Font fontHeader = CGraphic.GetFontInPixel(szHeader);
					Rectangle rect1 = new Rectangle(nTtlLeft, nTtlTop, nTtlWidth, szHeader + 2);
					e.Graphics.DrawString(s1, fontHeader, Brushes.Gray, rect1, galriTra.ClientStatic.SF_NearNear_dots);
					nTtlTop += szHeader + PhoneVisualControl.OffsetHeaderAbonent;
					fontHeader.Dispose();
				}
				if (m_Caller.isconference)
				{
					System.Drawing.Image imgConf = lanvaria.Objects.XmlResource.GetImageByName("ICON_phone_confuser");
					int nWidthConf = 0;
					int nHeightConf;
					lock (imgConf)
					{
						nHeightConf = imgConf.Height;
						nWidthConf = imgConf.Width;
					}
					if (nWidthConf > 1)
					{
						Rectangle rectConf = new Rectangle(nTtlLeft, nTtlTop, nWidthConf, nHeightConf);
						CGraphic.DrawResourceImage(e.Graphics, imgConf, rectConf);
						nTtlLeft += nWidthConf + 2;
						nTtlWidth -= nWidthConf + 2;
					}
				}
				m_AbonentText = PhoneVisualControl.GetAbonentText(m_Caller);
				if (m_AbonentText == "")
					m_AbonentText = m_TxtNA;
				if (m_AbonentText != "")
				{
					int szAbonent = PhoneVisualControl.SizeAbonent;
					Font fontAbonent = CGraphic.GetFontInPixel(szAbonent);
					m_AbonentRect = new Rectangle(nTtlLeft, nTtlTop, nTtlWidth, szAbonent + 2);
					e.Graphics.DrawString(m_AbonentText, fontAbonent, Brushes.Black, m_AbonentRect, galriTra.ClientStatic.SF_NearNear_dots);
					m_AbonentRect.Inflate(4, 4);
					nTtlTop += szAbonent + 4;
					fontAbonent.Dispose();
				}
				// До сюда: рисует инфо об удерживаемом абоненте
			}
			catch (Exception ex)
			{
				galriTra.ClientStatic.Log(ex);
			}
		}

		private void Flashing_SizeChanged(object sender, System.EventArgs e)
		{
			ResizeControls();
		}

		private void Flashing_VisibleChanged(object sender, System.EventArgs e)
		{
			if (Visible)
				ResizeControls();
		}

		/// <summary>
		/// Изменить размеры основных кнопок
		/// </summary>
		void ResizeControls()
		{
			int nBtnOff = PhoneVisualControl.OffsetBtnLeft;
			int nRes1 = 8;
			int nRes2 = 12;
			int nOffR = PhoneVisualControl.RightMargin;
			m_LowIndentsLevel = 0;
			if (this.Width < PhoneVisualControl.WidthToLowIndents2)
			{
				m_LowIndentsLevel = 2;
			}
			else if (this.Width < PhoneVisualControl.WidthToLowIndents1)
			{
				m_LowIndentsLevel = 1;
			}
			if (m_LowIndentsLevel > 0)
			{
				nRes1 = 4;
				nRes2 = 8;
			}
			if (m_LowIndentsLevel == 2)
			{
				nBtnOff = 8;
			}
			int iWidth = Width - nBtnOff - nOffR;
			int iRez = iWidth - nRes2 - nRes1 * 2;
			int nCmdWid = iRez * PhoneVisualControl.BtnCmdSizeCoef / (PhoneVisualControl.BtnCmdSizeCoef + PhoneVisualControl.BtnDigitSizeCoef * 3);
			int nDigWid = (iRez - nCmdWid) / 3;
			nCmdWid = iRez - nDigWid * 3;
			m_MiddleX = this.Width - nOffR - nCmdWid;
			SuspendLayout();
			btnConnect.Width = btnTogather.Width = btnSwitchBetween.Width = nCmdWid;
			int iVisBtn = 1;
			btnConnect.Left = Width - nOffR - (nCmdWid * iVisBtn) - nRes1 * (iVisBtn - 1);
			if (btnConnect.Visible)
				iVisBtn++;
			btnSwitchBetween.Left = Width - nOffR - (nCmdWid * iVisBtn) - nRes1 * (iVisBtn - 1);
			if (btnSwitchBetween.Visible)
				iVisBtn++;
			iVisBtn = 1;
			btnTogather.Top = btnConnect.Bottom + 4;
			btnTogather.Left = Width - nOffR - (nCmdWid * iVisBtn) - nRes1 * (iVisBtn - 1);
			if (btnTogather.Visible)
				iVisBtn++;
			ResumeLayout();
		}

		private void btnConnect_Click(object sender, System.EventArgs e)
		{
			if (m_ButtonClicked != null)
				m_ButtonClicked(ECmdButtons.Connect);
		}

		private void btnTogather_Click(object sender, System.EventArgs e)
		{
			if (m_ButtonClicked != null)
				m_ButtonClicked(ECmdButtons.Togather);
		}

		private void btnSwitchBetween_Click(object sender, System.EventArgs e)
		{
			if (m_ButtonClicked != null)
				m_ButtonClicked(ECmdButtons.SwitchBetween);
		}
	}
}
