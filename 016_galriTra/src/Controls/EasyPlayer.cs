/*
 * Draws a compact media player made of a round play/pause button, a smaller round stop button and
 * a seek track with position and duration text, all in milliseconds. Between external Position
 * updates, the displayed position moves on its own. DrawTimerUpdate stores a base position and the
 * current tick count, and DrawTimer_Elapsed adds the elapsed milliseconds to that base. The
 * elapsed handler runs on a System.Timers thread, so position state is read and written under a
 * lock on m_DrawTimer. Clicks change State and raise the matching events, and a press on the track
 * raises OnSetPosition.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Timers;

namespace galriTra.Controls
{
	public class EasyPlayer : System.Windows.Forms.Control
	{
		public enum EState { None, Play, Pause, Stop }
		// States
		private EState m_State = EState.Stop;
		public EState State
		{
			get { return m_State; }
			set
			{
				if (m_State != value)
				{
					this.m_State = value;
					// Restarts or stops extrapolation to fit the new state, based on the current
					// position.
					DrawTimerUpdate(m_Position);
					this.Invalidate();
				}
			}
		}
		// Duration
		private uint m_Duration = 9550999;
		public uint Duration
		{
			get { return m_Duration; }
			set
			{
				this.m_Duration = value;
				this.Invalidate();
			}
		}
		// Position
		private uint m_Position = 3054650;
		public uint Position
		{
			get { return m_Position; }
			set
			{
				// Each external position becomes the new base for extrapolation, so the timer only
				// fills the gaps between updates.
				DrawTimerUpdate(value);
				this.Invalidate();
			}
		}
		// Hints
		private string m_LeftTopHint = "";
		public string LeftTopHint
		{
			get { return m_LeftTopHint; }
			set { m_LeftTopHint = value; }
		}
		private string m_LeftBottomHint = "";
		public string LeftBottomHint
		{
			get { return m_LeftBottomHint; }
			set { m_LeftBottomHint = value; }
		}
		// BufferSize
		private int m_BufferSize = 2000;
		/// <summary>
		/// The value is the longest gap, in milliseconds since the last DrawTimerUpdate, during
		/// which the elapsed handler keeps advancing the position.
		/// </summary>
		public int BufferSize
		{
			get { return m_BufferSize; }
			set
			{
				if (m_BufferSize != value)
				{
					m_BufferSize = value;
				}
			}
		}
		// DrawTimer
		private System.Timers.Timer m_DrawTimer = new System.Timers.Timer(1);

		/// <summary>
		/// Returns true when it started a stopped timer or took the stop branch, and false when the
		/// timer was already running. Extrapolation runs only in Play and only while the base
		/// position is below Duration.
		/// </summary>
		private bool DrawTimerUpdate(uint pos)
		{
			lock (m_DrawTimer)
			{
				this.m_Position = pos;
				this.m_tickCount = (uint)Environment.TickCount;
				this.m_fixPos = this.m_Position;
				if (State == EState.Play && this.m_fixPos < this.m_Duration)
				{
					if (!m_DrawTimer.Enabled)
					{
						m_DrawTimer.Start();
						return true;
					}
					return false;
				}
				else
				{
					// Invoke only if Enabled, because Timer.Stop() is very slow
					if (m_DrawTimer.Enabled) m_DrawTimer.Stop();
					return true;
				}
			}
		}

		private void DrawTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			lock (m_DrawTimer)
			{
				if (m_DrawTimer.Enabled)
				{
					// Unsigned subtraction keeps the difference correct even when
					// Environment.TickCount wraps.
					uint diff = (uint)Environment.TickCount - this.m_tickCount;
					uint newpos = Math.Min(this.m_fixPos + diff, this.m_Duration);
					// The position only moves forward, never reaches Duration itself, and freezes
					// once more than BufferSize ms have passed without an update. For example,
					// with a base of 3054650 and 500 ms elapsed, the position becomes 3055150.
					if (diff <= this.m_BufferSize && State == EState.Play && this.m_Position < newpos && newpos != this.m_Duration)
					{
						this.m_Position = newpos;
						this.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Sets the position and halts extrapolation without moving the base. The timer starts
		/// again only through DrawTimerUpdate, via the Position or State setters.
		/// </summary>
		private void DrawTimerStop(uint pos)
		{
			lock (m_DrawTimer)
			{
				m_DrawTimer.Stop();
				this.m_Position = pos;
			}
		}

		private uint m_tickCount;
		private uint m_fixPos;

		private const int playD = 32;
		private const int stopD = 26;

		// Colors
		private Color m_ButtonColor = Color.FromArgb(192, 186, 112);
		private StringFormat sfcenter = new StringFormat();
		private StringFormat sfright = new StringFormat();
		private SolidBrush brushTrack = new SolidBrush(Color.FromArgb(188, 188, 168));
		/// <summary>
		/// Both button rectangles are squares of 32 and 26 pixels. The track starts at x 72, to the
		/// right of them.
		/// </summary>
		private Rectangle playRect = new Rectangle(0, 1, playD, playD);
		private Rectangle stopRect = new Rectangle(36, 4, stopD, stopD);
		private Rectangle trackRect;
		private bool PlaySelect = false, StopSelect = false;
		/// <summary>
		/// A value of -1 means no hover hint is shown. DownPos (-1, -1) means no left press is
		/// pending.
		/// </summary>
		private int hintPos = -1;
		private Point DownPos = new Point(-1, -1);

		public EasyPlayer()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			this.TabStop = false;
			// Width is still the default here, so OnResize rebuilds this rectangle once the real
			// size is known.
			trackRect = new Rectangle(36 + 36, 12, Width - (36 + 36), 11);
			sfcenter.Alignment = StringAlignment.Center;
			sfcenter.LineAlignment = StringAlignment.Center;
			sfright.Alignment = StringAlignment.Far;

			brushButtonActive = new SolidBrush(m_ButtonColor);
			brushButtonSelect = new SolidBrush(m_ButtonSelect);
			brushButtonDisabled = new SolidBrush(ColorMix(BackColor, m_ButtonColor, 0.25f));
			hintFont = new Font(Font.FontFamily, 9, GraphicsUnit.Pixel); // Original
			brushBack = new SolidBrush(BackColor);
			penBack = new Pen(Color.FromArgb(192, BackColor), 1);
			brushFore = new SolidBrush(ForeColor);
			penTrack = new Pen(brushTrack.Color, 1);
			tmpPen = new Pen(Color.White, 1);

			m_DrawTimer.Elapsed += new ElapsedEventHandler(DrawTimer_Elapsed);
		}
		protected override void Dispose( bool disposing )
		{
			lock (m_DrawTimer)
			{
				m_DrawTimer.Stop();
				m_DrawTimer.Dispose();
			}
			base.Dispose (disposing);

			sfcenter.Dispose(); sfright.Dispose(); brushTrack.Dispose(); brushButtonActive.Dispose(); brushButtonSelect.Dispose();
			brushButtonDisabled.Dispose(); hintFont.Dispose(); brushBack.Dispose(); penBack.Dispose(); brushFore.Dispose();
			penTrack.Dispose(); tmpPen.Dispose();
		}


		#region Event's

		public event EventHandler OnPlayClick;
		public event EventHandler OnPauseClick;
		public event EventHandler OnStopClick;
		public delegate void SetPositionHandler(uint position);
		public event SetPositionHandler OnSetPosition;

		#endregion

		//GDIPlus.EllipseContaints
		private bool EllipceContaints(Rectangle rect, float x, float y)
		{
			// The point is tested against the normalized ellipse equation about the rectangle's
			// centre. Both buttons are square, so a equals b. For example, playRect has its centre
			// at (16, 17) with radius 16, and (16, 1) gives 0 + 1 = 1, which counts as inside.
			float a = rect.Width / 2.0f, b = rect.Height / 2.0f;
			float x0 = rect.Left + a, y0 = rect.Top + b;

			return (Math.Pow((x - x0) / a, 2) + Math.Pow((y - y0) / a, 2) <= 1);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (trackRect.Contains(e.X, e.Y))
			{
				// A hover hint is shown only in Play or Pause. The x is clamped to the inner track
				// span.
				if (State != EState.Stop && State != EState.None)
				{
					// The inner span starts 2 pixels inside the left edge of the track frame and
					// ends 3 pixels inside its right edge.
					int trackMin = trackRect.Left + 2, trackMax = trackRect.Right - 3;
					int hintpos = Math.Max(trackMin, Math.Min(trackMax, e.X));
					if (hintPos != hintpos)
					{
						hintPos = hintpos;
						Invalidate();
					}
				}
			}
			else
			{
				// Invalidate
				bool needInvalidate = false;
				// Leaving the track clears the hint. The button hover flags are then updated, and
				// the control repaints only if something changed.
				if (hintPos != -1)
				{
					hintPos = -1;
					needInvalidate = true;
				}

				// playRect
				if (EllipceContaints(playRect, e.X, e.Y))
				{
					if (!PlaySelect)
					{
						PlaySelect = true;
						needInvalidate = true;
					}
				}
				else
				{
					if (PlaySelect)
					{
						PlaySelect = false;
						needInvalidate = true;
					}
				}

				// stopRect
				if (EllipceContaints(stopRect, e.X, e.Y))
				{
					if (!StopSelect)
					{
						StopSelect = true;
						needInvalidate = true;
					}
				}
				else
				{
					if (StopSelect)
					{
						StopSelect = false;
						needInvalidate = true;
					}
				}

				if (needInvalidate) this.Invalidate();
			}
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);
			bool needInvalidate = false;

			if (hintPos != -1)
			{
				hintPos = -1;
				needInvalidate = true;
			}
			if (PlaySelect)
			{
				PlaySelect = false;
				needInvalidate = true;
			}
			if (StopSelect)
			{
				StopSelect = false;
				needInvalidate = true;
			}

			if (needInvalidate) Invalidate();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left) return;

			DownPos = new Point(e.X, e.Y);

			if (trackRect.Contains(e.X, e.Y))
			{
				if (State != EState.Stop && State != EState.None)
				{
					int trackMin = trackRect.Left + 2, trackMax = trackRect.Right - 3;
					int hintpos = Math.Max(trackMin, Math.Min(trackMax, e.X));
					// Maps the clamped x onto 0 to Duration. The int-times-uint product is
					// computed as a long. For example, Width 272 gives trackMin 74 and trackMax
					// 341, a span of 268. A click at x 208 gives 134 * 9550999 / 268 = 4775499.
					uint hintMiliSeconds = (uint)((hintpos - trackMin) * m_Duration / (trackMax + 1 - trackMin));

					if (m_Position != hintMiliSeconds)
					{
						// Отправляем сразу
						DrawTimerStop(hintMiliSeconds);
						// The control stops extrapolating at the chosen position and reports it at
						// once. Later Position updates resume the movement.
						if (OnSetPosition != null) OnSetPosition(hintMiliSeconds);
						Invalidate();
					}
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if(State != EState.None)
			{
				// A button fires only when both the press and the release fall inside the same
				// ellipse. The Play button toggles Play and Pause, and from Stop it goes to Play.
				if (EllipceContaints(playRect, e.X, e.Y) && EllipceContaints(playRect, DownPos.X, DownPos.Y))
				{
					if (State == EState.Play)
					{
						// The State setter also starts or stops the extrapolation timer before the
						// event is raised.
						State = EState.Pause;
						if (OnPauseClick != null) OnPauseClick(this, new EventArgs());
					}
					else
					{
						State = EState.Play;
						if (OnPlayClick != null) OnPlayClick(this, new EventArgs());
					}
				}
				else if (State != EState.Stop && EllipceContaints(stopRect, e.X, e.Y) && EllipceContaints(stopRect, DownPos.X, DownPos.Y))
				{
					State = EState.Stop;
					if (OnStopClick != null) OnStopClick(this, new EventArgs());
				}
			}
			DownPos = new Point(-1, -1);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			trackRect = new Rectangle(36 + 36, 12, Width - (36 + 36), 11);
			Invalidate();
		}
		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// The hint font size stays at 9 pixels, and only the family and style follow Font.
			if (hintFont.FontFamily != Font.FontFamily || hintFont.Style != Font.Style)
			{
				if (hintFont != null) hintFont.Dispose();
				hintFont = new Font(Font.FontFamily, 9, Font.Style, GraphicsUnit.Pixel); // Original
			}
		}

		protected override void OnBackColorChanged(EventArgs e)
		{
			base.OnBackColorChanged(e);
			if (brushBack.Color != BackColor) brushBack.Color = BackColor;
			// The back pen is drawn at alpha 192 over the button fill. The disabled colour is
			// rebuilt because it depends on BackColor.
			if (penBack.Color != BackColor) penBack.Color = Color.FromArgb(192, BackColor);
			brushButtonDisabled.Color = ColorMix(BackColor, m_ButtonColor, 0.25f);
		}
		protected override void OnForeColorChanged(EventArgs e)
		{
			base.OnForeColorChanged(e);
			if (brushFore.Color != ForeColor) brushFore.Color = ForeColor;
		}


		/// <summary>
		/// Blends each channel linearly: 0 returns color1, and 1 returns color2. For example, a red
		/// channel of 255 mixed with 192 at 0.25 gives 191.25 + 48 = 239.25, which rounds to 239.
		/// </summary>
		private static Color ColorMix(Color color1, Color color2, float koef)
		{
			byte A, R, G, B;
			A = (byte)Math.Round(color1.A * (1 - koef) + color2.A * koef);
			R = (byte)Math.Round(color1.R * (1 - koef) + color2.R * koef);
			G = (byte)Math.Round(color1.G * (1 - koef) + color2.G * koef);
			B = (byte)Math.Round(color1.B * (1 - koef) + color2.B * koef);
			return Color.FromArgb(A, R, G, B);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (brushFore.Color != ForeColor) brushFore.Color = ForeColor;

			e.Graphics.Clear(BackColor);
			e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			//States
			Brush buttonBrush;
			// The Play button looks disabled only in None. Otherwise it uses the hover colour
			// while the pointer is over it.
			if (State == EState.None) buttonBrush = brushButtonDisabled;
			else if (PlaySelect) buttonBrush = brushButtonSelect;
			else buttonBrush = brushButtonActive;
			e.Graphics.FillEllipse(buttonBrush, playRect);
			e.Graphics.DrawEllipse(penBack, playRect.Left + 1, playRect.Top + 1, playRect.Width - 2, playRect.Height - 2);
			e.Graphics.FillEllipse(Brushes.White, playRect.Left + 4, playRect.Top + 4, playRect.Width - 8, playRect.Height - 8);
			// Play shows pause bars, drawn without antialiasing so they stay sharp. Every other
			// state shows a triangle.
			if (State == EState.Play)
			{
				GraphicsPath gp = new GraphicsPath();
				gp.AddRectangle(new Rectangle(playRect.Left + 12, playRect.Top + 12, 4, 9));
				gp.AddRectangle(new Rectangle(playRect.Left + 12 + 5, playRect.Top + 12, 4, 9));
				e.Graphics.SmoothingMode = SmoothingMode.None;
				e.Graphics.FillPath(buttonBrush, gp);
				e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
			}
			else
			{
				Point a = new Point(playRect.Left + 16 - 3, playRect.Top + 16 - 6), b = new Point(playRect.Left + 16 - 3, playRect.Top + 16 + 6), c = new Point(playRect.Left + 16 + 7, playRect.Top + 16);
				e.Graphics.FillPolygon(buttonBrush, new Point[] { a, b, c });
			}

			// The Stop button looks disabled in Stop as well, since clicking it there has no
			// effect.
			if (State == EState.Stop || State == EState.None) buttonBrush = brushButtonDisabled;
			else if (StopSelect) buttonBrush = brushButtonSelect;
			else buttonBrush = brushButtonActive;
			e.Graphics.FillEllipse(buttonBrush, stopRect);
			e.Graphics.DrawEllipse(penBack, stopRect.Left + 1, stopRect.Top + 1, stopRect.Width - 2, stopRect.Height - 2);
			e.Graphics.FillEllipse(Brushes.White, stopRect.Left + 4, stopRect.Top + 4, stopRect.Width - 8, stopRect.Height - 8);
			e.Graphics.SmoothingMode = SmoothingMode.None;
			e.Graphics.FillRectangle(buttonBrush, stopRect.Left + 10, stopRect.Top + 10, stopRect.Width - 19, stopRect.Height - 19);

			// White track size
			e.Graphics.FillRectangle(Brushes.White, trackRect.Left, trackRect.Top, trackRect.Width - 1, trackRect.Height - 1);
			// Track
			e.Graphics.DrawRectangle(penTrack, trackRect.Left, trackRect.Top, trackRect.Width - 1, trackRect.Height - 1);
			if (m_Duration > 0)
			{
				SolidBrush tmpBrush;
				if (hintPos != -1) tmpBrush = brushButtonActive;
				else tmpBrush = brushButtonActive;
				int trackMin = trackRect.Left + 2, trackMax = trackRect.Right - 3;
				// The fill width is the inner span scaled by Position/Duration. The Duration > 0
				// check above prevents division by zero.
				float trackCurPos = (trackMax - trackMin + 1) * ((float)m_Position / m_Duration);
				e.Graphics.FillRectangle(tmpBrush, trackMin, trackRect.Top + 2, (int)Math.Ceiling(trackCurPos), trackRect.Height - 4);
				// "Smoothing"
				if (trackCurPos > 0)
				{
					// The last filled column is blended toward white by its uncovered fraction.
					// For example, 10.3 is filled to 11 columns, and column 11 is drawn 70% white.
					float smoothPixel = (int)Math.Ceiling(trackCurPos) - trackCurPos;
					tmpPen.Color = ColorMix(tmpBrush.Color, Color.White, smoothPixel);
					e.Graphics.DrawLine(tmpPen, (int)Math.Ceiling(trackCurPos) + trackMin - 1, trackRect.Top + 2, (int)Math.Ceiling(trackCurPos) + trackMin - 1, trackRect.Bottom - 3);
				}
			}

			// Time info
			string durationText;
			string positionText;

			// Times of an hour or more get an hours field. For example, 9550999 ms shows as
			// "02:39:10", and 3054650 ms shows as "50:54".
			if (m_Duration / 1000 / 60 / 60 >= 1)
				durationText = new DateTime(0).AddMilliseconds(m_Duration).ToString("HH:mm:ss");
			else
				durationText = new DateTime(0).AddMilliseconds(m_Duration).ToString("mm:ss");


			if (m_Position / 1000 / 60 / 60 >= 1)
				positionText = new DateTime(0).AddMilliseconds(m_Position).ToString("HH:mm:ss");
			else
				positionText = new DateTime(0).AddMilliseconds(m_Position).ToString("mm:ss");

			// The combined text is right-aligned under the track's right end.
			e.Graphics.DrawString(positionText + "  /  " + durationText, hintFont, brushFore, trackRect.Right, trackRect.Bottom, sfright);

			if (m_LeftTopHint != "") e.Graphics.DrawString(m_LeftTopHint, hintFont, brushFore, trackRect.Left, trackRect.Top, galriTra.ClientStatic.SF_NearFar_dots);

			if (m_LeftBottomHint != "") e.Graphics.DrawString(m_LeftBottomHint, hintFont, brushFore, trackRect.Left, trackRect.Bottom, galriTra.ClientStatic.SF_NearNear_dots);

			// Hint
			if (hintPos != -1)
			{
				int trackMin = trackRect.Left + 2, trackMax = trackRect.Right - 3;
				// Uses the same x-to-milliseconds mapping as OnMouseDown, but in float, so the
				// label matches the position a click there would send.
				float milisecondsLen = (hintPos - trackMin) * (float)m_Duration / (trackMax - trackMin + 1);
				string str;
				if (milisecondsLen / 1000 / 60 / 60 >= 1)
					str = new DateTime(0).AddMilliseconds(milisecondsLen).ToString("HH:mm:ss");
				else
					str = new DateTime(0).AddMilliseconds(milisecondsLen).ToString("mm:ss");
				int hintWidth = (int)e.Graphics.MeasureString(str, hintFont).Width + 3;
				// The label is centred on the pointer but clamped so it stays within the track's
				// horizontal extent. It sits 12 pixels above the track, with a line down to the
				// pointer.
				int hintleft = Math.Min(trackRect.Right - hintWidth + 1, Math.Max(trackRect.Left, hintPos - hintWidth / 2));
				Rectangle hintRect = new Rectangle(hintleft, trackRect.Top - 12, hintWidth, 11);
				e.Graphics.DrawLine(penTrack, hintPos, hintRect.Bottom, hintPos, trackRect.Bottom - 1);
				e.Graphics.FillRectangle(brushTrack, hintRect);
				Brush tmpHintBrush = Brushes.White;
				e.Graphics.DrawString(str, hintFont, tmpHintBrush, new Rectangle(hintRect.Left, hintRect.Top - 1, hintRect.Width, hintRect.Height), sfcenter);
			}
		}

		public Color ButtonColor
		{
			get { return m_ButtonColor; }
			set
			{
				if (m_ButtonColor != value)
				{
					m_ButtonColor = value;
					brushButtonActive.Color = value;
					// The disabled brush is derived from the button colour, so it is refreshed
					// together with the active brush.
					brushButtonDisabled.Color = ColorMix(BackColor, m_ButtonColor, 0.25f);
					Invalidate();
				}
			}
		}

		// ButtonSelect
		private Color m_ButtonSelect = Color.FromArgb(216, 205, 136);
		public Color ButtonSelect
		{
			get { return m_ButtonSelect; }
			set
			{
				if (m_ButtonSelect != value)
				{
					m_ButtonSelect = value;
					brushButtonSelect.Color = value;
					Invalidate();
				}
			}
		}

		#region Original colors

		SolidBrush brushButtonActive;
		SolidBrush brushButtonSelect;
		SolidBrush brushButtonDisabled;
		Font hintFont;

		SolidBrush brushBack;
		Pen penBack;
		SolidBrush brushFore;
		Pen penTrack;
		Pen tmpPen;

		#endregion
	}
}
