/*
 * A Windows Forms control that shows a countdown as a pie, with a ForeColor wedge starting at
 * twelve o'clock that shrinks as time passes. Start records the tick count and enables a 40 ms
 * timer. Each tick turns the elapsed time into a step from 0 to m_Max, redraws, and raises Finish
 * once the last step is reached. Redraw paints into an offscreen bitmap and invalidates, and
 * OnPaint only copies that bitmap to the screen. OnResize rebuilds the bitmap at the new size.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace galriTra.Controls
{
	public class lanvariaTimerProgressBar : Control
	{
		/// <summary>
		/// Number of progress steps; setting Milliseconds recomputes it as Milliseconds divided by
		/// the timer interval.
		/// </summary>
		private int m_Max = 500;
		private int m_Radius = 10;
		private int m_Milliseconds = 5000;

		protected override void OnResize( EventArgs e )
		{
			// Integer centre of the client area, so a 24x24 control gets the centre (11, 11).
			m_Center = new Point( (Size.Width-1)/2, (Size.Height-1)/2 );

			if( m_gr != null )
				m_gr.Dispose();

			if( m_bitmap != null )
				m_bitmap.Dispose();

			m_bitmap = new Bitmap( Size.Width, Size.Height );
			m_gr = Graphics.FromImage( m_bitmap );
			m_gr.SmoothingMode = SmoothingMode.HighQuality;

			Redraw();
		}

		public int Radius
		{
			get{ return m_Radius; }
			set
			{
				m_Radius = value;
				Redraw();
			}
		}

		public int Milliseconds
		{
			get{ return m_Milliseconds; }
			set
			{
				// Rejects durations shorter than one interval so that m_Max stays at least 1,
				// since it is a divisor in Redraw. For example, 5000 / 40 gives 125 steps.
				if( value < m_Timer.Interval )
					throw new ArgumentException();

				m_Milliseconds = value;
				m_Max = m_Milliseconds / m_Timer.Interval;
			}
		}

		public bool Started
		{
			get{ return m_Timer.Enabled; }
		}

		public bool Start()
		{
			// When the timer is already running, progress is not reset and the call returns false.
			if( !m_Timer.Enabled )
			{
				m_Process = 0;
				// Cast to uint so that the unsigned subtraction in the tick handler still gives
				// the right elapsed time when Environment.TickCount wraps.
				m_tickStart = (uint)Environment.TickCount;
				m_Timer.Start();
				return true;
			}

			return false;
		}

		public bool Stop()
		{
			if( m_Timer.Enabled )
			{
				m_Timer.Stop();
				return true;
			}

			return false;
		}


		public delegate void FinishHandler( lanvariaTimerProgressBar sender );
		public event FinishHandler Finish;

		public lanvariaTimerProgressBar()
		{
			Size = new System.Drawing.Size( 24, 24 );
			ForeColor = System.Drawing.Color.DarkGray;

			SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true );

			m_Timer = new System.Windows.Forms.Timer();
			m_Timer.Tick += new EventHandler( m_Timer_Tick );
			m_Timer.Interval = 40;

			Redraw();
		}

		private System.Drawing.Drawing2D.GraphicsPath m_path;
		private System.Drawing.Bitmap m_bitmap;
		private System.Drawing.Graphics m_gr;
		private SolidBrush m_brushBack;
		private SolidBrush m_brushFore;
		private Pen m_brushPen;
		private Pen m_penFore;

		private System.Windows.Forms.Timer m_Timer;

		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );

			if( m_Timer != null )
				m_Timer.Dispose();

			if( m_path != null )
				m_path.Dispose();

			if( m_gr != null )
				m_gr.Dispose();

			if( m_bitmap != null )
				m_bitmap.Dispose();

			if( m_brushBack != null )
				m_brushBack.Dispose();

			if( m_brushFore != null )
				m_brushFore.Dispose();

			if( m_penFore != null )
				m_penFore.Dispose();

			if( m_brushPen != null )
				m_brushPen.Dispose();
		}

		private PointF m_Center;

		protected override void OnBackColorChanged( EventArgs e )
		{
			base.OnBackColorChanged( e );
			Redraw();
		}

		protected override void OnForeColorChanged( EventArgs e )
		{
			base.OnForeColorChanged( e );
			Redraw();
		}

		private int m_Process;
		private uint m_tickStart;

		private void m_Timer_Tick( object sender, EventArgs e )
		{
			uint elapsed = (uint)Environment.TickCount - m_tickStart;
			// The int-by-uint product is computed as long, so it cannot overflow. With 5000 ms,
			// 125 steps and 2000 ms elapsed, the result is 125*2000/5000 = 50. The clamp makes
			// late ticks land exactly on m_Max.
			m_Process = (int)Math.Max( 0, Math.Min( m_Max, m_Max * elapsed / m_Milliseconds ) );

			if( m_Process == m_Max )
			{
				// The timer is stopped before the final redraw and before Finish is raised, so a
				// handler can call Start again.
				m_Timer.Stop();

				Redraw();

				if( Finish != null )
					Finish( this );
			}
			else
			{
				Redraw();
			}
		}

		private void Redraw()
		{
			if( m_bitmap == null )
			{
				m_bitmap = new Bitmap( Size.Width, Size.Height );

				if( m_gr != null )
					m_gr.Dispose();

				m_gr = Graphics.FromImage( m_bitmap );
				m_gr.SmoothingMode = SmoothingMode.HighQuality;
			}
			else if( m_gr == null )
			{
				m_gr = Graphics.FromImage( m_bitmap );
				m_gr.SmoothingMode = SmoothingMode.HighQuality;
			}

			m_gr.Clear( BackColor );

			// The background disc blends one third ForeColor with two thirds BackColor. For
			// example, a DarkGray channel of 169 over 255 gives (169+510)/3 = 226.
			if( m_brushBack == null )
				m_brushBack = new SolidBrush( Color.FromArgb( (ForeColor.R+BackColor.R*2)/3, (ForeColor.G+BackColor.G*2)/3, (ForeColor.B+BackColor.B*2)/3 ) );
			else
				m_brushBack.Color = Color.FromArgb( (ForeColor.R+BackColor.R*2)/3, (ForeColor.G+BackColor.G*2)/3, (ForeColor.B+BackColor.B*2)/3 );

			if( m_brushPen == null )
				m_brushPen = new Pen( m_brushBack.Color );
			else
				m_brushPen.Color = m_brushBack.Color;

			m_gr.FillEllipse( m_brushBack, m_Center.X - m_Radius, m_Center.Y - m_Radius, m_Radius*2, m_Radius*2 );

			// Uses integer arithmetic. With step 50 of 125, the sweep is 360 - 18000/125 = 216
			// degrees. At m_Max the sweep is 0 and only the disc is drawn.
			float sweep = (360 - (360 * m_Process / m_Max));

			if( sweep != 0 )
			{
				if( m_path == null )
					m_path = new GraphicsPath();
				else
					m_path.Reset();

				if( m_brushFore == null )
					m_brushFore = new SolidBrush( ForeColor );
				else
					m_brushFore.Color = ForeColor;

				if( m_penFore == null )
					m_penFore = new Pen( ForeColor );
				else
					m_penFore.Color = ForeColor;

				// At a full 360 degrees the radius line is skipped, so the figure is just the
				// circle.
				if( sweep < 360 )
					m_path.AddLine( m_Center.X, m_Center.Y, m_Center.X, m_Center.Y - m_Radius );
				m_path.AddArc( m_Center.X - m_Radius, m_Center.Y - m_Radius, m_Radius*2, m_Radius*2, -90, sweep );
				m_path.CloseFigure();

				m_gr.FillPath( m_brushFore, m_path );
			}

			Invalidate();
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			if( m_bitmap != null )
				e.Graphics.DrawImage( m_bitmap, 0, 0 );
		}
	}
}
