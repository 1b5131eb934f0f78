/*
 * Draws a small rounded player panel that lists recorded lines and plays them through the static
 * PlayerCoreWrapper. The panel offers play/pause, stop, a seek bar, a main volume slider and one
 * per line, and download areas. Every Draw* method paints into the off-screen bitmap m_Image,
 * using either the Graphics it is given or one opened on the bitmap, then invalidates only its own
 * rectangle; OnPaint just copies the dirty clip from that bitmap. RecalcLayout sizes the panel
 * from m_LineCount and m_FullView and recomputes every rectangle that HitTest checks, while the
 * mouse handlers keep m_Highlighted and m_Pressed in step with what is drawn. Player callbacks are
 * forwarded with BeginInvoke onto the control's thread before anything is redrawn.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using lanvaria;

namespace galriTra.Controls
{
	/// <summary>
	/// Мediaплеер плейлиста
	/// </summary>
	public class lanvariaMediaPlayer : System.Windows.Forms.Control
	{
		/// <summary>
		/// UserPaint, AllPaintingInWmPaint and Opaque mean the control paints its whole surface in
		/// OnPaint with no separate background erase, and ResizeRedraw repaints it after every size
		/// change.
		/// </summary>
		const ControlStyles PlayerDefaultStyle =  ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.UserPaint | ControlStyles.Opaque |ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.StandardDoubleClick | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer;

		const int Radius = 12;						// Радиус скругления границы окна
		const int Diameter = Radius*2;				// Диаметр скругления границы окна
		const int CutRadius = 9;					// Радиус внутреннего скругления границы окна
		const int CutDiameter = CutRadius*2;		// Диаметр внутреннего скругления границы окна
		const int BorderWidth = 3;					// Ширина границы окна
		const int VolumeStart = 196;				// X-координата левого края области громкости основной линии
		/// <summary>
		/// 16*3+8 is 56 pixels, the height of every volume slider; VolumeTitleSize below is then
		/// 64, the distance from the bottom of the client area to the text row.
		/// </summary>
		const int VolumeHeight = 16*3+8;			// Высота области громкости линии
		/// <summary>
		/// Volumes are clamped to the range 0..1.5, and a slider's full height maps onto that
		/// range, so a volume of 1.0 sits two thirds of the way up.
		/// </summary>
		const float VolumeRange = 1.5f;				// Значение максимальной громкости
		const int VolumeWidth = 32;					// Ширина области громкости линии
		const int VolumeTitleSize = VolumeHeight + 8;	// Размер области надписи громкости
		const int CaptionIdent = 10;					// Размер отступа заголовка от края окна
		const int CaptionWidth = 12;				// Высота заголовка окна
		const int ControlIdent = 16;				// Отступ элементов управления от краев окна
		const int ButtonSize = 24;					// Размер кнопок
		const int IndicatorHeight = 12;				// Высота индикатора плейлиста
		const int LineHeight = 16;					// Высота строки информации о линии

		/// <summary>
		/// RedrawAll and SetPos build states by casting the integers 0, 1 and 2 to this enum, so
		/// the member order None, Highlighted, Pressed must be kept.
		/// </summary>
		internal enum ControlState { None, Highlighted, Pressed };
		/// <summary>
		/// Names the area of the panel that a point falls in; m_Highlighted and m_Pressed hold one
		/// of these values, and the mouse handlers switch on them to pick the Draw* method.
		/// </summary>
		internal enum HitTestCtrl { None, Close, MinMax, Play, Stop, Volume, Indicator, Download };
		/// <summary>
		/// Passed by reference to HitTest, which fills Ctrl and Value. For Volume and Download,
		/// Value is the line index, or -1 for the main slider or main download area; for every
		/// other control it is 0.
		/// </summary>
		internal struct HitTestResult
		{
			internal HitTestCtrl Ctrl;				// Попавший элемент управления
			internal int Value;						// Значение попавшего эемнта управления
			internal Point Point;					// Точка, в которой попали

			/// <summary>
			/// Only the point matters to callers; HitTest clears Ctrl and Value again before
			/// testing.
			/// </summary>
			internal HitTestResult(int x, int y)
			{
				Point = new Point(x, y);
				Ctrl = HitTestCtrl.None;
				Value = 0;
			}
		};

		private Color m_LineColor = Color.FromArgb(214, 214, 184);
		private Color m_TextColor = Color.FromArgb(96, 93, 92);
		private Color m_NumberColor = Color.FromArgb(150, 149, 148);
		private Color m_HighlightColor = Color.FromArgb(240, 224, 160);

		/// <summary>
		/// Meaningful only while m_Playing is true; the two flags together select the play button
		/// glyph and the branch OnPlay takes.
		/// </summary>
		private bool m_Paused = false;				// Запись проигрывается и на паузе
		private bool m_Playing = false;				// Запись проигрывается
		/// <summary>
		/// Set on a left press over the indicator while playing and cleared on release; while it is
		/// set DrawPlayIndicator follows the cursor instead of m_Position.
		/// </summary>
		private bool m_SettingPos = false;			// Сейчас происходит установка позиции проигрывания
		/// <summary>
		/// At most one control is highlighted and at most one is pressed at a time.
		/// </summary>
		private HitTestCtrl m_Highlighted = HitTestCtrl.None;// Выдеён элемент управления
		private HitTestCtrl m_Pressed = HitTestCtrl.None;	// Нажат элемент управления

		/// <summary>
		/// Bounds every loop over m_Lines in layout, drawing and hit testing, and adds one slider
		/// column per line to the panel width.
		/// </summary>
		private int m_LineCount = 0;				// Количество линий для проигрывания
		/// <summary>
		/// Distance in pixels between the panel's bottom edge and the bottom of the parent's client
		/// area; RecalcLayout uses it to set Top.
		/// </summary>
		private int m_ParentGlue = 0;				// Стыковка плеера с краем родителя

		/// <summary>
		/// Both values are milliseconds; DrawPlayIndicator multiplies them by 10000 to get TimeSpan
		/// ticks.
		/// </summary>
		private uint m_Position = 0;				// Позиция воспроизведения (ms)
		private uint m_Duration = 0;				// Длительность воспроизведения (ms)

		private Rectangle m_CloseButton = new Rectangle();	// Границы кнопки закрытия
		private Rectangle m_MinMaxButton = new Rectangle();	// Границы кнопки сворачивания
		private Rectangle m_PlayButton = new Rectangle();	// Кнопка проигрывания
		private Rectangle m_StopButton = new Rectangle();	// Кнопка остановки проигрывания

		private Rectangle m_PlayIndicator = new Rectangle();// Индикатор плейлиста
		private Rectangle m_PlayText = new Rectangle();		// Детализация позиции проигрывания плейлиста

		private Rectangle m_MainVolume = new Rectangle();	// Громкость системы проигрывания
		private Rectangle m_MainDownload= new Rectangle();	// Выгрузка аудиопотока в файл

		private bool m_FullView = true;				// Признак полного вида плформы
		
		/// <summary>
		/// Each element also stores its slider rectangle, download rectangle and volume, which
		/// RecalcLayout, HitTest and SetVolume write back through the array index.
		/// </summary>
		private LineDescription[] m_Lines = new LineDescription[0];	// Проигрываемые линии

		/// <summary>
		/// -1 selects the main slider. Only OnMouseMove changes it, so a click or drag adjusts the
		/// slider that was last hovered.
		/// </summary>
		private int m_VolumeIdx = -1;				// Линия, для которой отображается громкость
		private int m_DownloadIdx = -1;				// Линия, для которой отображается кнопка выгрузки
		private System.Windows.Forms.ToolTip m_ToolTip;		// Информация о громкости

		private TimeSpan m_PlayLong = new TimeSpan(0, 4, 45);	// Длительность проигрывания

		private string m_FileCaption = "#Номер";			// Строка
		private string m_Caption = "#Абоненты";				// Заголовок элемента

		/// <summary>
		/// Back buffer that matches the client size. It is null before the first paint and while
		/// the control is hidden, and every Draw* method returns early in that case.
		/// </summary>
		private Bitmap m_Image;				// Изобажение на поверхности плеера
		/// <summary>
		/// Kept in fields, so the delegate instances handed to the player core stay reachable for
		/// the life of the control.
		/// </summary>
		Player_ProgressHandler m_ProgressHandler;	// Обработчик сообщений о проигрывании
		Player_OnFilesDoneHandler m_FileDoneHandler;	// Обработчик сообщений о завершении проигрывания

		/// <summary>
		/// SetLanguage appends key names to this prefix to look up the localised captions.
		/// </summary>
		private string m_LangPref = "cli.controls.mediaplayer.";	// Префикс для языковых констант

		/// <summary>
		/// Конструктор класса
		/// </summary>
		public lanvariaMediaPlayer()
		{
			// Applies the custom painting and double-click styles before any drawing happens.
			SetStyle(PlayerDefaultStyle, true);
			SetLanguage();
			Font = CGraphic.UpdateFont(Font, CGraphic.DefaultFontSize);
			this.ForeColor = Color.FromArgb(191, 186, 111);
			this.BackColor = Color.FromArgb(241, 241, 230);

			for (int i = 0; i < m_Lines.Length; i++)
			{
				m_Lines[i].Volume = 1.0f;
			}
			// Инициализация обработчика сообщений
			m_ToolTip = new ToolTip();
			// The first two delegates are handed to the player core; the next two are the
			// parameterless methods that the core-side handlers queue onto the control's thread
			// with BeginInvoke.
			m_ProgressHandler = new Player_ProgressHandler(PlayProgress);
			m_FileDoneHandler = new Player_OnFilesDoneHandler(Player_OnFilesDoneHandler);
			_m_progressHandler = new EmptyEventHandler(_playProgress);
			_m_fileDoneHandler = new EmptyEventHandler(Player_PlayDone);
		}

		void SetLanguage()
		{
			// Each lookup passes a key built from the prefix together with a default text.
			m_FileCaption = lanvaria.Objects.Lang.Get(m_LangPref + "Number", "Номер");
			m_Caption = lanvaria.Objects.Lang.Get(m_LangPref + "Abonents", "Абоненты");
		}

		/// <summary>
		/// Стыковка плеера с краем родителя
		/// </summary>
		public int ParentGlue
		{
			get
			{
				return m_ParentGlue;
			}
			set
			{
				m_ParentGlue = value;
				// Recomputes the size and moves Top so the panel sits at the new distance from the
				// parent's bottom edge.
				RecalcLayout(true);
			}
		}

		/// <summary>
		/// Строка с заголовком elemеnts
		/// </summary>
		public string Caption
		{
			get
			{
				return m_Caption;
			}
			set
			{
				// Nothing is redrawn here; the new text appears the next time DrawLinesInfo or
				// RedrawAll runs.
				m_Caption = value;
			}
		}

		/// <summary>
		/// Сообщение о завершении проигрывания
		/// </summary>
		public event EventHandler PlayDone;

		/// <summary>
		/// Строка с заголовком элемента
		/// </summary>
		public string FileCaption
		{
			get
			{
				return m_FileCaption;
			}
			set
			{
				m_FileCaption = value;
			}
		}

		/// <summary>
		/// Проигрывание файла
		/// </summary>
		/// <param name="fileName">Имя проигрываемого файла</param>
		/// <param name="number">Номер проигрываемого абонента</param>
		public void PlayFile(string fileName, string number)
		{
			// Wraps a single file in a one-element line array so it takes the same path as several
			// files.
			LineDescription[] lines = new LineDescription[1]{new LineDescription(fileName, number)};
			PlayFiles(lines);
		}

		/// <summary>
		/// Проигрывание файлов
		/// </summary>
		/// <param name="lines">Массив описателей проигрывания линий</param>
		public void PlayFiles(LineDescription[] lines)
		{
			try
			{
				// Stops any current playback and clears the play and hover state before the new
				// set is opened; Show makes the panel visible, and the bitmap is rebuilt if it was
				// dropped while hidden.
				ClosePlayer();
				Show();
				// Иницилазация проигрывателя
				m_LineCount = 0;
				m_Position = 0;
				DrawPlayIndicator(null, ControlState.None, true);

				// With null input the count stays 0, so the panel shows no line rows, sliders or
				// per-line download areas.
				if(lines != null)
				{
					m_LineCount = lines.Length;	// Количество линий для проигрывания
					string[] files = new string[m_LineCount];// Файлы для проигрывания
					for (int i=0; i<m_LineCount; i++)
					{
						files[i] = lines[i].FileName;
					}
					// The files are opened in array order, so line i is addressed as file i+1 in
					// Player_SetVolumeOfFile.
					PlayerCoreWrapper.Player_OpenFiles(files);		// Открытие файлов для проигрывания
					m_Duration = PlayerCoreWrapper.Player_Duration();		// Длительность проигрывания записи
					m_Lines = lines;
				}
				// A changed count changes the panel size, which raises OnResize and rebuilds the
				// bitmap; the line rows are then drawn again explicitly.
				RecalcLayout(true);
				DrawLinesInfo(null, true);
				// Resets the main device volume to 1.0, which SetVolume turns into 32768.
				SetVolume(-1, 1.0f);
			}
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.PlayFiles()", ex); }
		}

		/// <summary>
		/// Запуск проигрывания проигрывания
		/// </summary>
		public void StartPlay()
		{
			// Stopping first clears m_Playing, so OnPlay always takes its start branch instead of
			// toggling pause.
			OnStop();
			OnPlay();
			DrawPlayButton(null, ControlState.None, true);
		}

		/// <summary>
		/// Закрытие плеера
		/// </summary>
		internal void ClosePlayer()
		{
			// Stops the core and clears the state flags but does not hide or redraw; callers such
			// as PlayFiles and the close button handle visibility.
			PlayerCoreWrapper.Player_Stop();
			m_LineCount = 0;
			m_Paused = false;
			m_Playing = false;
			m_Highlighted = HitTestCtrl.None;
			m_Pressed = HitTestCtrl.None;
		}

		/// <summary>
		/// Обработчик события OnHandleCreated
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			if(Parent != null)
			{
				// Lets the panel follow the parent's bottom edge when the parent is resized.
				Parent.Resize += new EventHandler(Parent_Resize);
			}
            // Parent is known at this point, so a full layout can size the panel and place it
            // against the parent's bottom edge.
            try { RecalcLayout(true); }
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnHandleCreated()", ex); }
		}

		/// <summary>
		/// Обработчик события OnHandleDestroyed
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnHandleDestroyed(EventArgs e)
		{
            try { ClosePlayer(); }
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnHandleDestroyed()", ex); }
			if(Parent != null)
			{
				// Removing with a new delegate works because delegates compare equal when their
				// target and method match.
				Parent.Resize -= new EventHandler(Parent_Resize);
			}
			base.OnHandleDestroyed (e);
		}

        /// <summary>
        /// Обработчик события OnPaint
        /// </summary>
        /// <param name="pe">Параметры события</param>
        protected override void OnPaint(PaintEventArgs pe)
        {
            try
            {
                // The bitmap is created lazily after OnVisibleChanged dropped it, and RedrawAll
                // fills it before the first copy.
                if (m_Image == null)
                {
                    m_Image = new Bitmap(ClientSize.Width, ClientSize.Height, pe.Graphics);
                    RedrawAll(false);
                }
                // The bitmap has the client size, so the same rectangle serves as source and
                // destination and only the clipped part is copied.
                pe.Graphics.DrawImage(m_Image, pe.ClipRectangle, pe.ClipRectangle, GraphicsUnit.Pixel);
            }

            catch (Exception ex)
            {
                galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnPaint()", ex);
                // On failure the clip is filled with a system colour so no stale pixels stay on
                // screen.
                pe.Graphics.FillRectangle(SystemBrushes.AppWorkspace, pe.ClipRectangle);
            }
        }

		/// <summary>
		/// Обработчик события OnResize
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
            try
            {
                // false keeps RecalcLayout from setting Width, Height and Top again while a size
                // change is already in progress; it only recomputes the rectangles for the new
                // client size.
                RecalcLayout(false);
                if (m_Image != null)
                {
                    m_Image.Dispose();
                }
                // The old bitmap is released and a new one is built at the new client size from a
                // screen Graphics, then fully redrawn and shown.
                Graphics graphics = this.CreateGraphics();
                m_Image = new Bitmap(ClientSize.Width, ClientSize.Height, graphics);
                graphics.Dispose();
                RedrawAll(false);
                Invalidate();
            }
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnResize()", ex); }
		}

		/// <summary>
		/// Обработчик события OnMouseLeave
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave (e);
		}

		/// <summary>
		/// Обработчик события OnMouseUp
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);
			// Only the left button drives the controls.
			if((e.Button & MouseButtons.Left) == 0)
			{
				return;
			}

			// Releases the capture that OnMouseDown took.
			Capture = false;

			try
			{
                HitTestResult hitTest = new HitTestResult(e.X, e.Y);
				// The action of a pressed control fires only if the release also lands on it, so
				// pressing and then dragging off a button cancels it.
				HitTest(ref hitTest);
				switch(m_Pressed)
				{
					case HitTestCtrl.MinMax: if(hitTest.Ctrl == HitTestCtrl.MinMax) {OnMinMax();}
						DrawMinimizeButton(null, ControlState.None, true); break;
					case HitTestCtrl.Close:		
						DrawCloseButton(null, ControlState.None, true);
                        if (hitTest.Ctrl == HitTestCtrl.Close)
                        {
                            // Focus is handed back to the parent before hiding, and any failure of
                            // that step is ignored.
                            try { if (Parent != null) Parent.Focus(); }
                            catch { }

                            // Закрытие плеера
						    Hide();
						    ClosePlayer();
					    } break;
					case HitTestCtrl.Play:	if(hitTest.Ctrl == HitTestCtrl.Play) {OnPlay();}
						DrawPlayButton(null, ControlState.None, true); break;
					case HitTestCtrl.Stop:	if(hitTest.Ctrl == HitTestCtrl.Stop) {OnStop();}
						DrawStopButton(null, ControlState.None, true); break;
					case HitTestCtrl.Volume:
                        // The slider's bottom is m_PlayText.Y, because m_MainVolume.Y is
                        // m_PlayText.Y minus VolumeHeight. A release 28 pixels above it gives
                        // 1.5*28/56 = 0.75; points below the bottom give negative values, which
                        // SetVolume clamps to 0.
                        float vol = VolumeRange * (m_PlayText.Y - e.Y)/VolumeHeight;
                        SetVolume(m_VolumeIdx, vol);
						break;
					case HitTestCtrl.Download: DrawDownload(m_DownloadIdx, null, ControlState.None, true); break;
					case HitTestCtrl.Indicator: if(m_Playing)
							{
								m_SettingPos = false;
                                // Maps the cursor onto the inner bar, which starts 2 pixels inside
                                // and is Width-4 wide. With a 100-pixel inner bar, a release 50
                                // pixels in and a 60000 ms duration give 30000 ms; negative
                                // results become 0, and SetPos caps values above the duration.
                                double pos = m_Duration * (double)(e.X - (m_PlayIndicator.X + 2)) / (m_PlayIndicator.Width - 4);
								SetPos((pos < 0) ? 0 : (uint)pos);
							}
					break;
				}
				// Проверка выделения условий элемента управления
				m_Highlighted = hitTest.Ctrl;
				switch(m_Highlighted)
				{
					case HitTestCtrl.MinMax:	DrawMinimizeButton(null, ControlState.Highlighted, true); break;
					case HitTestCtrl.Close:		DrawCloseButton(null, ControlState.Highlighted, true); break;
					case HitTestCtrl.Play:		DrawPlayButton(null, ControlState.Highlighted, true); break;
					case HitTestCtrl.Stop:		DrawStopButton(null, ControlState.Highlighted, true); break;
					// hitTest.Value is -1 for the main slider or a line index, so the correct
					// slider is redrawn.
					case HitTestCtrl.Volume:	DrawVolume(hitTest.Value, null, ControlState.Highlighted, true); break;
					case HitTestCtrl.Download:	DrawDownload(hitTest.Value, null, ControlState.Highlighted, true); break;
					case HitTestCtrl.Indicator:	DrawPlayIndicator(null, ControlState.Highlighted, true); break;
				}
			}
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnMouseUp()", ex); }
		}

		/// <summary>
		/// Обработчик события OnMouseDown
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			base.OnMouseDown (e);

			// Presses of other mouse buttons are ignored, and capture is not taken for them.
			if((e.Button & MouseButtons.Left) == 0)
			{
				return;
			}
			// Capture keeps moves and the release routed to this control even when the cursor
			// leaves it during a drag.
			Capture = true;

			try
			{
                // Сброс выделенного элемента управления
				switch(m_Highlighted)
				{
					case HitTestCtrl.MinMax:	DrawMinimizeButton(null, ControlState.None, true); break;
					case HitTestCtrl.Close:		DrawCloseButton(null, ControlState.None, true); break;
					case HitTestCtrl.Play:		DrawPlayButton(null, ControlState.None, true); break;
					case HitTestCtrl.Stop:		DrawStopButton(null, ControlState.None, true); break;
					case HitTestCtrl.Volume:	DrawVolume(m_VolumeIdx, null, ControlState.None, true); break;
					case HitTestCtrl.Download:  DrawDownload(m_DownloadIdx, null, ControlState.None, true); break;
					case HitTestCtrl.Indicator:	DrawPlayIndicator(null, ControlState.None, true); break;
				}
				m_Highlighted = HitTestCtrl.None;

                // Проверка нажатия условий элемента управления
                HitTestResult hitTest = new HitTestResult(e.X, e.Y);
				// m_Pressed is what OnMouseMove uses for dragging and what OnMouseUp uses to
				// decide whether to fire.
				m_Pressed = HitTest(ref hitTest);
				switch(m_Pressed)
				{
					case HitTestCtrl.MinMax:	DrawMinimizeButton(null, ControlState.Pressed, true); break;
					case HitTestCtrl.Close:		DrawCloseButton(null, ControlState.Pressed, true); break;
					case HitTestCtrl.Play:		DrawPlayButton(null, ControlState.Pressed, true); break;
					case HitTestCtrl.Stop:		DrawStopButton(null, ControlState.Pressed, true); break;
					// Volume changes at the press itself and keeps following the cursor in
					// OnMouseMove until the release.
					case HitTestCtrl.Volume:    
						float vol = VolumeRange * (m_PlayText.Y - e.Y)/VolumeHeight;
						SetVolume(m_VolumeIdx, vol); 
						break;
					case HitTestCtrl.Download:	DrawDownload(m_DownloadIdx, null, ControlState.Pressed,true); break;
					case HitTestCtrl.Indicator:	
						// Seeking only starts while playing; the new position is applied on
						// release, and until then the bar only follows the cursor.
						if(m_Playing)
						{
							m_SettingPos = true;
						}
						break;
				}
			}
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnMouseDown()", ex); }
		}

		/// <summary>
		/// Обработчик события OnMouseMove
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
			try
			{
				// While the button is held, volume is updated continuously and the seek bar is
				// redrawn at the cursor; hover tracking is suspended.
				if(Capture)
				{
					if(m_Pressed == HitTestCtrl.Volume)
					{
						float vol = VolumeRange * (m_PlayText.Y - e.Y)/VolumeHeight;
						SetVolume(m_VolumeIdx, vol); 
					}
					else if(m_Pressed == HitTestCtrl.Indicator)
					{
						if(m_Playing)
						{
							DrawPlayIndicator(null, ControlState.Pressed, true);
						}
					}
				}
				else
				{
                    HitTestResult hitTest = new HitTestResult(e.X, e.Y);
                    // Redraws only when the control under the cursor changes, or when the cursor
                    // moves from one volume slider to another, since both are Volume with
                    // different values.
                    if( m_Highlighted != HitTest(ref hitTest) || ((m_Highlighted == HitTestCtrl.Volume) && (m_VolumeIdx != hitTest.Value)) )
					{
						switch(m_Highlighted)
						{
							case HitTestCtrl.MinMax:	DrawMinimizeButton(null, ControlState.None, true); break;
							case HitTestCtrl.Close:		DrawCloseButton(null, ControlState.None, true); break;
							case HitTestCtrl.Play:		DrawPlayButton(null, ControlState.None, true); break;
							case HitTestCtrl.Stop:		DrawStopButton(null, ControlState.None, true); break;
							case HitTestCtrl.Volume:	DrawVolume(m_VolumeIdx, null, ControlState.None, true); break;
							case HitTestCtrl.Download:	DrawDownload(m_DownloadIdx, null, ControlState.None, true); break;
							case HitTestCtrl.Indicator:	DrawPlayIndicator(null, ControlState.None, true); break;
						}
						m_Highlighted = hitTest.Ctrl;
						switch(m_Highlighted)
						{
							case HitTestCtrl.MinMax:	DrawMinimizeButton(null, ControlState.Highlighted, true); break;
							case HitTestCtrl.Close:		DrawCloseButton(null, ControlState.Highlighted, true); break;
							case HitTestCtrl.Play:		DrawPlayButton(null, ControlState.Highlighted, true); break;
							case HitTestCtrl.Stop:		DrawStopButton(null, ControlState.Highlighted, true); break;
							// This is the only place the active slider and download indices
							// change.
							case HitTestCtrl.Volume:	m_VolumeIdx = hitTest.Value;DrawVolume(m_VolumeIdx, null, ControlState.Highlighted, true); break;
							case HitTestCtrl.Download:	m_DownloadIdx = hitTest.Value;DrawDownload(m_DownloadIdx, null, ControlState.Highlighted, true); break;
							case HitTestCtrl.Indicator:	DrawPlayIndicator(null, ControlState.Highlighted, true); break;
						}
					}
				}
			}
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnMouseMove()", ex); }
		}

		/// <summary>
		/// Обработчик события Двойного щелчка мыши
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick (e);
			try
			{
				// Double-click events carry no coordinates, so the current cursor position is
				// converted to client space.
				Point pt = PointToClient(Control.MousePosition);
                HitTestResult hitTest = new HitTestResult(pt.X, pt.Y);
				HitTestCtrl ctrl = HitTest(ref hitTest);
				// Only a double-click on an empty area collapses or expands the panel;
				// double-clicks on controls are ignored here.
				if(ctrl == HitTestCtrl.None)
				{
					OnMinMax();
				}
			}

            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnDoubleClick()", ex); }
		}

		/// <summary>
		/// Обработчик события OnFontChanged
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged (e);
            // All text depends on Font, so the whole bitmap is redrawn and shown.
            try { RedrawAll(true); }
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.OnFontChanged()", ex); }
		}

		/// <summary>
		/// Обработчик события OnVisibleChanged
		/// </summary>
		/// <param name="e">Параметры события</param>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			// The bitmap is freed while hidden; OnPaint creates and fills a new one the next time
			// the control is painted.
			if(!Visible)
			{
				if(m_Image != null)
				{
					m_Image.Dispose();
					m_Image = null;
				}
			}
		}

		/// <summary>
		/// Перерисовка кнопки закрытия плеера
		/// </summary>
		/// <param name="ge">Взможно null - тогда берется из рисунка</param>
		/// <param name="state">Признак того, что происходит на кнопкой</param>
		/// <param name="update">Признак перерисовки контрола</param>
		private void DrawCloseButton(Graphics ge, ControlState state, bool update)
		{
			// Like every Draw* method, this one does nothing until the bitmap exists.
			if(m_Image == null)
			{
				return;
			}

			// When a Graphics is passed in, as from RedrawAll, it is used and left open; otherwise
			// one is opened on the bitmap here and disposed at the end.
			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}

			// Инициализация параметров рисования
			bool highlighted = (state == ControlState.Highlighted)? true : false;
			bool pressed = (state == ControlState.Pressed)? true : false;
			SolidBrush background = new SolidBrush(this.BackColor);
			SolidBrush foreBrush = new SolidBrush((highlighted) ? m_HighlightColor : ForeColor);
			StringFormat format = new StringFormat();
			// The button glyph is the character r in the Marlett symbol font at 8 pixels, centred
			// in the 12x12 button rectangle.
			Font font = new Font("Marlett", 8, GraphicsUnit.Pixel);

			// Выравнивание текста по центру --------------------------------
			format.Alignment=StringAlignment.Center;
			format.LineAlignment=StringAlignment.Center;
			graph.TextRenderingHint = CGraphic.TextRenderingHint;

			// Закрашивание фона
			graph.FillRectangle(background, m_CloseButton);

			// Вывод буквы
			graph.DrawString("r", font, (pressed)? Brushes.DarkOliveGreen : foreBrush, m_CloseButton, format);

			// Освобождение занятых ресурсов
			font.Dispose();
			background.Dispose();
			foreBrush.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				// Only the button area is marked dirty, so OnPaint copies just that part of the
				// bitmap.
				Invalidate(m_CloseButton);
			}
		}

		/// <summary>
		/// Перерисовка кнопки сворачивания плеера
		/// </summary>
		/// <param name="ge">Взможно null - тогда берется из рисунка</param>
		/// <param name="state">Признак того, что происходит на кнопкой</param>
		/// <param name="update">Признак перерисовки контрола</param>
		private void DrawMinimizeButton(Graphics ge, ControlState state, bool update)
		{
			if(m_Image == null)
			{
				return;
			}

			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}
			// Инициализация параметров рисования
			bool highlighted = (state == ControlState.Highlighted)? true : false;
			bool pressed = (state == ControlState.Pressed)? true : false;
			SolidBrush background = new SolidBrush(this.BackColor);
			SolidBrush foreBrush = new SolidBrush((highlighted) ? m_HighlightColor : ForeColor);

			// Закрашивание фона
			int xMiddle = m_MinMaxButton.X + (m_MinMaxButton.Width - 7)/2;
			int yMiddle = m_MinMaxButton.Y + (m_MinMaxButton.Height - 7)/2;
			Point[] points = new Point[3];
			
			// In full view the triangle points down; in the collapsed view it points up.
			if(m_FullView)
			{
				points[0] = new Point(xMiddle, yMiddle);
				points[1] = new Point(xMiddle + 8, yMiddle);
				points[2] = new Point(xMiddle + 4, yMiddle + 7);
			}
			else
			{
				points[0] = new Point(xMiddle, yMiddle+7);
				points[1] = new Point(xMiddle + 8, yMiddle+7);
				points[2] = new Point(xMiddle + 4, yMiddle);
			}
			graph.FillRectangle(background, m_MinMaxButton);
			graph.FillPolygon((pressed)? Brushes.DarkOliveGreen : foreBrush, points, FillMode.Winding);

			// Освобождение занятых ресурсов
			background.Dispose();
			foreBrush.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				Invalidate(m_MinMaxButton);
			}
		}

		/// <summary>
		/// Рисование границы окна
		/// </summary>
		/// <param name="ge">Взможно null - тогда берется из рисунка</param>
		/// <param name="update">Признак перерисовки контрола</param>
		private void DrawBorder(Graphics ge, bool update)
		{
			if(m_Image == null)
			{
				return;
			}
			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}

			// Инициализация параметров рисования
			Pen darkBorderPen = new Pen(m_LineColor, 4);
			Pen lightBorderPen = new Pen(this.ForeColor, 1);

			// Внешняя граница
			Rectangle rectangle = new Rectangle(0, 0, Diameter, Diameter);
			graph.DrawArc(darkBorderPen, rectangle, 180, 90);
			graph.DrawLine(darkBorderPen, Radius, 0, Width - Radius, 0);
			rectangle.Offset(Width - Diameter - 1, 0);
			graph.DrawArc(darkBorderPen, rectangle, 270, 90);
			graph.DrawLine(darkBorderPen, Width - 1, Radius, Width - 1, Height-1);
			graph.DrawLine(darkBorderPen, 0, Height-1, 0, Radius);

			// Внутренняя граница
			darkBorderPen.Color = Color.White;
			darkBorderPen.Width = 1;
			rectangle.X = BorderWidth;
			rectangle.Y = BorderWidth;
			rectangle.Width = CutDiameter;
			rectangle.Height = CutDiameter;
			int xRight = Width - BorderWidth*2;
			graph.DrawArc(darkBorderPen, rectangle, 180, 90);
			graph.DrawLine(darkBorderPen, CutRadius, BorderWidth, xRight - CutRadius + 1, BorderWidth);
			rectangle.Offset(xRight - CutDiameter - 1, 0);
			graph.DrawArc(darkBorderPen, rectangle, 270, 90);
			graph.DrawLine(darkBorderPen, Width - BorderWidth - 1, CutRadius, Width - BorderWidth - 1, Height-1);
			graph.DrawLine(darkBorderPen, BorderWidth, Height-1, BorderWidth, CutRadius);

			// Освобождение занятых ресурсов
			darkBorderPen.Dispose();
			lightBorderPen.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				// The border spans the whole control, so everything is invalidated.
				Invalidate(ClientRectangle);
			}
		}

		#region Перерисовка игрового поля ----------------------

		/// <summary>
		/// Перерисовка кнопки проигрывания
		/// </summary>
		/// <param name="ge">Взможно null - тогда берется из рисунка</param>
		/// <param name="state">Признак того, что происходит на кнопкой</param>
		/// <param name="update">Признак перерисовки контрола</param>
		private void DrawPlayButton(Graphics ge, ControlState state, bool update)
		{
			if(m_Image == null)
			{
				return;
			}

			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}

			// Инициализация параметров рисования
			bool highlighted = (state == ControlState.Highlighted)? true : false;
			bool pressed = (state == ControlState.Pressed)? true : false;
			SolidBrush foreBrush = new SolidBrush((highlighted) ? m_HighlightColor : ForeColor);
			SolidBrush backBrush = new SolidBrush(this.BackColor);
			Pen foreBorderPen = new Pen(foreBrush, 3);
			Pen darkBorderPen = new Pen(m_LineColor, 2);
			Pen pressedBorderPen = new Pen(Color.DarkOliveGreen, 3);

			// Закрашивание фона
			Rectangle rectangle = m_PlayButton;
			rectangle.Inflate(3, 3);
			graph.FillRectangle(backBrush, rectangle);

			// Рисование кнопки и границ вокруг кнопки
			rectangle.Inflate(-2, -2);
			graph.DrawEllipse(darkBorderPen, rectangle);
			rectangle.Inflate(-3, -3);
			graph.FillEllipse(Brushes.White, rectangle);
			graph.DrawEllipse(darkBorderPen, rectangle);
			rectangle.Inflate(2, 2);
			graph.DrawEllipse(foreBorderPen, rectangle);

			// A triangle is drawn when stopped or paused and two bars while playing, so the flags
			// must be changed before this method runs.
			if(!m_Playing)
			{
				Point[] p = new Point[3];
				p[0].X = m_PlayButton.Left + 9;	p[0].Y = m_PlayButton.Top + 8;
				p[1].X = m_PlayButton.Left + 17;p[1].Y = m_PlayButton.Top + 12;
				p[2].X = m_PlayButton.Left + 9;	p[2].Y = m_PlayButton.Top + 16;
				graph.FillPolygon((pressed)? Brushes.DarkOliveGreen : foreBrush, p, FillMode.Winding);
			}
			else if(m_Paused)
			{
				Point[] p = new Point[3];
				p[0].X = m_PlayButton.Left + 9;	p[0].Y = m_PlayButton.Top + 8;
				p[1].X = m_PlayButton.Left + 17;p[1].Y = m_PlayButton.Top + 12;
				p[2].X = m_PlayButton.Left + 9;	p[2].Y = m_PlayButton.Top + 16;
				graph.FillPolygon((pressed)? Brushes.DarkOliveGreen : foreBrush, p, FillMode.Winding);
			}
			else
			{
				foreBorderPen.Width = 3;
				graph.DrawLine((pressed)? pressedBorderPen : foreBorderPen, m_PlayButton.Left + 9, m_PlayButton.Top + 8,
					m_PlayButton.Left + 9, m_PlayButton.Top + 16);
				graph.DrawLine((pressed)? pressedBorderPen : foreBorderPen, m_PlayButton.Left + 15, m_PlayButton.Top + 8,
					m_PlayButton.Left + 15, m_PlayButton.Top + 16);
			}

			// Освобождение занятых ресурсов
			darkBorderPen.Dispose();
			pressedBorderPen.Dispose();
			foreBorderPen.Dispose();
			foreBrush.Dispose();
			backBrush.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				// Here rectangle is back at the button size, and growing it by 3 covers the
				// 30-pixel area cleared above.
				rectangle.Inflate(3, 3);
				Invalidate(rectangle);
			}
		}

		/// <summary>
		/// Перерисовка кнопки остановки
		/// </summary>
		/// <param name="ge">Взможно null - тогда берется из рисунка</param>
		/// <param name="state">Признак того, что происходит на кнопкой</param>
		/// <param name="update">Признак перерисовки контрола</param>
		private void DrawStopButton(Graphics ge, ControlState state, bool update)
		{
			if(m_Image == null)
			{
				return;
			}

			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}

			// Инициализация параметров рисования
			bool highlighted = (state == ControlState.Highlighted)? true : false;
			bool pressed = (state == ControlState.Pressed)? true : false;
			SolidBrush foreBrush = new SolidBrush((highlighted) ? m_HighlightColor : ForeColor);
			SolidBrush backBrush = new SolidBrush(this.BackColor);
			Pen foreBorderPen = new Pen(foreBrush, 3);
			Pen darkBorderPen = new Pen(m_LineColor, 2);

			// Закрашивание фона
			Rectangle rectangle = m_StopButton;
			// The stop button rings trace as 30, 26, 18 and 22 pixels; the Inflate(4,4) at the end
			// brings the dirty area back to 30.
			rectangle.Inflate(3, 3);
			graph.FillRectangle(backBrush, rectangle);

			// Рисование кнопки и границ вокруг кнопки
			rectangle.Inflate(-2, -2);
			graph.DrawEllipse(darkBorderPen, rectangle);
			rectangle.Inflate(-4, -4);
			graph.FillEllipse(Brushes.White, rectangle);
			graph.DrawEllipse(darkBorderPen, rectangle);
			rectangle.Inflate(2, 2);
			graph.DrawEllipse(foreBorderPen, rectangle);

			// Fills a 6x6 square starting 9 pixels in from the button's left edge.
			graph.FillRectangle((pressed)? Brushes.DarkOliveGreen : foreBrush, 
				m_StopButton.X + 9, m_PlayButton.Y + 9, 6, 6);

			// Освобождение занятых ресурсов
			foreBorderPen.Dispose();
			darkBorderPen.Dispose();
			foreBrush.Dispose();
			backBrush.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				rectangle.Inflate(4, 4);
				Invalidate(rectangle);
			}
		}

		/// <summary>
		/// Отрисовка индикатора играемого файла
		/// </summary>
		/// <param name="ge">Взможно null - тогда берется из рисунка</param>
		/// <param name="state">Выделен на курсор</param>
		/// <param name="update">Признак перерисовки контрола</param>
		private void DrawPlayIndicator(Graphics ge, ControlState state, bool update)
		{
			if(m_Image == null)
			{
				return;
			}

			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}

			// Инициализация параметров рисования
			bool highlighted = (state == ControlState.Highlighted)? true : false;
			SolidBrush backgroundBrush = new SolidBrush(this.BackColor);
			SolidBrush foreBrush = new SolidBrush((highlighted) ? m_HighlightColor : ForeColor);
			Pen whitePen = new Pen(foreBrush, 1);
			Pen edgePen = new Pen(m_LineColor, 2);
			SolidBrush textBrush = new SolidBrush(m_TextColor);
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Near;
			format.LineAlignment = StringAlignment.Center;

			// Закрашивание фона индикатора
			graph.FillRectangle(backgroundBrush, m_PlayIndicator);
			graph.DrawRectangle(edgePen, m_PlayIndicator);

			// Прямоугольник-граница
			m_PlayIndicator.Inflate(-1, -1);
			graph.DrawRectangle(whitePen, m_PlayIndicator);

			// Закрашивание внутренней части часов
			m_PlayIndicator.Inflate(-1, -1);
			graph.FillRectangle(Brushes.White, m_PlayIndicator);

			m_PlayIndicator.Inflate(2, 2);

			// Times are built as mm:ss, with hours only when non-zero. For example, 65000 ms
			// becomes 650000000 ticks and prints as 01:05, and 3723000 ms prints as 01:02:03.
			StringBuilder play = new StringBuilder(100);
			TimeSpan span = new TimeSpan(m_Position*10000L);
			if(span.Hours > 0)
			{
				play.Append(span.Hours.ToString("00:"));
			}
			play.Append(span.Minutes.ToString("00:") + span.Seconds.ToString("00") + " / ");
			span = new TimeSpan(m_Duration*10000L);
			if(span.Hours > 0)
			{
				play.Append(span.Hours.ToString("00:"));
			}
			play.Append(span.Minutes.ToString("00:") + span.Seconds.ToString("00"));
			
			int position = 0;
			// The filled width is in pixels of the inner bar. While dragging it is the cursor's
			// offset; otherwise it is the played fraction, so with a 100-pixel inner bar, 30000 of
			// 60000 ms fills 50 pixels.
			if(m_SettingPos)
			{
				position = PointToClient(Cursor.Position).X - (m_PlayIndicator.X + 2);
			}
			else
			{
				position = (int)((m_PlayIndicator.Width-4)*(float)m_Position/m_Duration);
			}
			// Clamps the fill to 0..Width-4, so dragging past either end never draws outside the
			// bar.
			if(position < 0)
			{
				position = 0;
			}
			if(position > m_PlayIndicator.Width - 4)
			{
				position = m_PlayIndicator.Width-4;
			}
			graph.FillRectangle(foreBrush, m_PlayIndicator.X + 2, m_PlayIndicator.Y + 2, position,  m_PlayIndicator.Height - 4);

			Trace.WriteLine("Position : " + m_Position);

			// The time text goes into its own strip and is cleared first so shorter text leaves no
			// remnants.
			graph.FillRectangle(backgroundBrush, m_PlayText);
			graph.DrawString(play.ToString(), Font, textBrush, m_PlayText, format);

			// Освобождение занятых ресурсов
			textBrush.Dispose();
			whitePen.Dispose();
			edgePen.Dispose();
			foreBrush.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				// Both the bar and the time text change, so their union is invalidated.
				Rectangle refresh = Rectangle.Union(m_PlayIndicator, m_PlayText);
				Invalidate(refresh);
			}
		}

		/// <summary>
		/// Draws one vertical volume slider: idx -1 is the main device volume and any other value
		/// is that line's volume. It draws nothing in the collapsed view.
		/// </summary>
		private void DrawVolume(int idx, Graphics ge, ControlState state, bool update)
		{
			if(m_Image == null)
			{
				return;
			}
			if(!m_FullView)
			{
				return;
			}
			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;

			// Инициализация параметров рисования
			SolidBrush textBrush = new SolidBrush(m_TextColor);
			SolidBrush higlightBrush = new SolidBrush(m_HighlightColor);
			SolidBrush foreBrush = new SolidBrush(ForeColor);
			SolidBrush backBrush = new SolidBrush(this.BackColor);
			Pen foreBorderPen = new Pen(foreBrush, 2);
			Pen pressedBorderPen = new Pen(higlightBrush, 2);
			Pen darkBorderPen = new Pen(m_LineColor, 2);
			// rectangle is the label cell in the text row under the slider, taking its Y and
			// height from m_PlayText; rect is the slider area itself.
			Rectangle rectangle = (idx == -1)? m_MainVolume : m_Lines[idx].Place;
			rectangle.Y = m_PlayText.Y;
			rectangle.Height = m_PlayText.Height;
			Rectangle rect = (idx == -1)? m_MainVolume : m_Lines[idx].Place;

			// Закрашивание фона
			graph.FillRectangle(backBrush, rect);
			graph.FillRectangle(backBrush, rectangle);
			// The highlight colour is used only when the state is Highlighted and this slider is
			// the one last hovered.
			bool pressed = (state == ControlState.Highlighted) && (idx == m_VolumeIdx);
			graph.DrawLine((pressed)? pressedBorderPen : darkBorderPen, 
				rect.X + 16, rect.Y, rect.X + 16, rect.Bottom);

			// Converts volume to a fill height. For a 56-pixel slider the unit is 56/1.5, about
			// 37.3 pixels, so 1.0 fills 37 pixels, volInt is 19, and the 6-pixel bar runs from
			// Y+19 to the bottom.
			double unit = (rect.Height/(double)VolumeRange);
			ushort playerVol = 32768;
			PlayerCoreWrapper.Player_GetDeviceVolume(ref playerVol);
			// The main slider reads the device volume from the core and divides it by 32767, so
			// 32768 shows as just over 1.0; line sliders use their stored volume.
			float volFloat = (idx == -1)? playerVol/32767.0f : m_Lines[idx].Volume;
			if(volFloat > VolumeRange)
			{
				volFloat = VolumeRange;
			}
			else if(volFloat < 0.0f)
			{
				volFloat = 0.0f;
			}
			int volInt = rect.Height - (int)(volFloat*unit);
			graph.FillRectangle((pressed)? higlightBrush : foreBrush, 
				rect.X + 16 - 3, rect.Y + volInt, 6, rect.Height-volInt);

			// The main slider's label is a fixed string, and each line slider's label is the №
			// sign with the 1-based line number.
			graph.DrawString((idx == -1)? "Bce" : "№" + (idx+1).ToString(), Font, textBrush, rectangle, format);

			// Освобождение занятых ресурсов
			foreBorderPen.Dispose();
			pressedBorderPen.Dispose();
			darkBorderPen.Dispose();
			textBrush.Dispose();
			higlightBrush.Dispose();
			foreBrush.Dispose();
			backBrush.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				Invalidate(rect);
			}
		}

		/// <summary>
		/// Draws a download area as a diagonal stroke across its cell in the text row, with the
		/// highlight colour when it is the hovered one; nothing is drawn in the collapsed view.
		/// </summary>
		private void DrawDownload(int idx, Graphics ge, ControlState state, bool update)
		{
			if(m_Image == null)
			{
				return;
			}
			if(!m_FullView)
			{
				return;
			}
			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}
			// Инициализация параметров рисования
			SolidBrush higlightBrush = new SolidBrush(m_HighlightColor);
			SolidBrush foreBrush = new SolidBrush(ForeColor);
			SolidBrush backBrush = new SolidBrush(this.BackColor);
			Pen foreBorderPen = new Pen(foreBrush, 2);
			Pen pressedBorderPen = new Pen(higlightBrush, 2);
			Pen darkBorderPen = new Pen(m_LineColor, 2);

			bool pressed = (state == ControlState.Highlighted && idx == m_DownloadIdx);
			// idx -1 selects the main download area; any other value selects that line's
			// rectangle, moved down into the text row.
			Rectangle rectangle = (idx == -1)? m_MainDownload : m_Lines[idx].DownloadPlace;
			rectangle.Y = m_PlayText.Y;
			rectangle.Height = m_PlayText.Height;
			// Закрашивание фона
			graph.FillRectangle(backBrush, rectangle);
			graph.DrawLine((pressed)? pressedBorderPen : darkBorderPen, 
				rectangle.X, rectangle.Y, rectangle.Right, rectangle.Bottom);

			// Освобождение занятых ресурсов
			foreBorderPen.Dispose();
			pressedBorderPen.Dispose();
			darkBorderPen.Dispose();
			higlightBrush.Dispose();
			foreBrush.Dispose();
			backBrush.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				Invalidate(rectangle);
			}
		}


		/// <summary>
		/// Отрисовка строк информации линий
		/// </summary>
		/// <param name="ge">Взможно null - тогда берется из рисунка</param>
		/// <param name="update">Признак перерисовки контрола</param>
		private void DrawLinesInfo(Graphics ge, bool update)
		{
			// Writes the caption and one row per line, giving the label and 1-based index in the
			// number colour and the line's Number in the text colour; nothing is drawn in the
			// collapsed view.
			if(!m_FullView || m_Image == null)
			{
				return;
			}
			Graphics graph = ge;
			if(graph == null)
			{
				graph = Graphics.FromImage(m_Image);
				graph.SmoothingMode = SmoothingMode.AntiAlias;
				graph.TextRenderingHint = CGraphic.TextRenderingHint;
			}
			// Инициализация параметров рисования
			SolidBrush background = new SolidBrush(this.BackColor);
			SolidBrush textBrush = new SolidBrush(m_TextColor);
			SolidBrush numberBrush = new SolidBrush(m_NumberColor);

			// Закрашивание фона строк
			graph.FillRectangle(background, 16, 16, 156, 16 + 16*m_LineCount);

			Rectangle rectangleNumber = new Rectangle(16, 16, 150, 16);
			graph.DrawString(m_Caption, Font, textBrush, rectangleNumber, galriTra.ClientStatic.SF_NearCenter_dots);

			// Line rows start one row below the caption and 8 pixels further right, and the number
			// text is shifted VolumeHeight (56) pixels right of the label, so with two lines the
			// rows sit at y 32 and 48.
			rectangleNumber.Offset(8, 16);
			Rectangle rectangleText = rectangleNumber;
			rectangleText.Offset(VolumeHeight, 0);
			
			for(int index = 1; index <= m_LineCount; index++)
			{
				graph.DrawString(m_FileCaption + " " + index.ToString() + ':', Font, numberBrush, rectangleNumber, galriTra.ClientStatic.SF_NearCenter_dots);
				graph.DrawString(m_Lines[index - 1].Number, Font, textBrush, rectangleText, galriTra.ClientStatic.SF_NearCenter_dots);
				
				rectangleText.Offset(0, 16);
				rectangleNumber.Offset(0, 16);
			}

			// Освобождение занятых ресурсов
			numberBrush.Dispose();
			textBrush.Dispose();
			background.Dispose();

			if(ge == null)
			{
				graph.Dispose();
			}
			if(update)
			{
				Invalidate(new Rectangle(16, 16, 156, 16 + 16*m_LineCount));
			}
		}

		#endregion Перерисовка игрового поля ----------------------

		#region Обработка событий ---------------------

		/// <summary>
		/// Обработка события сворачивания\восстановления окна плеера
		/// </summary>
		private void OnMinMax()
		{
			// Toggling the view changes the panel height, which raises OnResize and redraws
			// everything for the new layout.
			m_FullView = !m_FullView;
			RecalcLayout(true);
		}

		/// <summary>
		/// Обработка события проигрывания записи
		/// </summary>
		private void OnPlay()
		{
			// While playing, the button toggles between pause and resume; otherwise playback
			// starts with the stored handlers so the core can report progress and completion.
			if(m_Playing)
			{
				if(m_Paused)
				{
					Continue();
				}
				else
				{
					Pause();
				}
			}
			else
			{
				// Проигрывание записей
				PlayerCoreWrapper.Player_Play("", false, m_FileDoneHandler, m_ProgressHandler);
				m_Playing = true;
				m_Paused = false;
				// Invalidate only recopies the bitmap; callers redraw the play button afterwards
				// so the new glyph is actually painted.
				Invalidate();
			}
		}

		/// <summary>
		/// Обработка события приостановки записи
		/// </summary>
		private void Pause()
		{
			m_Paused = true;
			PlayerCoreWrapper.Player_Pause();
			Invalidate();
		}

		/// <summary>
		/// Обработка события продолжения записи
		/// </summary>
		private void Continue()
		{
			// Resuming calls the same play entry point with the same handlers as a fresh start.
			PlayerCoreWrapper.Player_Play("", false, m_FileDoneHandler, m_ProgressHandler);
			m_Paused = false;
			Invalidate();
		}

		/// <summary>
		/// Обработка события останова записи
		/// </summary>
		private void OnStop()
		{
			// The flags are cleared before the button is redrawn so it shows the play triangle,
			// and the position is zeroed before the indicator is drawn.
			m_Paused = false;
			m_Playing = false;
			DrawPlayButton(null, ControlState.None, true);
			PlayerCoreWrapper.Player_Stop();
			m_Position = 0;
			DrawPlayIndicator(null, ControlState.None, true);
		}

		/// <summary>
		/// Обработка события завершения проигрывания
		/// </summary>
		void Player_PlayDone()
		{
			// Runs on the control's thread through BeginInvoke. It resets the play state and the
			// display, then raises PlayDone for subscribers.
			try
			{
				// Запись проигрывания завершена
				m_Playing = false;
				m_Paused = false;
				m_Position = 0;
				DrawPlayButton(null, ControlState.None, true);
				DrawPlayIndicator(null, ControlState.None, true);
				if(PlayDone != null)
				{
					PlayDone(this, System.EventArgs.Empty);
				}
			}
            catch (Exception ex) { galriTra.ClientStatic.Log("lanvariaMediaPlayer.Player_PlayDone()", ex); }
		}

		/// <summary>
		/// Определение попадания курсора мыши в пределы элемента управления панелью
		/// </summary>
		/// <param name="hitTest">Координаты проверяемой точки и результат проверки</param>
		/// <returns>HitTestCtrl</returns>
		private HitTestCtrl HitTest(ref HitTestResult hitTest)
		{
			// Tests the rectangles in a fixed order and stops at the first hit: close, minimize,
			// play, stop, indicator, main slider, main download, then each line's slider before
			// its download area.
			hitTest.Value = 0;
			hitTest.Ctrl = HitTestCtrl.None;
			if(m_CloseButton.Contains(hitTest.Point))
			{
				hitTest.Ctrl = HitTestCtrl.Close;
			}
			else if(m_MinMaxButton.Contains(hitTest.Point))
			{
				hitTest.Ctrl = HitTestCtrl.MinMax;
			}
			else if(m_PlayButton.Contains(hitTest.Point))
			{
				hitTest.Ctrl = HitTestCtrl.Play;
			}
			else if(m_StopButton.Contains(hitTest.Point))
			{
				hitTest.Ctrl = HitTestCtrl.Stop;
			}
			else if(m_PlayIndicator.Contains(hitTest.Point))
			{
				hitTest.Ctrl = HitTestCtrl.Indicator;
			}
			else if(m_MainVolume.Contains(hitTest.Point))
			{
				// The main slider and main download area report -1, which SetVolume and the Draw*
				// methods read as the main target.
				hitTest.Value = -1;
				hitTest.Ctrl = HitTestCtrl.Volume;
			}
			else if(m_MainDownload.Contains(hitTest.Point))
			{
				hitTest.Value = -1;
				hitTest.Ctrl = HitTestCtrl.Download;
			}
			else
			{
				for(int line = 0; line < m_LineCount; line++)
				{
					if(m_Lines[line].Place.Contains(hitTest.Point))
					{
						hitTest.Ctrl = HitTestCtrl.Volume;
						hitTest.Value = line;
						break;
					}
					else if(m_Lines[line].DownloadPlace.Contains(hitTest.Point))
					{
						hitTest.Ctrl = HitTestCtrl.Download;
						hitTest.Value = line;
						break;
					}
				}
			}
			return hitTest.Ctrl;
		}

		#endregion Обработка событий ---------------------

		/// <summary>
		/// Обработка события изменения размеров родительского окна
		/// </summary>
		/// <param name="sender">Источник события</param>
		/// <param name="e">Параметры события события</param>
		private void Parent_Resize(object sender, EventArgs e)
		{
			// Keeps the panel at its glue distance from the bottom when the parent's size changes.
			RecalcLayout(true);
		}

		/// <summary>
		/// Перерасчет расположения элементов управления виджетом
		/// </summary>
		/// <param name="resize">Произошло изменение размеров виджета</param>
		private void RecalcLayout(bool resize)
		{
			// With resize, the panel size and Region are recomputed and the panel is moved;
			// without it, only the control rectangles are laid out again.
			if(resize)
			{
				if(Parent != null)
				{
					Parent.SuspendLayout();
					SuspendLayout();
				}

				// Вычисление необходимых размеров окна
				int width = 260 + m_LineCount*VolumeWidth + VolumeWidth + 16;
				int heigth = 72;

				int lineHeight = 0;
				// In full view, the line area is the larger of the text rows (16+16n) and the
				// slider height (56), plus 16. With two lines that gives 48, raised to 56, plus 16
				// = 72, so the height is 144; the collapsed height is 72.
				if(m_FullView)
				{
					lineHeight = 16 + 16*m_LineCount;
					if(lineHeight < VolumeHeight)
					{
						lineHeight = VolumeHeight;
					}
					lineHeight += 16;
				}
				heigth += lineHeight;

				// Вычисление необходимых размеров окна
				if(width != Width || heigth != Height)
				{
					Width = width;
					Height = heigth;

					// The Region outline has CutRadius arcs at the top corners and square bottom
					// corners, so the areas outside the arcs are clipped away.
					Rectangle rectangle = new Rectangle(0, 0, CutDiameter, CutDiameter);
					GraphicsPath path = new GraphicsPath(FillMode.Winding);
					path.StartFigure();

					path.AddArc(rectangle, 180, 90);
					path.AddLine(CaptionIdent, 0, Width - CutRadius - 1, 0);
					rectangle.Offset(Width - CutDiameter, 0);
					path.AddArc(rectangle, 270, 90);
					path.AddLine(Width, CaptionIdent, Width, Height - CutRadius - 1);
					rectangle.Offset(0, Height - 1);
					path.AddLine(Width - 1, Height - 1, 0, Height-1);
					path.AddLine(0, Height-1, 0, CaptionIdent);
					path.CloseFigure();
					
					Region = new Region(path);
				}

				if(Parent != null)
				{
					// Places the bottom edge m_ParentGlue pixels above the parent's bottom; layout
					// is suspended and resumed only when a parent exists.
					Top = Parent.ClientSize.Height - (m_ParentGlue + Height);
					Parent.ResumeLayout();
					ResumeLayout();
				}
			}

			// Положение кнопки закрытия плеера
			m_CloseButton.X = ClientSize.Width - CaptionWidth - CaptionIdent;
			m_CloseButton.Y = CaptionIdent;
			m_CloseButton.Width = CaptionWidth;
			m_CloseButton.Height = CaptionWidth;

			// Положение кнопки сворачивания\разворачивания плеера
			m_MinMaxButton.X = ClientSize.Width - 2*CaptionWidth - CaptionIdent - 5;
			m_MinMaxButton.Y = CaptionIdent;
			m_MinMaxButton.Width = CaptionWidth;
			m_MinMaxButton.Height = CaptionWidth;

			// Положение кнопки проигрывания плеера
			m_PlayButton.X = ControlIdent;
			// Play and stop share one row 40 pixels above the bottom, at x 16 and 48.
			m_PlayButton.Y = ClientSize.Height - ButtonSize - ControlIdent;
			m_PlayButton.Width = ButtonSize;
			m_PlayButton.Height = ButtonSize;

			// Положение кнопки остановки плеера
			m_StopButton.X = 3*ControlIdent;
			m_StopButton.Y = ClientSize.Height - ButtonSize - ControlIdent;
			m_StopButton.Width = ButtonSize;
			m_StopButton.Height = ButtonSize;

			// Положение часов проигрывания записи
			m_PlayIndicator.X = 5*ControlIdent+8;
			m_PlayIndicator.Y = ClientSize.Height - ControlIdent - IndicatorHeight - IndicatorHeight/2;
			m_PlayIndicator.Width = ClientSize.Width - (m_PlayIndicator.X + ControlIdent + 8);
			m_PlayIndicator.Height = IndicatorHeight;

			// Положение строки счетчика проигрывания
			m_PlayText.X = ControlIdent;
			// The text row lies 64 pixels above the bottom, and the sliders and download areas are
			// placed relative to it.
			m_PlayText.Y = ClientSize.Height - VolumeTitleSize;
			m_PlayText.Width = 5*VolumeWidth + 4;
			m_PlayText.Height = LineHeight;

			// Положение основной регулировки громкости
			m_MainVolume.X = 260;
			m_MainVolume.Y = m_PlayText.Y - VolumeHeight;
			m_MainVolume.Width = VolumeWidth;
			m_MainVolume.Height = VolumeHeight;
				
			int margin = m_MainVolume.X + VolumeWidth;
			for(int line = 0; line < m_LineCount; line++)
			{
				m_Lines[line].Place.X = margin;
				m_Lines[line].Place.Y = m_MainVolume.Y;
				m_Lines[line].Place.Width = m_MainVolume.Width;
				m_Lines[line].Place.Height = m_MainVolume.Height;
				margin += VolumeWidth;
			}

			// Положение кнопки основного скачивания
			m_MainDownload.X = 156;
			m_MainDownload.Y = m_PlayText.Y - VolumeHeight;
			m_MainDownload.Width = 20;
			m_MainDownload.Height = VolumeHeight;
				
			margin = m_MainDownload.X + VolumeWidth;
			for(int line = 0; line < m_LineCount; line++)
			{
				m_Lines[line].DownloadPlace.X = margin;
				m_Lines[line].DownloadPlace.Y = m_MainDownload.Y;
				m_Lines[line].DownloadPlace.Width = m_MainDownload.Width;
				m_Lines[line].DownloadPlace.Height = m_MainDownload.Height;
				margin += VolumeWidth;
			}
		}

		/// <summary>
		/// Перериовка всех деталей окна в память
		/// </summary>
		/// <param name="update">Нужно обновить контрол после перерисовки</param>
		private void RedrawAll(bool update)
		{
			// A single Graphics is shared by every Draw* call here and disposed once at the end,
			// after the background has been cleared.
			if(m_Image == null)
			{
				return;
			}

			Graphics graph = Graphics.FromImage(m_Image);
			graph.SmoothingMode = SmoothingMode.AntiAlias;
			graph.TextRenderingHint = CGraphic.TextRenderingHint;

			SolidBrush background = new SolidBrush(BackColor);
			graph.FillRectangle(background, ClientRectangle);
			DrawBorder(graph, false);
			// Each state is 2 when the control is pressed, 1 when it is highlighted and 0
			// otherwise, cast to ControlState.
			ControlState state = (ControlState)((m_Pressed == HitTestCtrl.Close)? 2 : ((m_Highlighted == HitTestCtrl.Close)? 1 : 0));
			DrawCloseButton(graph, state, false);
			state = (ControlState)((m_Pressed == HitTestCtrl.Close)? 2 : ((m_Highlighted == HitTestCtrl.Close)? 1 : 0));
			DrawMinimizeButton(graph, state, false);

			// Воспроизведение
			state = (ControlState)((m_Pressed == HitTestCtrl.Play)? 2 : ((m_Highlighted == HitTestCtrl.Play)? 1 : 0));
			DrawPlayButton(graph, state, false);
			state = (ControlState)((m_Pressed == HitTestCtrl.Stop)? 2 : ((m_Highlighted == HitTestCtrl.Stop)? 1 : 0));
			DrawStopButton(graph, state, false);
			state = (ControlState)((m_Pressed == HitTestCtrl.Indicator)? 2 : ((m_Highlighted == HitTestCtrl.Indicator)? 1 : 0));
			DrawPlayIndicator(graph, state, false);

			// Регуляторы громкости
			state = (ControlState)((m_Pressed == HitTestCtrl.Volume)? 2 : ((m_Highlighted == HitTestCtrl.Volume)? 1 : 0));
			DrawVolume(-1, graph, (m_VolumeIdx == -1)? state : ControlState.None, false);
			// The main download area is drawn only when there are no lines.
			if(m_LineCount <= 0)
			{
				DrawDownload(-1, graph, (m_VolumeIdx == -1)? state : ControlState.None, false);
			}

			// Each line's slider and download area get the volume state only when that line is the
			// active slider.
			for(int line = 0; line < m_LineCount; line++)
			{
				DrawVolume(line, graph, (m_VolumeIdx == line)? state : ControlState.None, false);
				DrawDownload(line, graph, (m_VolumeIdx == line)? state : ControlState.None, false);
			}

			// Надписи к регуляторам громкости
			DrawLinesInfo(graph, false);

			// Освобождаем ресурсы
			graph.Dispose();

			if(update)
			{
				Invalidate();
			}
		}

		/// <summary>
		/// Установка позиции проигрывания записи
		/// </summary>
		/// <param name="pos">Позиция</param>
		private void SetPos(uint pos)
		{
			if(pos < 0)
			{
				pos = 0;
			}
			// Caps the position at the duration, then stores it, sends it to the core and redraws
			// the indicator in its current hover or pressed look.
			if(pos > m_Duration)
			{
				pos = m_Duration;
			}
			m_Position = pos;
			PlayerCoreWrapper.Player_SetPosition(m_Position);
			ControlState state = (ControlState)((m_Pressed == HitTestCtrl.Indicator)? 2 : ((m_Highlighted == HitTestCtrl.Indicator)? 1 : 0));
			DrawPlayIndicator(null, state, true);
		}

		/// <summary>
		/// Установка громкости прослушивания основного потока записей
		/// </summary>
		/// <param name="idx">Позиция</param>
		/// <param name="volume">Громкость в процентах</param>
		private void SetVolume(int idx, float volume)
		{
			// Clamps the volume to 0..1.5 and ignores indices outside -1..m_LineCount-1.
			if(volume < 0)
			{
				volume = 0;
			}
			if(volume > VolumeRange)
			{
				volume = VolumeRange;
			}
			if(idx < -1 || idx >= m_LineCount)
			{
				return;
			}

			if(idx == -1)
			{
				// The device volume is the volume times 32768, rounded and capped at 65535: 1.0
				// gives 32768 and 1.5 gives 49152.
				uint playerVol = Convert.ToUInt32(Math.Round(volume*32768));
				ushort waveVol = 0;
				if(playerVol <= ushort.MaxValue)
				{
					waveVol = Convert.ToUInt16(playerVol);
				}
				else
				{
					waveVol = ushort.MaxValue;
				}
				PlayerCoreWrapper.Player_SetDeviceVolume(waveVol);
			}
			else
			{
				// An unchanged line volume returns early, skipping the core call and the redraw
				// during a drag over the same value.
				if(m_Lines[idx].Volume == volume)
				{
					return;
				}
				m_Lines[idx].Volume = volume;
				// The core numbers files from 1, so line index 0 is file 1.
				PlayerCoreWrapper.Player_SetVolumeOfFile(idx+1, (float)volume);
			}

			ControlState state = (ControlState)((m_Pressed == HitTestCtrl.Indicator)? 2 : ((m_Highlighted == HitTestCtrl.Indicator)? 1 : 0));
			DrawVolume(idx, null, (m_VolumeIdx == idx)? state : ControlState.None, true);
		}


        #region Обработка сообщений проигрывателя
        /// <summary>
        /// Parameterless signature used to queue work on the control's thread with BeginInvoke.
        /// </summary>
        delegate void EmptyEventHandler();
		EmptyEventHandler _m_progressHandler;
		EmptyEventHandler _m_fileDoneHandler;


		/// <summary>
		/// Receives position and duration from the core, stores them, and queues the redraw through
		/// BeginInvoke, which needs the window handle to exist.
		/// </summary>
		void PlayProgress(uint position, uint duration)
        {
            m_Position = position;
            m_Duration = duration;

            BeginInvoke(_m_progressHandler);
        }

		void _playProgress()
		{
			// Redraws the seek bar with the current progress, keeping the hover colour if the
			// cursor is over it.
			if(m_Highlighted == HitTestCtrl.Indicator)
			{
				DrawPlayIndicator(null, ControlState.Highlighted, true);
			}
			else
			{
				DrawPlayIndicator(null, ControlState.None, true);
			}
		}
		
		/// <summary>
		/// Forwards the core's completion notice to Player_PlayDone on the control's thread.
		/// </summary>
		void Player_OnFilesDoneHandler()
		{
			BeginInvoke(_m_fileDoneHandler);
		}

		#endregion Обработка сообщений проигрывателя
	}
}
