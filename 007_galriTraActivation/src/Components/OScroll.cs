/*
 * Implements a custom-drawn scrollbar whose scroll value, PageTop, is zero or negative and never
 * below ScreenHeight minus PageHeight. Mouse input changes that value in three ways: dragging the
 * thumb, arrow and page clicks that repeat while the button is held, and the wheel. Every change
 * goes through CreateScrollEvent, which raises OnScroll later on the UI thread. Painting and
 * hit-testing both use the same layout: a 10-pixel arrow at each end and a track between them. A
 * horizontal bar reuses the vertical code by swapping X and Y. When the control is hidden and
 * DrawInvisible is set, the parent's Paint handler draws the bar instead.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Activation.Components
{
	/// <summary>
	/// Summary description for OScroll.
	/// Also what lanvaria.UI's multi-line editor sets: a horizontal form (the vertical one drawn
	/// and hit-tested transposed), the arrow step SmallChange, the repeat rate FramesPerSecond,
	/// and the clamped value of a step.
	/// </summary>
	public class OScroll : Control
	{ // нарисуем вертикальный скроллинг

		public delegate void ScrollHandler();
		/// <summary>
		/// The add and remove accessors update the handler list without a lock. Each builds a new
		/// combined delegate and publishes it with CompareExchange, and retries if another thread
		/// changed the list between the read and the swap.
		/// </summary>
		public event ScrollHandler OnScroll
		{
			add
			{
				ScrollHandler prev;
				ScrollHandler wantedValue = scrollHandlers;
				do
				{
					prev = wantedValue;
					ScrollHandler newValue = (ScrollHandler)Delegate.Combine(prev, value);
					wantedValue = System.Threading.Interlocked.CompareExchange<ScrollHandler>(ref scrollHandlers, newValue, prev);
				}
				while (wantedValue != prev);
			}
			remove
			{
				ScrollHandler prev;
				ScrollHandler wantedValue = scrollHandlers;
				do
				{
					prev = wantedValue;
					ScrollHandler newValue = (ScrollHandler)Delegate.Remove(prev, value);
					wantedValue = System.Threading.Interlocked.CompareExchange<ScrollHandler>(ref scrollHandlers, newValue, prev);
				}
				while (wantedValue != prev);
			}
		}
		ScrollHandler scrollHandlers;
	    public ScrollHandler selfScroll = null;
		/// <summary>
		/// Handlers are queued with BeginInvoke rather than called directly. They then run on the
		/// control's thread after the current message, including when the change comes from the
		/// timer thread.
		/// </summary>
		void CreateScrollEvent()
		{
            
            if (selfScroll == null)
                selfScroll = new ScrollHandler(CreateScrollEventSelf);
            BeginInvoke(selfScroll);
		}
        void CreateScrollEventSelf()
        {
            if (scrollHandlers != null)
                scrollHandlers();
        }

		#region size&pos
		protected override void OnPaint(PaintEventArgs e)
		{
			PaintMethod(e.Graphics, ClientRectangle);
			base.OnPaint(e);
		}
		protected override void OnResize(EventArgs e)
		{
			Invalidate();
			base.OnResize(e);
		}
		#endregion
		#region colors
		/// <summary>
		/// The hover colour is always the midpoint of the fore and back colours, so it is
		/// recomputed whenever either colour changes.
		/// </summary>
		protected override void OnForeColorChanged(EventArgs e)
		{
			gBrushFore.Color = ForeColor;
			gBrushForeOver.Color = ColorMix(ForeColor, BackColor, 0.5f);
			Invalidate();
			base.OnForeColorChanged(e);
		}
		protected override void OnBackColorChanged(EventArgs e)
		{
			gBrushForeOver.Color = ColorMix(ForeColor, BackColor, 0.5f);
			if (gBrushBack != null)
			{
				gBrushBack.Color = BackColor;
			}
			Invalidate();

			base.OnBackColorChanged(e);
		}
		#endregion
		/// <summary>
		/// m_PageTop is the negated offset of the content. For example, -500 means the view starts
		/// 500 units into a page that is m_PageHeightFull long, and m_PageHeightSmall of it is
		/// visible.
		/// </summary>
		int m_PageHeightFull = 100;
		int m_PageHeightSmall = 10;
		int m_PageTop = 0;
		SolidBrush gBrushBack;
		SolidBrush gBrushFore;
		SolidBrush gBrushForeOver;
		GraphicsPath gPath = new GraphicsPath();

		bool overTop = false;
		bool overBot = false;
        public OScroll()
		{
			this.SetStyle(ControlStyles.UserPaint, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.DoubleBuffer, true);

			// The brushes are created before BackColor and ForeColor are assigned, because those
			// setters fire the colour-change handlers, which write into the brushes.
			gBrushBack = new SolidBrush(BackColor);
			gBrushFore = new SolidBrush(ForeColor);
			gBrushForeOver = new SolidBrush(ColorMix(ForeColor, BackColor, 0.5f));

			BackColor = Color.FromArgb(240, 241, 245);
			ForeColor = Color.FromArgb(151, 158, 166);

			Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;

			scrollTimer.Elapsed += new System.Timers.ElapsedEventHandler(scrollTimer_Elapsed);

			Size = new System.Drawing.Size(13, 120);
		}
		protected override void Dispose(bool disposing)
		{
			if (gPath != null)
				gPath.Dispose();
			gPath = null;

			if (gBrushBack != null)
				gBrushBack.Dispose();
			gBrushBack = null;
			if (gBrushFore != null)
				gBrushFore.Dispose();
			gBrushFore = null;
			if (gBrushForeOver != null)
				gBrushForeOver.Dispose();
			gBrushForeOver = null;

			base.Dispose(disposing);
		}
		#region scrolling
		private bool m_Horizontal = false;
		public bool Horizontal
		{
			get { return m_Horizontal; }
			set { m_Horizontal = value; Invalidate(); }
		}
		private int m_SmallChange = 0;
		/// <summary>
		/// Step of the arrow buttons; 0 keeps one pixel of the track per step.
		/// </summary>
		public int SmallChange
		{
			get { return m_SmallChange; }
			set { m_SmallChange = value; }
		}
		private int m_FramesPerSecond = 200;
		/// <summary>
		/// Repeat rate of the arrow buttons while held.
		/// </summary>
		public int FramesPerSecond
		{
			get { return m_FramesPerSecond; }
			set { m_FramesPerSecond = Math.Max(1, value); }
		}
		// Length and mouse position along the bar, so both forms share the vertical geometry.
		int BarLength { get { return m_Horizontal ? Width : Height; } }
		int BarThick { get { return m_Horizontal ? Height : Width; } }
		/// <summary>
		/// Returns the point as (across, along), so the rest of the hit-testing can treat every bar
		/// as vertical.
		/// </summary>
		Point Along(MouseEventArgs e) { return m_Horizontal ? new Point(e.Y, e.X) : new Point(e.X, e.Y); }
		/// <summary>
		/// PageTop after a step, clamped to ScreenHeight - PageHeight..0, without applying it.
		/// </summary>
		public int GetNewValue(int step)
		{
			// The lower bound is capped at 0, so content shorter than the screen (small > full)
			// pins the value at 0 instead of inverting the range.
			return Math.Max(Math.Min(0, m_PageHeightSmall - m_PageHeightFull), Math.Min(0, m_PageTop + step));
		}
		/// <summary>
		/// As GetNewValue, kept on a whole number of SmallChange steps (whole lines).
		/// </summary>
		public int GetNewCorrectValue(int step)
		{
			int value = GetNewValue(step);
			// Integer division truncates toward zero, which moves a negative value up to a step
			// boundary. With SmallChange 16, -40 becomes -32. The bottom limit is left unsnapped
			// so the last page stays reachable.
			if (m_SmallChange > 1 && value != m_PageHeightSmall - m_PageHeightFull)
				value = (value / m_SmallChange) * m_SmallChange;
			return value;
		}
		public int PageTop
		{
			get { return m_PageTop; }
			set
			{
				m_PageTop = value;
				Invalidate();
			}
		}
		public int PageHeight
		{
			get { return m_PageHeightFull; }
			set
			{
				m_PageHeightFull = value;
				Invalidate();
			}

		}
		public int ScreenHeight
		{
			get { return m_PageHeightSmall; }
			set
			{
				m_PageHeightSmall = value;
				Invalidate();
			}

		}

		/// <summary>
		/// Offset of the grab point inside the thumb while a drag is in progress; -1 means no drag.
		/// </summary>
		int downTop = -1;
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Point p = Along(e);
				// These locals shadow the control's Height and Width with the length and thickness
				// along the bar, so the vertical formulas also serve the horizontal form.
				int Height = BarLength, Width = BarThick;
				int visibleHeight = Height - 20;
				// Thumb size and position scale the page onto the track, which is the bar length
				// minus both arrows. With a length of 120 the track is 100; with PageHeight 1000,
				// ScreenHeight 100 and PageTop -500, the thumb is 10 px long at track offset 50.
				int visibleLength = (int)Math.Round((float)(m_PageHeightSmall * visibleHeight) / m_PageHeightFull);
				int visibleTop = (int)Math.Round((float)(-m_PageTop * (visibleHeight)) / m_PageHeightFull);

				Rectangle visibleArea = new Rectangle(0, 10 + visibleTop, Width, visibleLength);

				if (visibleArea.Contains(p.X, p.Y)) // в регионе перетаскивания области видимости
				{
					// Remembers where in the thumb the press landed, so the thumb keeps that
					// offset under the cursor while dragging.
					downTop = p.Y - (10 + visibleTop);
				}
				else if (p.Y < 10) // верхняя кнопка скролла
				{
					// 1 простой скроллинг
					int step = m_SmallChange > 0 ? m_SmallChange : Math.Max(1, m_PageHeightFull / (Height - 20));
					// Without a SmallChange, one arrow step moves one track pixel's worth of
					// content, and at least 1. For example, 1000 / 100 gives 10. A positive step
					// raises PageTop toward 0, which scrolls toward the start.
					StartTimer(step, 1000 / m_FramesPerSecond);
				}
				else if (p.Y >= Height - 10) // нижняя кнопка скролла
				{ // 1 простой скроллинг
					int step = -(m_SmallChange > 0 ? m_SmallChange : Math.Max(1, m_PageHeightFull / (Height - 20)));
					StartTimer(step, 1000 / m_FramesPerSecond);
				}
				else if (p.Y < visibleArea.Top)
				{ // по странице вверх
					// A click on the track above or below the thumb pages by one screen and
					// repeats every 100 ms.
					int step = m_PageHeightSmall;
					StartTimer(step, 100);
				}
				else if (p.Y >= visibleArea.Bottom)
				{ // по странице вниз
					int step = -m_PageHeightSmall;
					StartTimer(step, 100);
				}
			}
			base.OnMouseDown(e);
		}
        protected override void OnMouseMove(MouseEventArgs e)
		{
			Point p = Along(e);
			int Height = BarLength, Width = BarThick;
			if ((Control.MouseButtons & MouseButtons.Left) != 0 && downTop != -1)
			{
				int visibleHeight = Height - 20;
				// Converts the thumb's new top, measured from the end of the top arrow, back to a
				// page offset. With p.Y 65 and downTop 5, location is 50, and on a 100 px track
				// with PageHeight 1000, PageTop becomes -500.
				int location = p.Y - downTop - 10;
				m_PageTop = Math.Max(m_PageHeightSmall - m_PageHeightFull, Math.Min(0, -(int)Math.Round((float)(location * (m_PageHeightFull)) / visibleHeight)));

				// Refresh paints right away, so the thumb follows the cursor without waiting for a
				// queued paint.
				Refresh();
				CreateScrollEvent();
			}
			else
			{
				Rectangle topArea = new Rectangle(0, 0, Width, 10);
				Rectangle botArea = new Rectangle(0, Height - 10, Width, 10);

				bool newTop = topArea.Contains(p.X, p.Y);
				bool newBot = botArea.Contains(p.X, p.Y);
				// When no drag is active, only the arrow hover state is tracked, and a repaint is
				// requested only when that state changes.
				if (overTop != newTop || overBot != newBot)
				{
					overTop = newTop;
					overBot = newBot;
					Invalidate();
				}
			}
			base.OnMouseMove(e);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Any button release ends both a drag and a repeating arrow or page scroll.
			downTop = -1;
			StopTimer();
			base.OnMouseUp(e);
		}
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// Positive Delta (wheel away from the user) raises PageTop by one screen, which
			// scrolls toward the start.
			m_PageTop = Math.Max(m_PageHeightSmall - m_PageHeightFull, Math.Min(0, m_PageTop - Math.Sign(e.Delta) * m_PageHeightSmall));

			Invalidate();
			CreateScrollEvent();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			if (overBot || overTop)
			{
				overTop = false;
				overBot = false;
				Invalidate();
			}
			base.OnMouseLeave(e);
		}
		#endregion

		/// <summary>
		/// koef is the weight of color2: 0 returns color1, 1 returns color2, and each channel is
		/// rounded.
		/// </summary>
		static Color ColorMix(Color color1, Color color2, float koef)
		{
			byte alpha, red, green, blue;
			alpha = (byte)Math.Round(color1.A * (1f - koef) + color2.A * koef);
			red = (byte)Math.Round(color1.R * (1f - koef) + color2.R * koef);
			green = (byte)Math.Round(color1.G * (1f - koef) + color2.G * koef);
			blue = (byte)Math.Round(color1.B * (1f - koef) + color2.B * koef);
			return Color.FromArgb(alpha, red, green, blue);
		}

		/// <summary>
		/// Scrolls by step from code, with the same clamping and event as user input.
		/// </summary>
		public void Scroll(int step)
		{
			m_PageTop = Math.Max(m_PageHeightSmall - m_PageHeightFull, Math.Min(0, m_PageTop + step));
			Invalidate();
			CreateScrollEvent();
		}
		#region Timer
		int scrollStep;
		int scrollMS;
		const int ticksDisabled = 200;
		int startTicks;
		int timerCounter;
		/// <summary>
		/// System.Timers.Timer raises Elapsed on a thread-pool thread here; it is not marshalled to
		/// the UI. The 1 ms interval only sets how often the elapsed time is checked; the scroll
		/// rate comes from scrollMS.
		/// </summary>
		System.Timers.Timer scrollTimer = new System.Timers.Timer(1);
		void StartTimer(int step, int ms)
		{
			scrollStep = step;
			scrollMS = ms;
			// One step is applied as soon as the button is pressed, before any repeat.
			m_PageTop = Math.Max(m_PageHeightSmall - m_PageHeightFull, Math.Min(0, m_PageTop + scrollStep));
			Invalidate();
			CreateScrollEvent();
			// If the timer is already running, only the step and interval change; the start time
			// and counter are kept.
			if(!scrollTimer.Enabled)
            {
				timerCounter = 0;
				startTicks = Environment.TickCount;
				scrollTimer.Start();
			}
		}
		void StopTimer()
		{
			scrollTimer.Stop();
		}
		void scrollTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Repeating begins only after ticksDisabled (200 ms). From then on, the number of
			// steps owed is the time past that delay divided by scrollMS. For example, at 450 ms
			// with scrollMS 100, two steps are due.
			int timeFromStart = Environment.TickCount - startTicks;
			int delta = timeFromStart - ticksDisabled;
			if (delta > 0)
			{
				int elapsed = delta / scrollMS;
				if (timerCounter < elapsed)
				{
					// Applies every step not yet applied in one move, so a late tick catches up
					// instead of falling behind.
					m_PageTop = Math.Max(m_PageHeightSmall - m_PageHeightFull, Math.Min(0, m_PageTop + scrollStep * (elapsed - timerCounter)));
					timerCounter = elapsed;
					Invalidate();
					CreateScrollEvent();
				}
			}
		}
		#endregion
		void PaintMethod(Graphics g, Rectangle client)
		{
			try
			{
				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
				g.FillRectangle(Brushes.White, client);
				int Height = BarLength;
				if (m_Horizontal)
				{
					// Drawn as the vertical bar with x and y swapped.
					g.Transform = new Matrix(0, 1, 1, 0, client.Left - client.Top, client.Top - client.Left);
					// The matrix swaps x and y around the client origin, and the rectangle's sides
					// are swapped to match, so the vertical drawing below lands horizontally.
					client = new Rectangle(client.Left, client.Top, client.Height, client.Width);
				}
				// начнем рисование
				int visibleHeight = Height - 20;
				int visibleLength = (int)Math.Round((float)(m_PageHeightSmall * visibleHeight) / m_PageHeightFull);
				int visibleTop = (int)Math.Round((float)(-m_PageTop * (visibleHeight)) / m_PageHeightFull);

				g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
				gPath.Reset();

				// The thumb is two half-circles, one opening at the thumb top and one ending at
				// the thumb bottom, inset 2.5 px from the sides. CloseFigure joins them with
				// straight sides.
				gPath.AddArc(client.Left + 2.5f, client.Top + 10 + visibleTop, client.Width - 1 - 5, client.Width - 1 - 5, 180, 180);
				gPath.AddArc(client.Left + 2.5f, client.Top + 10 + visibleTop + visibleLength - client.Width + 5, client.Width - 1 - 5, client.Width - 1 - 5, 0, 180);
				gPath.CloseFigure();


				g.FillPath(gBrushFore, gPath);

				// The upper arrow is a 10 px wide, 5 px tall triangle centred 4 px from the top
				// edge.
				Point topCenter = new Point(client.Width / 2, 4);

				gPath.Reset();
				gPath.AddLine(client.Left + topCenter.X - 5, client.Top + topCenter.Y + 2.5f, client.Left + topCenter.X + 5, client.Top + topCenter.Y + 2.5f);
				gPath.AddLine(client.Left + topCenter.X + 5, client.Top + topCenter.Y + 2.5f, client.Left + topCenter.X + 0, client.Top + topCenter.Y - 2.5f);
				gPath.AddLine(client.Left + topCenter.X + 0, client.Top + topCenter.Y - 2.5f, client.Left + topCenter.X - 5, client.Top + topCenter.Y + 2.5f);
				gPath.CloseFigure();

				if (overTop)
				{
					g.FillPath(gBrushForeOver, gPath);
				}
				else
				{
					g.FillPath(gBrushFore, gPath);
				}

				// The lower arrow mirrors the upper one, centred 5 px from the bottom edge.
				topCenter = new Point(client.Width / 2, client.Height - 5);

				gPath.Reset();
				gPath.AddLine(client.Left + topCenter.X - 5, client.Top + topCenter.Y - 2.5f, client.Left + topCenter.X + 5, client.Top + topCenter.Y - 2.5f);
				gPath.AddLine(client.Left + topCenter.X + 5, client.Top + topCenter.Y - 2.5f, client.Left + topCenter.X + 0, client.Top + topCenter.Y + 2.5f);
				gPath.AddLine(client.Left + topCenter.X + 0, client.Top + topCenter.Y + 2.5f, client.Left + topCenter.X - 5, client.Top + topCenter.Y - 2.5f);
				gPath.CloseFigure();

				if (overBot)
				{
					g.FillPath(gBrushForeOver, gPath);
				}
				else
				{
					g.FillPath(gBrushFore, gPath);
				}
			}
			catch { }
		}


		#region Invisible Control mode
		/// <summary>
		/// The handlers are created lazily and cached, so each subscription and later removal on a
		/// parent uses the same delegate instance.
		/// </summary>
		private PaintEventHandler parentPaintDelegate
		{
			get
			{
				if (m_ParentPaintDelegate == null)
				{
					m_ParentPaintDelegate = new PaintEventHandler(ParentPaint);
				}
				return m_ParentPaintDelegate;
			}
		}
		private EventHandler parentParentDelegate
		{
			get
			{
				if (m_ParentParentDelegate == null)
				{
					m_ParentParentDelegate = new EventHandler(Changing);
				}
				return m_ParentParentDelegate;
			}
		}
		private EventHandler parentLocationDelegate
		{
			get
			{
				if (m_ParentLocationDelegate == null)
				{
					m_ParentLocationDelegate = new EventHandler(Changing);
				}
				return m_ParentLocationDelegate;
			}
		}
		private Control prevParent = null;
		private PaintEventHandler m_ParentPaintDelegate;
		private EventHandler m_ParentParentDelegate;
		private EventHandler m_ParentLocationDelegate;
		private bool m_DrawInvisible = false;

		[ System.ComponentModel.DefaultValue(false) ,System.ComponentModel.Category("Appearance")]
		public bool DrawInvisible
		{
			get
			{
				return m_DrawInvisible;
			}
			set
			{
				m_DrawInvisible = value;
				Invalidate();
			}
		}
		
		/// <summary>
		/// Moves the paint, parent-change and location hooks from the old parent to the new one, so
		/// only the current parent draws the hidden bar.
		/// </summary>
		protected override void OnParentChanged(EventArgs e)
		{
			if (prevParent != null)
			{
				prevParent.Paint -= parentPaintDelegate;
				prevParent.ParentChanged -= parentParentDelegate;
				prevParent.LocationChanged -= parentLocationDelegate;
			}
			prevParent = this.Parent;
			if (prevParent != null)
			{
				prevParent.Paint += parentPaintDelegate;
				prevParent.ParentChanged += parentParentDelegate;
				prevParent.LocationChanged += parentLocationDelegate;
			}

			base.OnParentChanged (e);
		}
		
		private void Changing(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void ParentPaint(object sender, PaintEventArgs e)
		{
			// The bar's bounds in the parent's coordinates. The bar is drawn into the parent's
			// Graphics only when it is hidden and DrawInvisible is set, and only if the bounds
			// overlap the area being repainted.
			Rectangle rect = new Rectangle(this.Left, this.Top, this.Width, this.Height);
			bool intersects = (Rectangle.Intersect(e.ClipRectangle, rect) != Rectangle.Empty);
			if (this.DrawInvisible && !this.Visible)
			{
				if (intersects)
					PaintMethod(e.Graphics, rect);
			}
		}
        protected override void OnLocationChanged(EventArgs e)
        {
			// When a hidden bar moves or resizes, the whole parent is repainted, so the old image
			// is erased and the bar is drawn at its new bounds.
			if (DrawInvisible && !this.Visible && prevParent != null)
			{
				prevParent.Refresh();
			}
			Invalidate();
			base.OnLocationChanged(e);
        }
        protected override void OnSizeChanged(EventArgs e)
        {
			if (DrawInvisible && !this.Visible && prevParent != null)
			{
				prevParent.Refresh();
			}
			base.OnSizeChanged(e);
        }
		#endregion
    }
}
