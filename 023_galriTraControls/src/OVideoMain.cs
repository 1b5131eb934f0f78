/*
 * Paints a set of video frames as tiles inside a rectangle of a host WinForms control and turns
 * that control's mouse events into tile-level actions. Setting Control subscribes the paint and
 * mouse handlers. Bounds, the bitmap count and CallMode only mark the cached tile layout stale,
 * and the VideoBorders getter rebuilds it on the next paint or hit test. With CallMode on and
 * exactly two bitmaps, the layout is one large tile plus a small inset near its lower left corner,
 * which can grow over the main tile and then swap order via Reverse; otherwise tiles are packed
 * into the grid that makes them widest. Bitmaps, Titles and PausedItems are parallel per-tile
 * arrays, and the tile at Myself gets a toggle button that raises Mute or Unmute.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

using LogServer = lanvaria.LogServer.Log;
using Application = System.Windows.Forms.Application;

namespace galriTra.Controls
{
	public class OVideoMain
	{
		#region События
        /// <summary>
        /// Raised on mouse-up over the own tile's toggle button when that click turns MyselfStarted
        /// off; sender is this object, args are the MouseEventArgs.
        /// </summary>
        public event EventHandler Mute;
        /// <summary>
        /// Counterpart of Mute, raised when the same toggle turns MyselfStarted back on.
        /// </summary>
        public event EventHandler Unmute;
        /// <summary>
        /// Raised on every mouse-up anywhere on the host control, before the Easy check, so it also
        /// fires in Easy mode.
        /// </summary>
        public event EventHandler VideoClick;
		#endregion
		#region Перевод
		/// <summary>
		/// Key prefix for the localized strings; SetLanguage appends one suffix per string.
		/// </summary>
		string m_LangPref = "cli.modules.phone.videoconf.";
		string you = "#Вы";
		string on = "#Включить";
		string off = "#Отключить";
		string isoff = "#Отключено";
		#endregion
		#region Поля
		Rectangle m_Bounds = Rectangle.Empty;
		Control m_Control = null;
		#endregion
		#region Конструктор
		public OVideoMain()
		{
			#region Перевод
			SetLanguage();
			#endregion
		}
		#region Перевод
		private void SetLanguage()
		{
            // Each string is looked up by prefix plus key, with the second argument as fallback;
            // this runs only from the constructor.
            you = lanvaria.Objects.Lang.Get(m_LangPref + "you", "Вы");
            on = lanvaria.Objects.Lang.Get(m_LangPref + "on", "Включить");
            off = lanvaria.Objects.Lang.Get(m_LangPref + "off", "Отключить");
            isoff = lanvaria.Objects.Lang.Get(m_LangPref + "isoff", "Отключено");
		}
		#endregion
		#endregion

		#region public свойства
		public Rectangle Bounds
		{
			get { return m_Bounds; }
			// Invalidates both the old and the new area so the vacated region is erased and the
			// new one painted, then marks the layout stale for VideoBorders to rebuild lazily.
			set
			{
				if (m_Bounds != value)
				{
					if (m_Control != null)
					{
						m_Control.Invalidate(m_Bounds);
					}
					m_Bounds = value;
					if (m_Control != null)
					{
						m_Control.Invalidate(m_Bounds);
					}
					CalcInvalidate();
				}
			}
		}
		public Control Control
		{
			get { return m_Control; }
			// Detaching with fresh delegate instances still removes the earlier subscriptions,
			// because delegates compare equal by target and method. The old control is invalidated
			// after its Paint handler is removed, so its repaint leaves the tiles off.
			set
			{
				if (m_Control != value)
				{
					if (m_Control != null)
					{
						m_Control.Paint -= new PaintEventHandler(Control_Paint);
						m_Control.MouseMove -= new MouseEventHandler(Control_MouseMove);
						m_Control.MouseLeave -= new EventHandler(Control_MouseLeave);
						m_Control.MouseDown -= new MouseEventHandler(Control_MouseDown);
						m_Control.MouseUp -= new MouseEventHandler(Control_MouseUp);
						m_Control.DoubleClick -= new EventHandler(Control_DoubleClick);
						m_Control.Invalidate(m_Bounds);
					}
					m_Control = value;
					if (m_Control != null)
					{
						m_Control.Paint += new PaintEventHandler(Control_Paint);
						m_Control.MouseMove += new MouseEventHandler(Control_MouseMove);
						m_Control.MouseLeave += new EventHandler(Control_MouseLeave);
						m_Control.MouseDown += new MouseEventHandler(Control_MouseDown);
						m_Control.MouseUp += new MouseEventHandler(Control_MouseUp);
						m_Control.DoubleClick += new EventHandler(Control_DoubleClick);
						m_Control.Invalidate(m_Bounds);
					}
				}
			}
		}
		#endregion

		#region public bitmap свойства
		public int Myself
		{
			get { return m_Myself; }
			set
			{
				if (m_Myself != value)
				{
					m_Myself = value;
					// Falls back to repainting the whole control when the index has no laid-out
					// tile. Without a control nothing is repainted.
					if (m_Myself >= 0 && m_Myself < Bitmaps.Length && m_Control != null && VideoBorders != null && VideoBorders.Length > m_Myself)
						m_Control.Invalidate(VideoBorders[m_Myself]);
					else if (m_Control != null)
						m_Control.Invalidate();
				}
			}
		}
		/// <summary>
		/// True while the own video is on; toggled by the own tile's button in Control_MouseUp.
		/// Only the own tile is repainted, and only if Myself has a laid-out tile.
		/// </summary>
		public bool MyselfStarted
		{
			get { return m_MyselfStarted; }
			set
			{
				if (m_MyselfStarted != value)
				{
					m_MyselfStarted = value;
					if (m_Myself >= 0 && m_Myself < Bitmaps.Length && m_Control != null && VideoBorders != null && VideoBorders.Length > m_Myself)
						m_Control.Invalidate(VideoBorders[m_Myself]);
				}
			}
		}
		/// <summary>
		/// Disables hover, press and double-click handling and the paused caption; the whole
		/// control is repainted because any tile's decoration may change.
		/// </summary>
		public bool Easy
		{
			get { return m_Easy; }
			set
			{
				if (m_Easy != value)
				{
					m_Easy = value;
					if (m_Control != null)
						m_Control.Invalidate();
				}
			}
		}
		#endregion

		#region public bitmap события
		/// <summary>
		/// Sender is the boxed int index of the double-clicked tile, not this object.
		/// </summary>
		public event EventHandler ItemDoubleClick;
		/// <summary>
		/// Raised when a tile's hide pill is pressed and released over the same pill; sender is the
		/// boxed int tile index.
		/// </summary>
		public event EventHandler ItemMinimizeClick;
		#endregion

		#region public bitmap методы
		/// <summary>
		/// Keeps the first min(old, new) entries of the three arrays; when shrinking, dropped
		/// bitmaps are disposed because this object owns them. Going from 4 to 2 keeps entries 0
		/// and 1 and disposes bitmaps 2 and 3. Negative counts throw; an unchanged count returns
		/// without repainting.
		/// </summary>
		public void SetBitmapCount(int count)
		{
			if (count < 0)
				throw new ArgumentException();
			if (count == Bitmaps.Length)
				return;
			Bitmap[] prevBitmaps = Bitmaps;
			string[] prevTitles = Titles;
			bool[] prevPausedItems = PausedItems;
			Bitmaps = new Bitmap[count];
			Titles = new string[count];
			PausedItems = new bool[count];
			if (prevBitmaps.Length <= Bitmaps.Length)
				for (int i = 0; i < prevBitmaps.Length; i++)
				{
					Bitmaps[i] = prevBitmaps[i];
					Titles[i] = prevTitles[i];
					PausedItems[i] = prevPausedItems[i];
				}
			else
			{
				for (int i = 0; i < Bitmaps.Length; i++)
				{
					Bitmaps[i] = prevBitmaps[i];
					Titles[i] = prevTitles[i];
					PausedItems[i] = prevPausedItems[i];
				}
				for (int i = Bitmaps.Length; i < prevBitmaps.Length; i++)
				{
					if (prevBitmaps[i] != null)
						TryDispose(prevBitmaps[i]);
				}
			}
			// Marks the layout stale before invalidating so the next paint lays out the new number
			// of tiles.
			CalcInvalidate();
			if (m_Control != null)
				m_Control.Invalidate(m_Bounds);
		}
		public int GetBitmapCount()
		{ return Bitmaps.Length; }
		/// <summary>
		/// Takes ownership of bmp: the bitmap it replaces is disposed, so a caller must not use a
		/// bitmap after passing a new one for the same index. Passing the bitmap already stored
		/// does nothing.
		/// </summary>
		public void SetBitmap(int index, Bitmap bmp)
		{
			if (index < 0 || index >= Bitmaps.Length)
				throw new ArgumentException();
			if (Bitmaps[index] != bmp)
			{
				Bitmap prev = Bitmaps[index];
				Bitmaps[index] = bmp;
				if (m_Control != null && VideoBorders != null && VideoBorders.Length > index)
				{
					// In call mode with Reverse set, bitmap 0 is drawn in slot 1 and bitmap 1 in
					// slot 0, so the other slot is repainted.
					if (CallMode && Reverse && VideoBorders.Length == 2)
						m_Control.Invalidate(VideoBorders[1 - index]);
					else
						m_Control.Invalidate(VideoBorders[index]);
				}
				// Disposed only after the array holds bmp, so the next paint draws the new bitmap
				// instead of the disposed one.
				if (prev != null)
					TryDispose(prev);
			}
		}

		/// <summary>
		/// Both wrappers always return true and catch nothing, so a failure reaches the caller;
		/// inside Control_Paint it ends in the logging catch.
		/// </summary>
		private static bool TryDrawImage(Graphics graphics, Image img, Rectangle rect)
		{ graphics.DrawImage(img, rect); return true; }
		private static bool TryDispose(Bitmap bmp)
		{ bmp.Dispose(); return true; }
		public void SetTitle(int index, string title)
		{
			if (index < 0 || index >= Titles.Length)
				throw new ArgumentException();
			if (Titles[index] != title)
			{
				Titles[index] = title;
				if (VideoBorders != null && VideoBorders.Length > index)
				{
					Rectangle rect = VideoBorders[index];
					// Repaints only the title strip below the tile: tile width plus hmargin on
					// each side, bmargin tall, where the grid paint draws titles.
					Rectangle tRect = new Rectangle(rect.Left - hmargin, rect.Bottom, rect.Width + 2 * hmargin, bmargin);
					m_Control.Invalidate(tRect);
				}
			}
		}
		/// <summary>
		/// A paused tile gets a dimmed border and pause overlay in grid mode; in call mode
		/// Control_Paint checks only entry 0 when choosing which slot to overlay.
		/// </summary>
		public void SetPausedItems(int index, bool paused)
		{
			if (index < 0 || index >= PausedItems.Length)
				throw new ArgumentException();

			if (PausedItems[index] != paused)
			{
				PausedItems[index] = paused;
				if (VideoBorders != null && VideoBorders.Length > index)
				{
					if (CallMode && Reverse && VideoBorders.Length == 2)
						m_Control.Invalidate(VideoBorders[1 - index]);
					else
						m_Control.Invalidate(VideoBorders[index]);
				}
			}
		}
		/// <summary>
		/// Out-of-range indexes return null here (false in GetPausedItems) instead of throwing like
		/// the setters.
		/// </summary>
		public Bitmap GetBitmap(int index)
		{
			if (Bitmaps.Length > index && index >= 0)
				return Bitmaps[index];
			else
				return null;
		}
		public string GetTitle(int index)
		{
			if (Titles.Length > index && index >= 0)
				return Titles[index];
			else
				return null;
		}
		public bool GetPausedItems(int index)
		{
			if (PausedItems.Length > index && index >= 0)
				return PausedItems[index];
			else
				return false;
		}
		#endregion

		#region public call методы
		public bool CallMode
		{
			get { return m_CallMode; }
			set
			{
				if (m_CallMode != value)
				{
					// Sets m_InvalidSize directly, as CalcInvalidate does, so the next paint
					// switches between the call layout and the grid.
					m_CallMode = value;
					m_InvalidSize = true;
					if (m_Control != null)
						m_Control.Invalidate(m_Bounds);
				}
			}
		}
		#endregion

		#region private bitmap
		private bool m_Easy = false;
		/// <summary>
		/// Tracks three hover states, namely the tile under the pointer, its hide pill, and the own
		/// tile's toggle button, and invalidates only areas whose look changes.
		/// </summary>
		private void Control_MouseMove(object sender, MouseEventArgs e)
		{
			if (m_Easy)
				return;
			Rectangle[] borders = VideoBorders;
			if (borders == null)
				return;
			int prevVideo = m_HoverVideo;
			int prevCross = m_HoverCross;
			int[] indexes = GetIndexes(e.X, e.Y);
			int i = indexes[0];
			int cross = indexes[1];
			// While a hide pill is held down, moving onto another tile keeps the previous hover
			// and clears pill hover, so the pressed tile stays highlighted until release.
			if (m_DownCross != -1 && m_DownCross != i)
			{
				i = prevVideo;
				cross = -1;
			}
			if (i != prevVideo)
			{
				m_HoverVideo = i;
				if (prevVideo != -1 && borders.Length > prevVideo)
				{
					Rectangle prevRect = borders[prevVideo];
					// Inflated by 5 so the repaint covers the hover border drawn 2 pixels outside
					// the tile.
					prevRect.Inflate(5, 5);
					m_Control.Invalidate(prevRect);
				}
				if (i != -1 && borders.Length > i)
				{
					Rectangle newRect = borders[i];
					newRect.Inflate(5, 5);
					m_Control.Invalidate(newRect);
				}
			}
			if (cross != prevCross)
			{
				m_HoverCross = cross;
				if (prevCross != -1 && borders.Length > prevCross)
				{
					// borders[prevCross] is the whole tile, so the full tile including its pill is
					// repainted.
					Rectangle prevRect = borders[prevCross];
					prevRect.Inflate(2, 2);
					m_Control.Invalidate(prevRect);
				}
				if (cross != -1 && borders.Length > cross)
				{
					Rectangle newRect = borders[cross];
					newRect.Inflate(2, 2);
					m_Control.Invalidate(newRect);
				}
			}
			if (i != -1 && i == m_Myself)
			{
				Rectangle rect = borders[i];
				// Same geometry as the paint code: a 110x40 box centered in the tile and a 90x22
				// button 5 pixels below it. For a 300x200 tile at (0,0) the box is (95,80,110,40)
				// and the button (105,125,90,22).
				Rectangle mainStartStop = new Rectangle(rect.Left + (rect.Width - 110) / 2, rect.Top + (rect.Height - 40) / 2, 110, 40);
				Rectangle closeRect = new Rectangle(mainStartStop.Left + (mainStartStop.Width - 90) / 2, mainStartStop.Bottom + 5, 90, 22);
				int closeHover = closeRect.Contains(e.X, e.Y) ? i : -1;
				if (m_HoverClose != closeHover)
				{
					m_HoverClose = closeHover;
					m_Control.Invalidate(rect);
				}
			}
		}
		private void Control_MouseLeave(object sender, EventArgs e)
		{
			if (m_Easy)
				return;
			// (-1,-1) is used as a point outside the tiles, so hover state is cleared through the
			// normal move path.
			Control_MouseMove(this, new MouseEventArgs(MouseButtons.None, 0, -1, -1, 0));
		}
		/// <summary>
		/// Records which hide pill and which toggle button were pressed; Control_MouseUp acts only
		/// if the release lands on the same one.
		/// </summary>
		private void Control_MouseDown(object sender, MouseEventArgs e)
		{
			if (m_Easy)
				return;
			int[] indexes = GetIndexes(e.X, e.Y);
			int i = indexes[0];
			int cross = indexes[1];
			if (m_DownCross != cross)
			{
				m_DownCross = cross;
			}
			if (i != -1 && i == m_Myself)
			{
				Rectangle rect = VideoBorders[i];
				Rectangle mainStartStop = new Rectangle(rect.Left + (rect.Width - 110) / 2, rect.Top + (rect.Height - 40) / 2, 110, 40);
				Rectangle closeRect = new Rectangle(mainStartStop.Left + (mainStartStop.Width - 90) / 2, mainStartStop.Bottom + 5, 90, 22);
				int closeHover = closeRect.Contains(e.X, e.Y) ? i : -1;
				if (m_DownClose != closeHover)
				{
					m_DownClose = closeHover;
				}
			}
		}
		private void Control_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			Rectangle[] videoBorders = VideoBorders;
            VideoClick?.Invoke(this, e);
            if (m_Easy)
				return;
			int[] indexes = GetIndexes(e.X, e.Y);
			int i = indexes[0];
			int cross = indexes[1];
			if (i != -1 && i == m_Myself)
			{
				Rectangle rect = VideoBorders[i];
				Rectangle mainStartStop = new Rectangle(rect.Left + (rect.Width - 110) / 2, rect.Top + (rect.Height - 40) / 2, 110, 40);
				Rectangle closeRect = new Rectangle(mainStartStop.Left + (mainStartStop.Width - 90) / 2, mainStartStop.Bottom + 5, 90, 22);
				int closeDown = closeRect.Contains(e.X, e.Y) ? i : -1;
				if (m_DownClose == closeDown && m_DownClose != -1)
				{
					// Setting the property repaints the own tile; Unmute follows when it becomes
					// true, Mute when it becomes false.
					MyselfStarted = !MyselfStarted;
					m_Control.Invalidate(rect);
					if (MyselfStarted)
					{
                        Unmute?.Invoke(this, e);
                    }
					else
					{
                        Mute?.Invoke(this, e);
                    }
				}
			}
			// Press state is cleared on every release, so the next press starts fresh.
			m_DownClose = -1;
			if (m_DownCross == cross && m_DownCross != -1)
			{
                // The pill action fires only when press and release were over the same tile's
                // pill.
                ItemMinimizeClick?.Invoke(cross, e);
			}
			m_DownCross = -1;
			// Re-runs hover tracking now that m_DownCross is cleared, so hover follows the release
			// point.
			Control_MouseMove(this, new MouseEventArgs(MouseButtons.None, 0, e.X, e.Y, 0));
		}
		private void Control_DoubleClick(object sender, EventArgs e)
		{
			if (m_Easy)
				return;
			if (ItemDoubleClick == null)
				return;
			// DoubleClick carries no coordinates, so the current screen cursor position is
			// converted into client coordinates.
			Point pt = m_Control.PointToClient(Control.MousePosition);
			int[] indexes = GetIndexes(pt.X, pt.Y);
			int i = indexes[0];
			if (i != -1)
				ItemDoubleClick(i, e);
		}
		#endregion

		#region private bitmap поля
		/// <summary>
		/// Parallel per-tile arrays of equal length; only SetBitmapCount replaces them.
		/// </summary>
		Bitmap[] Bitmaps = new Bitmap[0];
		string[] Titles = new string[0];
		bool[] PausedItems = new bool[0];
		/// <summary>
		/// Index of the own tile, -1 for none; that tile is mirrored in the grid, titled with the
		/// localized you string and given the toggle button.
		/// </summary>
		int m_Myself = -1;
		bool m_MyselfStarted = true;

		bool m_CallMode = false;
		/// <summary>
		/// True when the VideoBorders getter must rebuild m_VideoBorders.
		/// </summary>
		bool m_InvalidSize = true;

		/// <summary>
		/// In call mode, swaps which bitmap fills the main slot; flipped by RollStop when the grow
		/// animation ends.
		/// </summary>
		bool Reverse = false;
		bool m_Rolling = false;
		/// <summary>
		/// Roll animation length in Environment.TickCount milliseconds; m_RollStart holds the tick
		/// when it began.
		/// </summary>
		static float m_RollTime = 80;
		float m_RollStart = 0;
		volatile string rolltext = "";

		/// <summary>
		/// Tile width-to-height ratio, 10/9 * 11/10 = 110/90, about 1.222; a 275 pixel tall tile is
		/// about 336 pixels wide.
		/// </summary>
		float prop = 10f / 9f * 11f / 10f;
		/// <summary>
		/// Grid spacing: hmargin on each side of a tile, tmargin above it, bmargin below it for the
		/// title.
		/// </summary>
		int hmargin = 10;
		int tmargin = 5;
		int bmargin = 20;
		#endregion

		#region private отрисовка поля
		/// <summary>
		/// gPath is the 65x16 hide-pill outline; it and the pens, brushes and fonts below are
		/// created on the first grid paint and kept for the object's life.
		/// </summary>
		GraphicsPath gPath;
		Pen blackPen;
		Pen blackPenLight;
		Pen whitePen;
		Pen whitePenLight;
		Pen blackPenBold;
		Pen whitePenBold;
		SolidBrush blackBrush;
		SolidBrush whiteBrush;
		SolidBrush blackBrushBold;
		SolidBrush whiteBrushBold;
		SolidBrush blackBrushSuperBold;
		Font font;
		Font fontcross;
		Font closefont;
		Font closedfont;
		StringFormat sf;
		#endregion

		#region private bitmap координаты
		/// <summary>
		/// Cached tile rectangles, read through VideoBorders, which rebuilds them when stale.
		/// </summary>
		Rectangle[] m_VideoBorders;

		#endregion
		/// <summary>
		/// Hover and press state by tile index, -1 for none: the Cross fields track a tile's hide
		/// pill, the Close fields the own tile's toggle button.
		/// </summary>
		int m_HoverVideo = -1;
		int m_HoverCross = -1;
		int m_HoverClose = -1;

		int m_DownCross = -1;
		int m_DownClose = -1;

		#region private bitmap методы
		private void RollStart()
		{
			// Starts the grow animation once; calls while already rolling are ignored.
			if (!m_Rolling)
			{
				m_RollStart = (uint)Environment.TickCount;
				m_Rolling = true;
				m_Control.Invalidate(m_Bounds);
			}
		}
		private void RollStop()
		{
			Reverse = !Reverse;
			m_Rolling = false;
			m_Control.Invalidate(m_Bounds);
		}
		/// <summary>
		/// Elapsed milliseconds since the roll began, capped at m_RollTime, or 0 when not rolling;
		/// the cap lets the layout detect the end by equality.
		/// </summary>
		private float TimeInRoll()
		{
			if (m_Rolling)
			{
				float now = (uint)Environment.TickCount;
				return Math.Min(m_RollTime, now - m_RollStart);
			}
			return 0;
		}
		void Application_Idle(object sender, EventArgs e)
		{
			// Keeps requesting repaints while a call-mode roll runs, so each frame advances the
			// animation.
			if (m_Rolling && m_CallMode && Bitmaps.Length == 2)
			{
				m_Control.Invalidate(m_Bounds);
			}
		}
		private void CalcInvalidate()
		{
			m_InvalidSize = true;
		}
		// координаты отображаемых видео областей
		// на основе bounds и bitmaps
		private Rectangle[] VideoBorders
		{
			get
			{
				if (m_InvalidSize)
				{
					m_InvalidSize = false;
					// Empty Bounds means nothing to lay out; callers treat null as no tiles.
					if (Bounds == Rectangle.Empty)
						return null;
					int bitmapCount = GetBitmapCount();
					m_VideoBorders = new Rectangle[bitmapCount];
					if (m_CallMode && bitmapCount == 2)
					{
						float roll = TimeInRoll();
						// Once the full roll time is reached, RollStop swaps Reverse and the inset
						// is laid out at rest for the new order.
						if (roll == m_RollTime)
						{ RollStop(); roll = 0; }
						float param = roll / m_RollTime;
						// Ease-out: param goes from 0 to 1, fast at first and slowing at the end;
						// halfway in time, 0.5 becomes 0.75.
						param = 1 - (1 - param) * (1 - param);
						float unparam = 1 - param;

						int w = m_Bounds.Width;
						int h = m_Bounds.Height;
						// Fits the main tile to the prop ratio inside Bounds and centers it:
						// 550x400 gives h*prop ≈ 488.9 < 550, so the tile is 488x400 with left
						// offset 31.
						if (w > h * prop)
							w = (int)(h * prop);
						else
							h = (int)(w / prop);

						int left = m_Bounds.Left + (m_Bounds.Width - w) / 2;
						int top = m_Bounds.Top + (m_Bounds.Height - h) / 2;
						m_VideoBorders[0] = new Rectangle(left, top, w, h);

						// At rest the inset is 30% of the main tile, 10 pixels in from its left
						// and bottom edges (about 146x120 for a 488x400 tile); as param reaches 1
						// it interpolates to the main tile.
						float c = 10;
						float ws = w * 0.3f;
						float hs = h * 0.3f;

						float l = left + c * unparam;
						float t = top + (h - c - hs) * unparam;
						float W = ws * unparam + w * param;
						float H = hs * unparam + h * param;

						// Right and bottom edges are rounded on their own and the size taken as
						// the difference, so each edge sits on the rounded position of its float
						// coordinate.
						int rl = (int)Math.Round(l);
						int rt = (int)Math.Round(t);
						int rw = (int)Math.Round(l + W) - rl;
						int rh = (int)Math.Round(t + H) - rt;

						m_VideoBorders[1] = new Rectangle(rl, rt, rw, rh);
					}
					else
					{
						m_Rolling = false;
						float bestW = 0;
						int bestCountXY = 1;
						int bestCountX = 0;
						// Tries every row count and keeps the widest tile; ties keep fewer rows.
						// For 3 tiles in 800x600: 1 row gives width 246.7, 2 rows (2 columns)
						// 336.1 limited by height 275, 3 rows 213.9, so 2x2 wins.
						for (int countXY = 1; countXY <= bitmapCount; countXY++)
						{
							int countX = (bitmapCount + countXY - 1) / countXY;
							float w = (float)(Bounds.Width - 2 * hmargin * countX) / countX;
							float h = (float)(Bounds.Height - (tmargin + bmargin) * countXY) / countXY;
							w = Math.Min(w, h * prop);
							if (bestW < w)
							{
								bestW = w;
								bestCountXY = countXY;
								bestCountX = countX;
							}
						}
						float bestH = bestW / prop;

						// Rows are centered vertically; each row block is tile height plus tmargin
						// and bmargin, with the tile starting tmargin into it.
						float temptop = Bounds.Top + (Bounds.Height - bestCountXY * (bestH + tmargin + bmargin)) / 2 + tmargin;
						for (int y = 0; y < bestCountXY; y++)
						{
							// The last row may be shorter and is centered on its own; 3 tiles in a
							// 2x2 grid leave one centered tile in row two.
							int countX = Math.Min(bestCountX, bitmapCount - y * bestCountX);
							float templeft = Bounds.Left + (Bounds.Width - countX * bestW - (countX - 1) * 2 * hmargin) / 2;
							for (int x = 0; x < countX; x++)
							{
								// Sizes are clamped to at least 1 so a tiny Bounds still yields
								// non-empty rectangles.
								m_VideoBorders[x + y * bestCountX] = new Rectangle((int)templeft, (int)temptop, (int)Math.Max(1, bestW), (int)Math.Max(1, bestH));
								templeft += 2 * hmargin + bestW;
							}
							temptop += tmargin + bmargin + bestH;
						}
					}
				}
				return m_VideoBorders;
			}
		}
		/// <summary>
		/// Returns {tile index, hide-pill index}, each -1 for none. The pill is the 65x16 area 8
		/// pixels in from the tile's top right and counts only with more than one bitmap; the first
		/// tile containing the point wins.
		/// </summary>
		private int[] GetIndexes(int x, int y)
		{
			int i = -1;
			int closeIndex = -1;
			Rectangle[] borders = VideoBorders;
			int bitmapCount = Bitmaps.Length;
			if (borders != null)
				for (int j = 0; j < borders.Length; j++)
				{
					Rectangle rect = borders[j];
					if (rect.Contains(x, y))
					{
						i = j;
						Rectangle closeRect = new Rectangle(rect.Right - 8 - 65, rect.Top + 8, 65, 16);
						if (closeRect.Contains(x,y) && bitmapCount > 1)
						{
							closeIndex = j; break;
						}
						break;
					}
				}
			return new int[] { i, closeIndex };
		}
		private void Control_Paint(object sender, PaintEventArgs e)
		{ 
			// Any exception during painting is logged and swallowed, so one bad frame does not
			// escape the host control's paint.
			try
			{
			if (!e.ClipRectangle.IntersectsWith(m_Bounds))
				return;
			if (m_Rolling)
			{
				// While rolling, the layout is marked stale on every paint so the inset follows
				// the current time.
				CalcInvalidate();
				float a = (uint)Environment.TickCount;
				rolltext += a.ToString() + "\r\n";
			}
			else if (rolltext != "")
			{
				string curtext = rolltext;
				rolltext = "";
			}
			Rectangle[] borders = VideoBorders;
			if (borders == null)
				return;

			// Call mode: slot 0 is the main tile, slot 1 the inset. Bitmaps[1] is drawn mirrored
			// in whichever slot it occupies and Bitmaps[0] never is.
			if (m_CallMode && borders.Length == 2)
			{
				Bitmap first = null;
				Bitmap second = null;
				if (Reverse)
				{
					first = Bitmaps[1];
					second = Bitmaps[0];
				}
				else
				{
					first = Bitmaps[0];
					second = Bitmaps[1];
				}

				if (first != null)
				{
					if (!Reverse)
					{
						TryDrawImage(e.Graphics, first, borders[0]);
					}
					else
					{
						Rectangle slot = borders[0];
						// Mirrors within the slot: x maps to 2*Left + Width - 0.5 - x, so for Left
						// 31 and Width 488 the left edge 31 lands at 518.5.
						e.Graphics.Transform = new Matrix(-1, 0, 0, 1, slot.Width + 2 * slot.Left - 0.5f, 0);
						TryDrawImage(e.Graphics, first, slot);
						e.Graphics.ResetTransform();
					}
				}
				else
				{
					Bitmap usernoimg = VideoConfResources.UserWhite;
					Rectangle fitted = borders[0];
					// Adjusts one axis to the placeholder's aspect ratio, keeping it centered: a
					// 200x100 slot with a 50x50 image gives 200*50 > 50*100, so x inflates by (100
					// - 200)/2 = -50, a centered 100x100.
					if (fitted.Width * usernoimg.Height > usernoimg.Width * fitted.Height)
						fitted.Inflate((fitted.Height * usernoimg.Width / usernoimg.Height - fitted.Width) / 2, 0);
					else
						fitted.Inflate(0, (fitted.Width * usernoimg.Height / usernoimg.Width - fitted.Height) / 2);
					e.Graphics.FillRectangle(Brushes.White, borders[0]);
					e.Graphics.DrawImage(usernoimg, fitted, 0, 0, usernoimg.Width, usernoimg.Height, GraphicsUnit.Pixel);
				}

				Rectangle mrect = borders[1];

				// Frames the inset one pixel outside its rectangle so it stands out over the main
				// tile.
				e.Graphics.DrawRectangle(Pens.DarkGray, mrect.Left - 1, mrect.Top - 1, mrect.Width + 1, mrect.Height + 1);
				blackBrush = blackBrush ?? new SolidBrush(Color.FromArgb(80, Color.Black));
				whiteBrush = whiteBrush ?? new SolidBrush(Color.FromArgb(120, Color.White));
				blackBrushBold = blackBrushBold ?? new SolidBrush(Color.FromArgb(155, Color.Black));
				whiteBrushBold = whiteBrushBold ?? new SolidBrush(Color.FromArgb(180, Color.White));
				// Slot 0 overlay: with Reverse it depends on MyselfStarted, otherwise on
				// PausedItems[0].
				if ((Reverse && !m_MyselfStarted) || (!Reverse && PausedItems[0]))
				{
					RectangleF arect = borders[0];
					Rectangle brect = new Rectangle((int)arect.Left + (int)(arect.Width - 110) / 2, (int)arect.Top + (int)(arect.Height - 20) / 2, 110, 20);
					Brush whiteb = null;
					Brush boldb = null;
					if (m_Control.BackColor == Color.White)
					{
						whiteb = whiteBrush;
						boldb = blackBrushBold;
					}
					else
					{
						whiteb = blackBrush;
						boldb = whiteBrushBold;
					}
					e.Graphics.FillRectangle(whiteb, arect);
					// The pause sign is two bars, each 2/5 of a 20x20 square, leaving a 1/5 gap.
					RectangleF mrect1 = new RectangleF(brect.Left + (brect.Width - 20) / 2 - 0.5f, brect.Top - 0.5f, 20, 20);
					GraphicsPath startPath = new GraphicsPath();
					startPath.AddRectangle(new RectangleF(mrect1.Left, mrect1.Top, mrect1.Width * 2 / 5, mrect1.Height));
					startPath.AddRectangle(new RectangleF(mrect1.Right - mrect1.Width * 2 / 5, mrect1.Top, mrect1.Width * 2 / 5, mrect1.Height));
					e.Graphics.FillPath(boldb, startPath);
					startPath.Dispose();
				}

				if (second != null)
				{
					if (Reverse)
					{
						TryDrawImage(e.Graphics, second, borders[1]);
					}
					else
					{
						Rectangle slot = borders[1];
						e.Graphics.Transform = new Matrix(-1, 0, 0, 1, slot.Width + 2 * slot.Left - 0.5f, 0);
						TryDrawImage(e.Graphics, second, slot);
						e.Graphics.ResetTransform();
					}
				}
				else
				{
					Bitmap usernoimg = VideoConfResources.UserWhite;
					Rectangle fitted = borders[1];
					if (fitted.Width * usernoimg.Height > usernoimg.Width * fitted.Height)
						fitted.Inflate((fitted.Height * usernoimg.Width / usernoimg.Height - fitted.Width) / 2, 0);
					else
						fitted.Inflate(0, (fitted.Width * usernoimg.Height / usernoimg.Width - fitted.Height) / 2);
					e.Graphics.FillRectangle(Brushes.White, borders[1]);
					e.Graphics.DrawImage(usernoimg, fitted, 0, 0, usernoimg.Width, usernoimg.Height, GraphicsUnit.Pixel);
				}
				// Slot 1 overlay uses the same two inputs with the Reverse cases swapped.
				if ((!Reverse && !m_MyselfStarted) || (Reverse && PausedItems[0]))
				{
					RectangleF brect = borders[1];
					Rectangle prect = new Rectangle((int)brect.Left + (int)(brect.Width - 110) / 2, (int)brect.Top + (int)(brect.Height - 20) / 2, 110, 20);
					Brush whiteb = null;
					Brush boldb = null;
					if (m_Control.BackColor == Color.White)
					{
						whiteb = whiteBrush;
						boldb = blackBrushBold;
					}
					else
					{
						whiteb = blackBrush;
						boldb = whiteBrushBold;
					}
					e.Graphics.FillRectangle(whiteb, brect);
					RectangleF rectStart = new RectangleF(prect.Left + (prect.Width - 20) / 2 - 0.5f, prect.Top - 0.5f, 20, 20);
					GraphicsPath startPath = new GraphicsPath();
					startPath.AddRectangle(new RectangleF(rectStart.Left, rectStart.Top, rectStart.Width * 2 / 5, rectStart.Height));
					startPath.AddRectangle(new RectangleF(rectStart.Right - rectStart.Width * 2 / 5, rectStart.Top, rectStart.Width * 2 / 5, rectStart.Height));
					e.Graphics.FillPath(boldb, startPath);
					startPath.Dispose();
				}
			}
			else
			{
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				#region константы
				// Pens, brushes, fonts and the pill path are created once, on the first grid-mode
				// paint, and reused afterwards. Call mode draws the pause overlay with blackBrush,
				// whiteBrush and the bold brushes, and creates any of them still missing itself.
				if (gPath == null)
				{
					gPath = new GraphicsPath();
					gPath.AddArc(0, 0, 16, 16, 90, 180);
					gPath.AddArc(16 * 3 + 1, 0, 16, 16, -90, 180);
					gPath.CloseFigure();
					gPath.Transform(new Matrix(1, 0, 0, 1, -0.5f, -0.5f));

					blackPen = new Pen(Color.FromArgb(80, Color.Black));
					blackPenLight = new Pen(Color.FromArgb(50, Color.Black));
					whitePen = new Pen(Color.FromArgb(120, Color.White));
					whitePenLight = new Pen(Color.FromArgb(70, Color.White));
					blackPenBold = new Pen(Color.FromArgb(180, Color.Black));
					whitePenBold = new Pen(Color.FromArgb(180, Color.White));
					blackBrush = new SolidBrush(Color.FromArgb(80, Color.Black));
					whiteBrush = new SolidBrush(Color.FromArgb(120, Color.White));
					blackBrushBold = new SolidBrush(Color.FromArgb(155, Color.Black));
					whiteBrushBold = new SolidBrush(Color.FromArgb(180, Color.White));
					blackBrushSuperBold = new SolidBrush(Color.FromArgb(180, Color.Black));
					font = new Font("Microsoft Sans Serif", 7);
					fontcross = new Font("Microsoft Sans Serif", 8);
					closefont = new Font("Microsoft Sans Serif", 10);
					closedfont = new Font("Microsoft Sans Serif", 14);
					sf = new StringFormat(StringFormat.GenericTypographic)
					{
						Alignment = StringAlignment.Center,
						LineAlignment = StringAlignment.Center,
						Trimming = StringTrimming.EllipsisCharacter,
						FormatFlags = StringFormatFlags.NoWrap
					};
				}
				// Title brush contrasts with the host background: near-opaque black on white,
				// translucent white otherwise.
				Brush boldbrush = (m_Control.BackColor == Color.White) ? blackBrushSuperBold : whiteBrushBold;
				#endregion

				for (int i = 0; i < borders.Length; i++)
				{
					Rectangle rect = borders[i];
					// Zero-width tiles are skipped entirely.
					if (rect.Width < 1)
						continue;

					// Only tiles in the clip rectangle redraw their image; borders, titles and
					// overlays are drawn for every tile and clipped by the graphics.
					if (e.ClipRectangle.IntersectsWith(rect))
					{
						Bitmap img = Bitmaps[i];
						if (img != null)
						{
							// The own tile is mirrored with the same slot-reflecting transform as
							// in call mode.
							if (i != Myself)
								TryDrawImage(e.Graphics, img, rect);
							else
							{
								e.Graphics.Transform = new Matrix(-1, 0, 0, 1, rect.Width + 2 * rect.Left - 0.5f, 0);
								TryDrawImage(e.Graphics, img, rect);
								e.Graphics.ResetTransform();
							}
						}
						else
						{
							Bitmap usernoimg = (m_Control.BackColor != Color.White) ? VideoConfResources.UserBlack : VideoConfResources.UserWhite;
							Rectangle fitted = rect;
							if (fitted.Width * usernoimg.Height > usernoimg.Width * fitted.Height)
								fitted.Inflate((fitted.Height * usernoimg.Width / usernoimg.Height - fitted.Width) / 2, 0);
							else
								fitted.Inflate(0, (fitted.Width * usernoimg.Height / usernoimg.Width - fitted.Height) / 2);
							e.Graphics.DrawImage(usernoimg, fitted, 0, 0, usernoimg.Width, usernoimg.Height, GraphicsUnit.Pixel);
						}
					}

					// Hover gets the bold pen, a stopped own tile or paused tile the light pen,
					// the rest the normal pen; each is drawn 2 pixels outside the tile.
					if (m_Control.BackColor == Color.White)
						if (i == m_HoverVideo)
							e.Graphics.DrawRectangle(blackPenBold, rect.Left - 2, rect.Top - 2, rect.Width + 3, rect.Height + 3);
						else if (i == Myself && !m_MyselfStarted || PausedItems[i])
							e.Graphics.DrawRectangle(blackPenLight, rect.Left - 2, rect.Top - 2, rect.Width + 3, rect.Height + 3);
						else
							e.Graphics.DrawRectangle(blackPen, rect.Left - 2, rect.Top - 2, rect.Width + 3, rect.Height + 3);
					else
						if (i == m_HoverVideo)
							e.Graphics.DrawRectangle(whitePenBold, rect.Left - 2, rect.Top - 2, rect.Width + 3, rect.Height + 3);
					else if (i == Myself && !m_MyselfStarted || PausedItems[i])
						e.Graphics.DrawRectangle(whitePenLight, rect.Left - 2, rect.Top - 2, rect.Width + 3, rect.Height + 3);
					else
						e.Graphics.DrawRectangle(whitePen, rect.Left - 2, rect.Top - 2, rect.Width + 3, rect.Height + 3);

					if (rect.Width > 10)
					{
						string title = null;
						// The own tile always shows the localized you text instead of its stored
						// title.
						if (i == m_Myself)
							title = you;
						else if (i < Titles.Length)
							title = Titles[i];
						if (title != null)
							e.Graphics.DrawString(title, font, boldbrush, new RectangleF(rect.Left, rect.Bottom, rect.Width, bmargin), sf);
					}

					// The 110x40 box centered in the tile holds the pause sign and the off
					// caption; the own tile's toggle button sits 5 pixels below it.
					Rectangle closeRect = new Rectangle(rect.Left + (rect.Width - 110) / 2, rect.Top + (rect.Height - 40) / 2, 110, 40);
					// Reads as (own tile and stopped) or paused.
					if (i == Myself && !m_MyselfStarted || PausedItems[i])
					{
						RectangleF realrect = rect;
						realrect.Offset(-0.5f, -0.5f);
						Brush whiteb = null;
						Brush boldb = null;
						Brush boldb1 = null;
						if (m_Control.BackColor == Color.White)
						{
							whiteb = whiteBrush;
							boldb = blackBrushBold;
							boldb1 = blackBrushSuperBold;
						}
						else
						{
							whiteb = blackBrush;
							boldb = whiteBrushBold;
							boldb1 = whiteBrushBold;
						}
						e.Graphics.FillRectangle(whiteb, realrect);
						RectangleF rectStart = new RectangleF(closeRect.Left + (closeRect.Width - 20) / 2 - 0.5f, closeRect.Top - 0.5f, 20, 20);
						GraphicsPath startPath = new GraphicsPath();
						startPath.AddRectangle(new RectangleF(rectStart.Left, rectStart.Top, rectStart.Width * 2 / 5, rectStart.Height));
						startPath.AddRectangle(new RectangleF(rectStart.Right - rectStart.Width * 2 / 5, rectStart.Top, rectStart.Width * 2 / 5, rectStart.Height));
						e.Graphics.FillPath(boldb, startPath);
						startPath.Dispose();
						if (!m_Easy)
						{
							// The caption fills the lower half of the box, just under the pause
							// sign.
							Rectangle rectClosed = new Rectangle(closeRect.Left, closeRect.Top + 20, closeRect.Width, 20);
							if (e.ClipRectangle.IntersectsWith(rectClosed))
								e.Graphics.DrawString(isoff, closedfont, boldb1, rectClosed, sf);
						}
					}

					// Hover decorations: the hide pill when there is more than one tile, and the
					// toggle button on the own tile.
					if (i == m_HoverVideo)
					{
						int bitmapCount = Bitmaps.Length;
						if (bitmapCount > 1)
						{
							using (Matrix mCross = new Matrix(1, 0, 0, 1, rect.Right - 65 - 8, rect.Top + 8))
							{
								e.Graphics.Transform = mCross;
							}
							// The pill is darker while the pointer is over it, matching the hit
							// area in GetIndexes.
							if (i == m_HoverCross)
								e.Graphics.FillPath(blackBrushBold, gPath);
							else
								e.Graphics.FillPath(blackBrush, gPath);
							e.Graphics.ResetTransform();

							int closeWidth = 14;
							int textShift = 1;
							// A small downward triangle drawn at the pill's left, before its text.
							GraphicsPath closePath = new GraphicsPath();
							closePath.AddLine(0, 0, 5, 5);
							closePath.AddLine(10, 0, 0, 0);
							closePath.CloseFigure();
							using (Matrix mClose = new Matrix(1, 0, 0, 1, rect.Right - 65 - 8 + 5f, rect.Top + 8 + 6 - 0.5f))
							{
								closePath.Transform(mClose);
							}
							if (i == m_HoverCross)
							{
								e.Graphics.FillPath(whiteBrushBold, closePath);
								e.Graphics.DrawString("Скрыть", fontcross, whiteBrushBold, new RectangleF(rect.Right - 65 + closeWidth - 8, rect.Top + 8 - 1, 65 - closeWidth - textShift, 16), sf);
							}
							else
							{
								e.Graphics.FillPath(whiteBrush, closePath);
								e.Graphics.DrawString("Скрыть", fontcross, whiteBrush, new RectangleF(rect.Right - 65 + closeWidth - 8, rect.Top + 8 - 1, 65 - closeWidth - textShift, 16), sf);
							}
							closePath.Dispose();
						}

						if (i == Myself)
						{
							Rectangle closeMouseRect = new Rectangle(closeRect.Left + (closeRect.Width - 90) / 2, closeRect.Bottom + 5, 90, 22);
							GraphicsPath path = new GraphicsPath();
							// Pill outline: half-circle arcs at each end, as wide as the button is
							// tall, built at the origin and placed by the world transform.
							path.AddArc(0, 0, closeMouseRect.Height, closeMouseRect.Height, 90, 180);
							path.AddArc(closeMouseRect.Width - closeMouseRect.Height, 0, closeMouseRect.Height, closeMouseRect.Height, -90, 180);
							path.CloseFigure();
							path.Transform(new Matrix(1, 0, 0, 1, -0.5f, -0.5f));

							using (Matrix mClose = new Matrix(1, 0, 0, 1, closeMouseRect.Left, closeMouseRect.Top))
							{
								e.Graphics.Transform = mClose;
							}
							Brush blackb, boldblackb, whiteb, boldwhiteb;
							// On a non-white background the light and dark brushes swap roles so
							// the button stays readable.
							if (m_Control.BackColor == Color.White)
							{
								blackb = blackBrush;
								boldblackb = blackBrushBold;
								whiteb = whiteBrush;
								boldwhiteb = whiteBrushBold;
							}
							else
							{
								blackb = whiteBrush;
								boldblackb = whiteBrushBold;
								whiteb = blackBrushBold;
								boldwhiteb = blackBrushSuperBold;
							}
							if (i == m_HoverClose)
								e.Graphics.FillPath(boldblackb, path);
							else
								e.Graphics.FillPath(blackb, path);
							e.Graphics.ResetTransform();
							path.Dispose();

							RectangleF closeFontRect = closeMouseRect;
							closeFontRect.Inflate(-closeMouseRect.Height * 2 / 5, 0);

							// The label names the action: the off text while video runs, the on
							// text while stopped.
							string offon = (m_MyselfStarted) ? off : on;
							if (i == m_HoverClose)
								e.Graphics.DrawString(offon, closefont, boldwhiteb, closeFontRect, sf);
							else
								e.Graphics.DrawString(offon, closefont, whiteb, closeFontRect, sf);
						}
					}
				}
			}
			}
			catch(Exception ex)
			{
				LogServer.Write(ex.ToString());
			}
		}
		#endregion
	}
}
