using System;

using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace galriTra.Controls
{
	/// <summary>
	/// Интервал дат c высокой точностью.
	/// </summary>
	public class lanvariaDateInterval : System.Windows.Forms.UserControl
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Graphics - класс, определяющий отрисовку графики и графических объектов.
		/// </summary>
		private System.Drawing.Graphics g;

		/// <summary>	
		/// Позиция указателя по оси Х внутри элемента.
		/// </summary>
		private int PosX = 0;
		/// <summary>	
		/// Позиция указателя по оси Y внутри элемента.
		/// </summary>
		private int PosY = 0;

		/// <summary>
		/// Ширина кнопок.
		/// </summary>
		private float w = 17.0f;
		/// <summary>
		/// Высота кнопок.
		/// </summary>
		private float h = 17.0f;
		/// <summary>
		/// Начальная позиция шкалы.
		/// </summary>
		private float StartPos;
		/// <summary>
		/// Конечная позиция шкалы.
		/// </summary>
		private float EndPos;

		/// <summary>
		/// Изображение элемента, на котором выполняется отрисовка.
		/// </summary>
		private Bitmap bmp = null;
		/// <summary>
		/// Нажатая часть элемента.
		/// </summary>
		private DownState DS = DownState.None;

		/// <summary>
		/// Текущая позиция указателя (от 0 до 1).
		/// </summary>
		private float pos = 0.5f;

		/// <summary>
		/// Разрешить / запретить перерисовку.
		/// </summary>
		private bool AllowRedraw = true;
		/// <summary>
		/// Тип шага.
		/// </summary>
		public SliderStep Step = SliderStep.Discontinuity;

		/// <summary>
		/// Область кнопки Минус.
		/// </summary>
		private Rectangle RectMinus;
		/// <summary>
		/// Область кнопки Плюс.
		/// </summary>
		private Rectangle RectPlus;
		/// <summary>
		/// Область шкалы указателя.
		/// </summary>
		private Rectangle RectSlider;

		/// <summary>
		/// Таймер повтора шага при удержании кнопок.
		/// </summary>
		private System.Windows.Forms.Timer timer1;

		/// <summary>
		/// Позиция указателя в начале изменения.
		/// </summary>
		private float SliderStart;

		/// <summary>
		/// Кисть фона.
		/// </summary>
		private SolidBrush BackBrush;
		private SolidBrush brush;

		private SolidBrush ForeBrush;
		private Pen pen;
		private Pen pen2;
		private Pen ForePen;
		/// <summary>
		/// Информация о форматировании отображаемого текста.
		/// </summary>
		private StringFormat sf;
		private GraphicsPath path;
		/// <summary>
		/// Параметры шрифта.
		/// </summary>
		private System.Drawing.Font font;
		
		private Color _GrayColor = Color.FromArgb(120, 120, 120);
		private Color _ForeColor = Color.FromArgb(30, 120, 170);

		/// <summary>
		/// Инициализация класса.
		/// </summary>
		public lanvariaDateInterval()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.AllPaintingInWmPaint, true);

			// Must run before InitializeComponent, which sets BackColor; that setter uses
			// BackBrush and pen2. bmp is still null then, so no drawing happens yet.
			InitializeGDIComponents();
			InitializeComponent();

			BackColor = Color.White;

			this.ResizeRedraw = true;

			StartPos = w + 8;
			EndPos = this.Width - w - 9;

			RectMinus = new Rectangle(1, 1, (int)(w - 1), (int)(h - 1));
			RectPlus = new Rectangle((int)(this.Width - w), 1, (int)(w - 1), (int)(h - 1));
			RectSlider = new Rectangle((int)(w + 3), 0, (int)(this.Width - 2 * w - 6), this.Height);

			bmp = new Bitmap(this.Width, 30);
			g = System.Drawing.Graphics.FromImage(bmp);

			Draw(_ForeColor, _ForeColor);
			AllowRedraw = true;
			Refresh();
		}

		/// <summary>
		/// Графически отображает элемент.
		/// </summary>
		public override void Refresh()
		{
			// AllowRedraw stays false until Paint has copied the bitmap to the screen. This keeps
			// repeated Refresh calls from drawing the marker again before it is shown.
			if (AllowRedraw)
			{
				AllowRedraw = false;
				Marker();
				base.Refresh();
			}
		}

		/// <summary>
		/// Метод, обрабатывающий события.
		/// </summary>
		public delegate void ChangeHandler(float SliderStart, float SliderStop, bool Discreet);
		/// <summary>
		/// Метод, обрабатывающий события.
		/// </summary>
		private ChangeHandler bm;
		/// <summary>
		/// Метод, обрабатывающий события.
		/// </summary>
		public event ChangeHandler Changed
		{
			// Lock-free subscribe: the handler list is replaced only if no other thread changed it
			// meanwhile, and otherwise the loop retries.
			add
			{
				ChangeHandler x1, x2;
				do
				{
					x1 = bm;
					x2 = (ChangeHandler)System.Delegate.Combine(x1, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref bm, x2, x1) != x1);
			}
			remove
			{
				ChangeHandler x1, x2;
				do
				{
					x1 = bm;
					x2 = (ChangeHandler)System.Delegate.Remove(x1, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref bm, x2, x1) != x1);
			}
		}

		/// <summary>
		/// Метод, обрабатывающий события.
		/// </summary>
		private ChangeHandler bn;
		/// <summary>
		/// Метод, обрабатывающий события.
		/// </summary>
		public event ChangeHandler Changing
		{
			add
			{
				ChangeHandler x1, x2;
				do
				{
					x1 = bn;
					x2 = (ChangeHandler)System.Delegate.Combine(x1, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref bn, x2, x1) != x1);
			}
			remove
			{
				ChangeHandler x1, x2;
				do
				{
					x1 = bn;
					x2 = (ChangeHandler)System.Delegate.Remove(x1, value);
				}
				while (System.Threading.Interlocked.CompareExchange(ref bn, x2, x1) != x1);
			}
		}

		/// <summary>
		/// Возвращает или задает серый цвет элемента.
		/// </summary>
		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "120, 120, 120")]
		public System.Drawing.Color ColorDisabled
		{
			get
			{
				return _GrayColor;
			}
			set
			{
				_GrayColor = value;
			}
		}

		/// <summary>
		/// Возвращает или задает основной цвет элемента.
		/// </summary>
		public override System.Drawing.Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				BackBrush.Color = value;
				pen2.Color = ColorMix(value, _ForeColor, 0.5f);
				if (bmp != null)
				{
					Draw(_ForeColor, _ForeColor);
					AllowRedraw = true;
					Refresh();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает фоновый цвет элемента.
		/// </summary>
		[System.ComponentModel.DefaultValue(typeof(System.Drawing.Color), "30, 120, 170")]
		public override System.Drawing.Color ForeColor
		{
			get
			{
				return _ForeColor;
			}
			set
			{
				_ForeColor = value;
				// ForeColor can be set before the brushes exist, so they are updated only when
				// present.
				if (ForeBrush != null)
				{
					ForeBrush.Color = value;
					ForePen.Color = value;
					pen2.Color = ColorMix(BackColor, value, 0.5f);
				}
				if (bmp != null)
				{
					Draw(value, value);
					AllowRedraw = true;
					Refresh();
				}
			}
		}

		/// <summary>
		/// Возвращает или задает позицию элемента.
		/// </summary>
		public float Position
		{
			get
			{
				return pos;
			}
			set
			{
				float npos = Math.Max(0, Math.Min(1, value));
				if (pos != npos)
				{
					// The whole bitmap is redrawn only when the value reaches or leaves an end.
					// The button at that end is then painted in the disabled colour.
					if (npos == 0)
					{
						Draw(_GrayColor, _ForeColor);
					}
					else if (npos == 1)
					{
						Draw(_ForeColor, _GrayColor);
					}
					else
						if ((pos == 0) || (pos == 1))
					{
						Draw(_ForeColor, _ForeColor);
					}

					// Удаление курсора.
					AllowRedraw = true;
					if (AllowRedraw)
					{
						// Erases the old marker before pos changes. The 15×7 rectangle at x−7
						// covers the 12×6 triangle that Marker draws. The flag is set first, so
						// the following Refresh draws the new marker even when no Paint has
						// happened since the last one.
						brush.Color = this.BackColor;
						g.SmoothingMode = SmoothingMode.None;
						g.FillRectangle(brush, StartPos + (EndPos - StartPos) * pos - 7, 7, 15, 7);
					}

					pos = npos;
					Refresh();
					// While the right button is held, SliderStart is not advanced and Discreet is
					// false. Otherwise each Changing reports only the step from the previous
					// value.
					if ((bn != null) && (_CreateChangeEvent))
					{
						if ((Control.MouseButtons & System.Windows.Forms.MouseButtons.Right) != 0)
						{
							bn(SliderStart, pos, false);
						}
						else
						{
							bn(SliderStart, pos, true);
							SliderStart = pos;
						}
					}
				}
			}
		}

		private bool _CreateChangeEvent = true;

		/// <summary>
		/// Задает позицию элемента, при необходимости без вызова события Changing.
		/// </summary>
		public void SetPosition(float Pos, bool CreateChangeEvent)
		{
			if (pos != Pos)
			{
				// Forces the next Refresh to draw even when no Paint has happened since the last
				// one.
				AllowRedraw = true;
				// The flag is read by the Position setter and restored right after, so only this
				// call goes without a Changing event.
				_CreateChangeEvent = CreateChangeEvent;
				Position = Pos;
				_CreateChangeEvent = true;
			}
		}

		/// <summary>
		///  SetScale определяет значение масштаба.
		/// </summary>
		public void SetScale(float hours, float days, float weeks, float months)
		{
			// A month is counted as 31 days (744 hours), which matches the week/month boundary
			// used by SetScale and ToHour.
			SetScale(hours + days * 24.0f + weeks * 7.0f * 24.0f + months * 31.0f * 24.0f);
		}

		/// <summary>
		/// SetScale определяет значение масштаба.
		/// </summary>
		public void SetScale(float hours)
		{
			// Maps hours onto four equal quarters of the scale: 1–24 hours, 24–168 (days), 168–744
			// (weeks), 744–8928 (months up to twelve). For example, 96 hours gives 0.25 +
			// (72/144)·0.25 = 0.375. Values below 1 hour come out negative and the Position setter
			// clamps them to 0.
			if (hours < 24)
				Position = ((hours - 1f) / 23f) * 0.25f;
			else if (hours < 168)
				Position = 0.25f + ((hours - 24f) / 144f) * 0.25f;
			else if (hours < 744)
				Position = 0.5f + ((hours - 168f) / 576f) * 0.25f;
			else
				Position = 0.75f + ((hours - 744f) / 8184f) * 0.25f;
		}

		/// <summary>
		///  ToHour конвертирует позицию в часы.
		/// </summary>
		public float ToHour()
		{
			// This is the inverse of SetScale with the same quarter boundaries. 168·(3.4285715 +
			// 1) = 744 and 744·(11 + 1) = 8928, so each quarter ends where the next begins. For
			// example, pos 0.375 gives 24·(0.5·6 + 1) = 96 hours.
			if (pos < 0.25)
				return (pos / 0.25f) * 23 + 1f;
			if (pos < 0.5)
				return 24 * ((pos - 0.25f) / 0.25f * 6 + 1f);
			if (pos < 0.75)
				return 168 * ((pos - 0.5f) / 0.25f * 3.4285715f + 1f);
			else
				return 744 * ((pos - 0.75f) / 0.25f * 11 + 1f);
		}


		private void lanvariaDateInterval_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.DrawImageUnscaled(bmp, 0, 0);
			// Re-enables Refresh now that the bitmap has been shown.
			AllowRedraw = true;

		}

		private void lanvariaDateInterval_Resize(object sender, EventArgs e)
		{
			// Width is kept at 200 or more and height at exactly 30, which is the height of the
			// drawing bitmap.
			if (Width < 200)
				Width = 200;

			if (Height != 30)
				Height = 30;

			// Layout, bitmap and Graphics are rebuilt only when the size actually differs from the
			// bitmap's size.
			if ((this.Width != bmp.Width) || (this.Height != bmp.Height))
			{
				StartPos = w + 8;
				EndPos = this.Width - w - 9;

				RectMinus = new Rectangle(1, 1, (int)(w - 1), (int)(h - 1));
				RectPlus = new Rectangle((int)(this.Width - w), 1, (int)(w - 1), (int)(h - 1));
				RectSlider = new Rectangle((int)(w + 3), 0, (int)(Width - 2 * w - 6), this.Height);

				if (bmp != null)
					bmp.Dispose();

				bmp = new Bitmap(Width, 30);

				if (g != null)
					g.Dispose();

				g = System.Drawing.Graphics.FromImage(bmp);

				if (pos == 0)
				{
					Draw(_GrayColor, _ForeColor);
				}
				else if (pos == 1)
				{
					Draw(_ForeColor, _GrayColor);
				}
				else
				{
					Draw(_ForeColor, _ForeColor);
				}
				Marker();
			}
		}

		/// <summary>
		///  lanvariaDateInterval_MouseDown обрабатывает событие нажатия кнопки мыши.
		/// </summary>
		private void lanvariaDateInterval_MouseDown(object sender, MouseEventArgs e)
		{
			/// Если элемент не включен..
			if (!Enabled)
				return;

			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				// SliderStart is set only by a left press, so Changed reports the span from where
				// the drag or step began.
				SliderStart = this.Position;
			}
			if ((Control.MouseButtons & System.Windows.Forms.MouseButtons.Left) != 0)
			{
				/// Координаты указателя попадают в координаты кнопки MINUS.
				if (RectMinus.Contains(e.X, e.Y) && (!timer1.Enabled))
				{
					DS = DownState.Minus;
					UpdateSlider(e.X, e.Y);
					// Интервал времени (в миллисекундах) перед запуском события Tick.
					timer1.Interval = 250;
					// Включает запуск события Tick, если значение равно True, в других случаях - False.
					timer1.Enabled = true;
				}

				/// Координаты указателя попадают в координаты кнопки PLUS.
				if (RectPlus.Contains(e.X, e.Y) && (!timer1.Enabled))
				{
					DS = DownState.Plus;
					UpdateSlider(e.X, e.Y);
					timer1.Interval = 250;
					timer1.Enabled = true;
				}

				if (RectSlider.Contains(e.X, e.Y))
				{
					// Holding the right button gives free movement even in Discontinuity mode.
					if ((Step == SliderStep.Continuity) || ((Control.MouseButtons & System.Windows.Forms.MouseButtons.Right) != 0))
					{
						Position = (float)(e.X - StartPos) / (float)(EndPos - StartPos);
					}
					else
					{
						float npos = CorrectSlider((e.X - StartPos) / (EndPos - StartPos));

						// Assigns only when the snapped tick differs, so a move within one tick
						// raises no Changing event.
						if (pos != npos)
							Position = npos;
					}

					DS = DownState.Slider;
				}
			}
		}

		/// <summary>
		/// lanvariaDateInterval_MouseUp обрабатывает событие отжатия кнопки мыши.
		/// </summary>
		private void lanvariaDateInterval_MouseUp(object sender, MouseEventArgs e)
		{
			if (!Enabled)
				return;

			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				/// Разрывает запуск события Tick.
				timer1.Enabled = false;
				// Changed fires only if a button or the scale was actually pressed, not for every
				// left release.
				if (DS != DownState.None)
				{
					if (bm != null)
					{
						if ((Control.MouseButtons & System.Windows.Forms.MouseButtons.Right) != 0)
						{
							bm(SliderStart, pos, false);
						}
						else
						{
							bm(SliderStart, pos, true);
						}
					}
					DS = DownState.None;
				}
			}
			else
				if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				// A right button released outside the control replays a move and a release with
				// the buttons still held. This lets a pending left-button drag end and report
				// Changed.
				if ((e.X > this.Width - 1) || (e.X < 0) || (e.Y > this.Height - 1) || (e.Y < 0))
				{
					lanvariaDateInterval_MouseMove(this, new MouseEventArgs(Control.MouseButtons, 0, e.X, e.Y, 0));
					lanvariaDateInterval_MouseUp(this, new MouseEventArgs(Control.MouseButtons, 0, e.X, e.Y, 0));
				}
			}
		}

		private void lanvariaDateInterval_MouseMove(object sender, MouseEventArgs e)
		{
			if (DS == DownState.Slider)
			{
				if ((Step == SliderStep.Continuity) || (e.Button & System.Windows.Forms.MouseButtons.Right) != 0)
				{
					Position = (float)(e.X - StartPos) / (float)(EndPos - StartPos);
				}
				else
				{
					float npos = CorrectSlider((e.X - StartPos) / (EndPos - StartPos));

					if (pos != npos)
						Position = npos;
				}
			}

			PosX = e.X;
			PosY = e.Y;
		}

		/// <summary>
		/// CorrectSlider корректрует шаг указателя в случае NOT Continuity.
		/// </summary>
		public float CorrectSlider(float Pos)
		{
			float Ret;

			Pos = Math.Max(0, Math.Min(1, Pos));
			// Snaps to the tick marks drawn by Draw: 23 hour steps in the first quarter, 6 day
			// steps in the second, and weeks of 0.25/(24/7) ≈ 0.0729 in the third. Because 44·0.75
			// = 33 and 24·0.25 = 6, the rounding on the absolute Pos lands exactly on the quarter
			// starts.
			if (Pos < 0.25)
				Ret = (float)(Math.Round(23 * Pos / 0.25) / 23) * 0.25f;
			else
				if (Pos < 0.5)
				Ret = (float)(Math.Round(6 * Pos / 0.25) / 6) * 0.25f;
			else
					if (Pos < 0.734375)
				Ret = (float)(Math.Round(3.4285715f * (Pos - 0.5f) / 0.25f) * 0.25 / (24.0 / 7.0)) + 0.5f;
			else
						if (Pos < 0.75)
				Ret = 0.75f;
			else
				Ret = (float)(Math.Round(11 * Pos / 0.25) / 11) * 0.25f;

			return (Ret);
		}

		/// <summary>
		/// UpdateSlider обновление указателя.
		/// </summary>
		private void UpdateSlider(int X, int Y)
		{
			// The epsilon keeps a position that sits on a tick, give or take float error, from
			// counting as already past it. Without it a press could leave the value unchanged or
			// skip a tick.
			float e = 0.0001f;
				if ((DS == DownState.Minus) && (RectMinus.Contains(X, Y)))
			{
				// Ceiling minus one moves to the previous tick of the current quarter. At pos 0
				// the result is negative and Position clamps it back to 0, so no event fires.
				if (pos < 0.25f + e)
					Position = ((float)Math.Ceiling(23 * (pos - e) / 0.25f) - 1f) / 23f * 0.25f;
				else
					if (pos < 0.5f + e)
					Position = ((float)Math.Ceiling(6 * (pos - e) / 0.25f) - 1f) / 6f * 0.25f;
				else
						if (pos < 0.75f + e)
				{
					double v = Math.Ceiling(3.4285715f * (pos - e - 0.5f) / 0.25f);
					Position = (float)((v - 1) * 0.25 / (24.0 / 7.0)) + 0.5f;
				}
				else
							if (pos < 1f + e)
					Position = ((float)Math.Ceiling(11 * (pos - e) / 0.25f) - 1f) / 11f * 0.25f;
			}

			if ((DS == DownState.Plus) && (RectPlus.Contains(X, Y)))
			{
				if (pos < 0.25f - e)
					Position = ((float)Math.Floor(23 * (pos + e) / 0.25) + 1) / 23 * 0.25f;
				else
					if (pos < 0.5f - e)
					Position = ((float)Math.Floor(6 * (pos + e) / 0.25f) + 1f) / 6f * 0.25f;
				else
						if (pos < 0.75f - e)
				{
					double v = Math.Floor(3.4285715f * (pos + e - 0.5f) / 0.25f);
					// A fourth week step would give 0.5 + 4·0.0729 ≈ 0.79 and overshoot the
					// week/month boundary, so the step stops at exactly 0.75.
					if (v < 3)
						Position = (float)((v + 1) * 0.25 / (24.0 / 7.0)) + 0.5f;
					else
						Position = 0.75f;
				}
				else
							if (pos < 1f - e)
					Position = ((float)Math.Floor(11f * (pos + e) / 0.25f) + 1f) / 11f * 0.25f;
			}
		}

		// Обработка события таймера.
		private void timer1_Tick(object sender, EventArgs e)
		{
			// The first repeat waits 250 ms after the press; every later one comes after 40 ms.
			// The last pointer position is used, so stepping pauses while the pointer is off the
			// held button, because UpdateSlider checks Contains.
			timer1.Interval = 40;
			UpdateSlider(PosX, PosY);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (BackBrush != null)
				BackBrush.Dispose();
			ForeBrush.Dispose();
			ForePen.Dispose();
			brush.Dispose();
			sf.Dispose();
			pen.Dispose();
			pen2.Dispose();
			path.Dispose();
			font.Dispose();
			bmp.Dispose();

			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			BackColor = System.Drawing.Color.White;
			this.Name = "lanvariaDateInterval";
			this.Size = new System.Drawing.Size(295, 30);
			this.Resize += new System.EventHandler(this.lanvariaDateInterval_Resize);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lanvariaDateInterval_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.lanvariaDateInterval_Paint);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lanvariaDateInterval_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lanvariaDateInterval_MouseDown);
		}
		/// <summary>
		/// Смешивает два цвета в пропорции k.
		/// </summary>
		public Color ColorMix(Color color1, Color color2, float k)
		{
			// k is the weight of color1 and alpha is always opaque. For example, k 0.5 of white
			// and (30,120,170) gives (142,187,212).
			return Color.FromArgb((int)(k * color1.R + (1 - k) * color2.R), (int)(k * color1.G + (1 - k) * color2.G), (int)(k * color1.B + (1 - k) * color2.B));
		}

		/// <summary>
		/// Рисует указатель позиции.
		/// </summary>
		private void Marker()
		{
			path.Reset();
			// The marker is a triangle 12 pixels wide and 6 tall, pointing down at the scale. Its
			// x is pos mapped linearly from StartPos to EndPos.
			int m = (int)Math.Round(StartPos + (EndPos - StartPos) * pos);
			path.AddPolygon(new PointF[] { new PointF(m - 6, 7), new PointF(m + 6, 7), new PointF(m, 13) });
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.FillPath(ForeBrush, path);
			g.DrawPath(ForePen, path);
		}

		/// <summary>
		/// InitializeGDIComponents инициализация.
		/// </summary>
		private void InitializeGDIComponents()
		{
			BackBrush = new SolidBrush(BackColor);
			ForeBrush = new SolidBrush(_ForeColor);
			ForePen = new Pen(_ForeColor);
			brush = new SolidBrush(_ForeColor);
			pen = new Pen(_ForeColor);
			pen2 = new Pen(_ForeColor);
			sf = new StringFormat();
			path = new GraphicsPath();
			font = CGraphic.GetFont(7.25f);
		}

		private void Draw(Color ColorMinus, Color ColorPlus)
		{
			float i, j, k;

			g.FillRectangle(BackBrush, 0, 0, bmp.Width, bmp.Height);

			/// Рисуем кнопку Минус.
			i = 0;
			j = 0;
			k = 2;
			path.Reset();
			// Скругленный прямоугольник из дуг.
			path.AddArc(i + 0, j + 0, 2 * k, 2 * k, 180, 90);
			path.AddArc(i + w - 2 * k, j + 0, 2 * k, 2 * k, 270, 90);
			path.AddArc(i + w - 2 * k, j + h - 2 * k, 2 * k, 2 * k, 0, 90);
			path.AddArc(i + 0, j + h - 2 * k, 2 * k, 2 * k, 90, 90);
			path.CloseFigure();
			brush.Color = ColorMinus;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.FillPath(brush, path);
			g.SmoothingMode = SmoothingMode.None;
			pen.Color = ColorMix(BackColor, ColorMinus, 0.6f);
			pen.Width = 2.0f;
			g.DrawLine(pen, i + w / 2 - 4, j + h / 2, i + w / 2 + 4, j + h / 2);

			/// Рисуем кнопку Плюс.
			i = bmp.Width - 18f;
			j = 0;
			k = 2;
			path.Reset();
			path.AddArc(i + 0, j + 0, 2 * k, 2 * k, 180, 90);
			path.AddArc(i + w - 2 * k, j + 0, 2 * k, 2 * k, 270, 90);
			path.AddArc(i + w - 2 * k, j + h - 2 * k, 2 * k, 2 * k, 0, 90);
			path.AddArc(i + 0, j + h - 2 * k, 2 * k, 2 * k, 90, 90);
			path.CloseFigure();
			brush.Color = ColorPlus;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.FillPath(brush, path);
			g.SmoothingMode = SmoothingMode.None;
			pen.Color = ColorMix(BackColor, ColorPlus, 0.6f);
			g.DrawLine(pen, i + w / 2, j + h / 2 - 4, i + w / 2, j + h / 2 + 4);
			g.DrawLine(pen, i + w / 2 - 4, j + h / 2, i + w / 2 + 4, j + h / 2);

			/// Рисуем линию шкалы.
			pen.Color = _ForeColor;
			pen.Width = 1.0f;
			g.SmoothingMode = SmoothingMode.HighQuality;
			g.DrawLine(pen, StartPos, j + h - 3, EndPos, j + h - 3);

			/// Рисуем деления.
			g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
			brush.Color = ColorMix(BackColor, _ForeColor, 0.5f);
			float dp = 0;
			// For each quarter, dp is the number of steps; the loop below draws dp−1 minor ticks
			// between the major ones. For weeks, dp = 24/7 ≈ 3.43, which gives ticks at p = 1, 2
			// and 3, matching the snapping in CorrectSlider.
			for (int n = 0; n < 5; n++)
			{
				switch (n)
				{
					case 0:
						dp = 23;
						sf.Alignment = StringAlignment.Near;
						// Возвращает запись из ресурса для языка интерфейса, установленного в данный момент.
						string hp = lanvaria.Objects.Lang.Get("cli.controls.scheduler.periods.hour", "час");
						// The first label is left-aligned and the last right-aligned so that they
						// stay inside the scale ends. The middle labels keep the centre alignment
						// set for the day label.
						g.DrawString(hp, font, brush, StartPos + (EndPos - StartPos) * n / 4.0f, h - 2, sf);
						break;
					case 1:
						dp = 6;
						sf.Alignment = StringAlignment.Center;
						string sday = lanvaria.Objects.Lang.Get("cli.controls.scheduler.periods.day", "день");
						g.DrawString(sday, font, brush, StartPos + (EndPos - StartPos) * n / 4.0f, h - 2, sf);
						break;
					case 2:
						dp = 24f / 7f;
						string sweek = lanvaria.Objects.Lang.Get("cli.controls.scheduler.periods.week", "неделя");
						g.DrawString(sweek, font, brush, StartPos + (EndPos - StartPos) * n / 4.0f, h - 2, sf);
						break;
					case 3:
						dp = 11;
						string smnth = lanvaria.Objects.Lang.Get("cli.controls.scheduler.periods.month", "месяц");
						g.DrawString(smnth, font, brush, StartPos + (EndPos - StartPos) * n / 4.0f, h - 2, sf);
						break;
					case 4:
						dp = 0;
						sf.Alignment = StringAlignment.Far;
						string syear = lanvaria.Objects.Lang.Get("cli.controls.scheduler.periods.year", "год");
						g.DrawString(syear, font, brush, StartPos + (EndPos - StartPos) * n / 4.0f, h - 2, sf);
						break;
				}
				/// Линия на шкале
				g.DrawLine(pen, (float)Math.Round(StartPos + (EndPos - StartPos) * n / 4.0f), j + h - 3, (float)Math.Round(StartPos + (EndPos - StartPos) * n / 4.0f), j + h + 1);
				for (int p = 1; p < dp; p++)
				{
					g.DrawLine(pen2, StartPos + (EndPos - StartPos) * (n + p / dp) / 4.0f, j + h - 2, StartPos + (EndPos - StartPos) * (n + p / dp) / 4.0f, j + h - 1);
				}
			}
		}

		/// <summary>
		/// Тип шага.
		/// </summary>
		public enum SliderStep
		{
			Discontinuity,
			Continuity
		}

		/// <summary>
		/// Нажатая часть элемента.
		/// </summary>
		private enum DownState
		{
			/// <summary>
			/// Ничего не нажато.
			/// </summary>
			None,
			Minus,
			Plus,
			/// <summary>
			/// Нажата шкала указателя.
			/// </summary>
			Slider
		}
	}
}
