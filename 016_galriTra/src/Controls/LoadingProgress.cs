using System;
using System.Drawing;
using System.Windows.Forms;

namespace galriTra.Controls
{
	/// <summary>
	/// The "working" indicator of LoadingForm: a row of Boxes squares; every Timer milliseconds the
	/// next square is marked and, with Grow, swells from StartSize by GrowSize up to MaxSize.
	/// </summary>
	public class LoadingProgress : Control
	{
		private readonly Timer m_Timer = new Timer();
		private int m_Boxes = 7;
		private int m_Active = 0;
		private float m_Size;

		public Color BorderColor = Color.FromArgb(38, 78, 121);
		public Color MarkColor = Color.FromArgb(131, 160, 175);
		public bool DrawInt = true;
		public bool Grow = true;
		public float GrowSize = 2f;
		public float MaxSize = 16f;
		public float StartSize = 8f;

		public LoadingProgress()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			m_Size = StartSize;
			m_Timer.Interval = 100;
			m_Timer.Tick += delegate { Step(); };
		}

		public int Boxes { get { return m_Boxes; } set { m_Boxes = Math.Max(1, value); Invalidate(); } }
		public int Timer { get { return m_Timer.Interval; } set { m_Timer.Interval = Math.Max(1, value); } }

		/// <summary>The index of the marked box.</summary>
		public int Active { get { return m_Active; } }

		public void Start()
		{
			m_Timer.Start();
		}

		public void Stop()
		{
			m_Timer.Stop();
		}

		/// <summary>Back to the first box at its start size.</summary>
		public void ClearImage()
		{
			m_Active = 0;
			m_Size = StartSize;
			Invalidate();
		}

		/// <summary>One tick: the marked box grows, and when it is full the next box is marked.</summary>
		public void Step()
		{
			if (Grow && m_Size + GrowSize <= MaxSize) m_Size += GrowSize;
			else { m_Active = (m_Active + 1) % m_Boxes; m_Size = StartSize; }
			Invalidate();
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			m_Timer.Enabled = Visible;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			using (SolidBrush back = new SolidBrush(BackColor)) e.Graphics.FillRectangle(back, ClientRectangle);
			float cell = (float)Width / m_Boxes;
			using (Pen border = new Pen(BorderColor))
			using (SolidBrush mark = new SolidBrush(MarkColor))
				for (int i = 0; i < m_Boxes; i++)
				{
					float s = i == m_Active ? m_Size : StartSize;
					RectangleF r = new RectangleF(i * cell + (cell - s) / 2, (Height - s) / 2, s, s);
					if (i == m_Active) e.Graphics.FillRectangle(mark, r.X, r.Y, r.Width, r.Height);
					if (DrawInt) e.Graphics.DrawRectangle(border, r.X, r.Y, r.Width, r.Height);
				}
			base.OnPaint(e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) m_Timer.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>Asks for the text a box shows for its value.</summary>
	public class QueryDisplayTextEventArgs : EventArgs
	{
		public object EditValue;
		public string DisplayText;

		public QueryDisplayTextEventArgs(object editValue, string displayText)
		{
			EditValue = editValue;
			DisplayText = displayText;
		}
	}
}
